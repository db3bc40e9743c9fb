/*
 * Describes and runs an email command: the description shows the argument text as the recipient,
 * and running it starts a mailto: link built from that text.
 */
using System;
using Blur.DataEnricher;

namespace Blur.Commands
{
    public class EmailCommand : Command
    {
        public EmailCommand(string[] names)
            : base(names)
        {
        }

        public override string GetDescription(string args)
        {
            // Lowercasing applies only to the description text; SubExecute gets the untouched
            // args.
            args = args.Trim().ToLower();

            if (string.IsNullOrEmpty(args))
                return "Sends an email.";

            return "Sends an email to " + args + ".";
        }

        public override bool SubExecute(string args, out string userResponse)
        {
            userResponse = null;
            // Args are appended without trimming, so an empty argument yields a bare "mailto:"
            // with no recipient.
            System.Diagnostics.Process.Start("mailto:" + args);
            return true;
        }
    }
}
