using System;

namespace Blur.Commands
{
    public class CalculateCommand : Command
    {
        public CalculateCommand(string[] names) : base(names) { }

        public override string GetDescription(string args)
        {
            args = args.Trim();
            if (string.IsNullOrEmpty(args))
                return "Calculates an expression.";

            return "Calculates " + args + ".";
        }

        public override bool SubExecute(string args, out string userResponse)
        {
            userResponse = Calculator.Instance.Calculate(args).ToString();
            return true;
        }
    }
}
