using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Blur.CommandLineControl;
using Blur.Commands;

namespace Blur
{
    /// <summary>
    /// The program's command list, kept in commands.txt in the settings folder, one serialised
    /// command a line.
    /// </summary>
    public class CommandStore : ICommandSource
    {
        private static CommandStore m_Instance;

        public static CommandStore Instance
        {
            get
            {
                if (m_Instance == null)
                    m_Instance = new CommandStore();
                return m_Instance;
            }
        }

        private List<Command> m_Commands = new List<Command>();
        private object m_Lock = new object();

        private static string CommandsFile
        {
            get { return Settings.SETTINGS_DIRECTORY + "commands.txt"; }
        }

        /// <summary>
        /// A command whose unique ID is already held is not added again.
        /// </summary>
        public void AddCommand(Command command)
        {
            lock (m_Lock)
            {
                if (!m_Commands.Any(c => c.GetUniqueID() == command.GetUniqueID()))
                    m_Commands.Add(command);
            }
        }

        public Dictionary<string, ICommand> GetCommands()
        {
            var commands = new Dictionary<string, ICommand>();
            lock (m_Lock)
            {
                foreach (var command in m_Commands)
                    foreach (var name in command.Names)
                        commands[name.ToLower()] = command;
            }
            return commands;
        }

        /// <summary>
        /// Reads the saved commands; with no file yet, starts from the built-in ones.
        /// </summary>
        public void LoadFromDisk()
        {
            lock (m_Lock)
                m_Commands.Clear();

            if (!File.Exists(CommandsFile))
            {
                AddCommand(new SwitchCommand(new[] { "switch" }));
                AddCommand(new TranslateCommand(new[] { "translate" }));
                AddCommand(new EmailCommand(new[] { "email" }));
                AddCommand(new CalculateCommand(new[] { "calculate" }));
                return;
            }

            foreach (var line in File.ReadAllLines(CommandsFile))
            {
                var command = Command.Load(line);
                if (command != null)
                    AddCommand(command);
            }
        }

        public void SaveToDisk()
        {
            if (!Directory.Exists(Settings.SETTINGS_DIRECTORY))
                Directory.CreateDirectory(Settings.SETTINGS_DIRECTORY);

            lock (m_Lock)
                File.WriteAllLines(CommandsFile, m_Commands.Select(c => c.Serialise()).ToArray());
        }
    }
}
