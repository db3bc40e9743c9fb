/*
 * Switches to an open window listed by TaskMonitor. The description looks the argument up among
 * the known windows, running it passes the argument to SwitchToWindow, and autocomplete offers
 * every known window title.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Blur.DataEnricher;
using Blur.CommandLineControl;

namespace Blur.Commands
{
    public class SwitchCommand : Command
    {
        public SwitchCommand(string[] names) : base(names) { }

        public override string GetDescription(string args)
        {
            // Lookup uses the trimmed, lowercased text, so the description shows the stored Title
            // when the key matches and otherwise echoes the lowercased input.
            args = args.Trim().ToLower();
            if (string.IsNullOrEmpty(args))
                return "Switch to another window.";

            if (TaskMonitor.Instance.WindowsByTitle.ContainsKey(args))
                return "Switch to " + TaskMonitor.Instance.WindowsByTitle[args].Title + ".";
            
            return "Switch to " + args + ".";
        }

        public override bool NeedsCommandName
        {
            get
            {
                return false;
            }
        }

        public override bool SubExecute(string args, out string userResponse)
        {
            userResponse = null;
            // The raw, untrimmed args go to SwitchToWindow; its boolean result becomes the
            // command's success.
            return TaskMonitor.Instance.SwitchToWindow(args);
        }

        /// <summary>
        /// Every window is offered with the same weight of 1; the typed text is passed along but
        /// not used here to filter the list.
        /// </summary>
        public override List<Suggestion> AutoComplete(string commandAlias, string text)
        {
            return new List<Suggestion>(TaskMonitor.Instance.WindowsByTitle.Values.Select(window =>
                new Suggestion(this, window.Title, text, commandAlias, window.Title, 1)));
        }
    }
}
