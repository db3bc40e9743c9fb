using System.Collections.Generic;

namespace Blur.CommandLineControl
{
    public interface ICommandSource
    {
        /// <summary>
        /// Every name of every command, lower-cased, mapped to its command.
        /// </summary>
        Dictionary<string, ICommand> GetCommands();
    }
}
