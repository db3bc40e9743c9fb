/*
 * Base class for commands. It holds a primary name and aliases, a use count that every execution
 * raises, and a text form for saving and restoring. Serialise writes the type name, names,
 * subclass args and frequency between triple-backtick separators. Load reverses this with
 * reflection: it finds the type in Blur.Commands in the running assembly and calls a (string[],
 * string) or (string[]) constructor. Subclasses supply SubExecute and may override the
 * description, autocompletion, args and ID pieces.
 */
using System.Collections.Generic;
using System.Reflection;
using System.Text;
using System.Linq;
using System.IO;
using System;

namespace Blur.Commands
{
    using CommandLineControl;

    public abstract class Command : ICommand
    {
        protected const string SERIALISE_SEPARATOR = "```";
        protected const string SERIALISE_ARGS_SEPARATOR = "|";

        private string m_Name = "Unnamed Command";
        private List<string> m_Aliases = new List<string>();
        protected int m_Frequency;

        /// <summary>
        /// The default command constructor allows you to pass a list of
        ///  names that this command will refer to itself by.
        ///  The first name in the list will be the name the command
        ///  will refer to itself by.
        /// </summary>
        protected Command(string[] names)
        {
            // names needs at least one element; the first is the primary name and the rest are
            // aliases in order.
            m_Name = names[0];
            for (int i = 1; i < names.Length; ++i)
                m_Aliases.Add(names[i]);
        }

        protected Command(string name)
        {
            m_Name = name;
        }

        public string Name
        {
            get
            {
                return m_Name;
            }
        }

        /// <summary>
        /// The command line also asks commands returning false here to complete the whole typed
        /// text, not only text after their name.
        /// </summary>
        public virtual bool NeedsCommandName { get { return true; } }

        public int Frequency
        {
            get
            {
                return m_Frequency;
            }
        }

        public void IncrementFrequency()
        {
            m_Frequency += 1;
        }

        public virtual string GetDescription(string args)
        {
            return "Runs the " + m_Name + " command.";
        }

        public string GetUniqueID()
        {
            // With the default empty specific part, a RunCommand gives "RunCommand_".
            return GetType().Name + "_" + GetCommandSpecificID();
        }

        protected virtual string GetCommandSpecificID()
        {
            return "";
        }

        public bool Execute(string args, out string userResponse)
        {
            // The count rises before SubExecute runs, so an attempt that fails still counts.
            IncrementFrequency();
            return SubExecute(args, out userResponse);
        }

        public virtual List<Suggestion> AutoComplete(string commandAlias, string text)
        {
            return new List<Suggestion>(); // By default, will do nothing.
        }

        /// <summary>
        /// Example: a RunCommand named "notepad" and "np" with args "x" and frequency 3 gives
        /// "RunCommand```notepad|np|```x```3".
        /// </summary>
        public string Serialise()
        {
            var str = new StringBuilder(GetType().Name);
            str.Append(SERIALISE_SEPARATOR);
            foreach (var name in Names)
                str.Append(name + SERIALISE_ARGS_SEPARATOR);
            str.Append(SERIALISE_SEPARATOR);
            var argsString = SerialiseArgs();
            if (!string.IsNullOrEmpty(argsString))
                str.Append(argsString);
            str.Append(SERIALISE_SEPARATOR);
            str.Append(m_Frequency);
            return str.ToString();
        }

        public virtual string SerialiseArgs()
        {
            return "";
        }

        public static Command Load(string serialised)
        {
            serialised = serialised.Trim();
            // Empty entries are kept, so an empty args field leaves the frequency in its place.
            string[] values = serialised.Split(new string[] { SERIALISE_SEPARATOR }, StringSplitOptions.None);
            if (values.Length > 1)
            {
                string type = values[0];
                // The trailing separator after the last name yields no empty name, because empty
                // entries are dropped.
                string[] names = values[1].Split(new string[] { SERIALISE_ARGS_SEPARATOR }, StringSplitOptions.RemoveEmptyEntries);
                string parameters = "";
                if (values.Length > 2)
                    parameters = values[2];
                Command newCommand = null;
                // Any failure during lookup or construction, including an unknown type name, makes
                // Load return null.
                try
                {
                    string fullName;
                    // Type names with or without the "Command" suffix both resolve; "Run" becomes
                    // "Blur.Commands.RunCommand".
                    if (type.EndsWith("Command"))
                        fullName = string.Format("Blur.Commands.{0}", type);
                    else
                        fullName = string.Format("Blur.Commands.{0}Command", type);
                    // A name containing "InAppCommand" is mapped to the "InAppButtonCommand" type.
                    fullName = fullName.Replace("InAppCommand", "InAppButtonCommand");
                    var assembly = Assembly.GetExecutingAssembly();
                    Type t = assembly.GetType(fullName);
                    // The two-argument constructor is preferred and receives the names and the
                    // args field; otherwise only the names are passed.
                    ConstructorInfo ci = t.GetConstructor(new Type[] { typeof(string[]), typeof(string) });
                    if (ci != null)
                        newCommand = (Command)ci.Invoke(new object[] { names, parameters });
                    else
                    {
                        ci = t.GetConstructor(new Type[] { typeof(string[]) });
                        newCommand = (Command)ci.Invoke(new object[] { names });
                    }
                }
                catch (Exception) { return null; }
                int frequency;
                // The saved count is restored only when a fourth field exists and parses as an
                // integer.
                if (newCommand != null && values.Length > 3 && int.TryParse(values[3], out frequency))
                    newCommand.m_Frequency = frequency;
                var r = newCommand as RunCommand;
                // A RunCommand whose Path no longer exists on disk is dropped by returning null.
                if (r != null && !File.Exists(r.Path))
                    return null;
                return newCommand;
            }
            return null;
        }

        public abstract bool SubExecute(string args, out string userResponse);

        public override string ToString()
        {
            return Name;
        }

        public string ToString(string args)
        {
            return Name + ' ' + args;
        }

        /// <summary>
        /// Yields the primary name first and then the aliases in order; commandAlias in the command
        /// line relies on the first being the primary name.
        /// </summary>
        public IEnumerable<string> Names
        {
            get
            {
                yield return m_Name;
                foreach (var @alias in m_Aliases)
                    yield return @alias;
            }
        }
    }
}
