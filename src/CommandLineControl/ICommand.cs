using System.Collections.Generic;

namespace Blur.CommandLineControl
{
    /// <summary>
    /// A command the command line can suggest and run. Names are the words it answers to, the
    /// first one being its display name.
    /// </summary>
    public interface ICommand
    {
        IEnumerable<string> Names { get; }
        bool NeedsCommandName { get; }
        int Frequency { get; }

        bool Execute(string args, out string userResponse);
        List<Suggestion> AutoComplete(string commandAlias, string text);
        string GetDescription(string args);
    }
}
