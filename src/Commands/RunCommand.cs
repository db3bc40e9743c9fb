/*
 * Launches a single application through TaskMonitor and describes itself by that application's
 * name. Commands are built either from a stored "path|name" argument string or from an App.
 * SerialiseArgs writes the same string back.
 */
using System;
using Blur.DataEnricher;
using Blur.CommandLineControl;

namespace Blur.Commands
{
    public class RunCommand : Command
    {
        public string Path { get; private set; }
        public string AppName { get; private set; }
        
        public RunCommand(string[] names, string args) : base(names)
        {
            // Example: "C:\x.exe|Editor" gives Path "C:\x.exe" and AppName "Editor"; with fewer
            // than two non-empty pieces, split[1] throws IndexOutOfRangeException.
            string[] split = args.Trim().Split(new char[] { '|' }, StringSplitOptions.RemoveEmptyEntries);

            Path = split[0];
            AppName = split[1];
        }

        /// <summary>
        /// Both the executable name and the display name become aliases for the command.
        /// </summary>
        public RunCommand(App app) : base(new[] { app.ExeName, app.Name })
        {
            Path = app.Path;
            AppName = app.Name;
        }

        public override string  GetDescription(string args)
        {
 	        return "Runs " + AppName + ".";
        }

        /// <summary>
        /// The path, not the name, distinguishes one run command from another.
        /// </summary>
        protected override string GetCommandSpecificID()
        {
            return Path;
        }

        public override bool SubExecute(string args, out string userResponse)
        {
            userResponse = null;

            // Any failure inside RunApp is reported as a false result rather than propagated.
            try
            {
                TaskMonitor.Instance.RunApp(Path);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Produces the "path|name" form that the string-args constructor parses.
        /// </summary>
        public override string SerialiseArgs()
        {
            return Path + "|" + AppName;
        }
    }
}
