using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Blur.CommandLineControl;
using Blur.Commands;
using Xunit;

namespace Blur.Tests
{
    public class CommandLineTests : FreshSettings
    {
        [Fact]
        public void CalculateLineShowsTheResult()
        {
            using (var line = new CommandLineHost())
            {
                line.Type("calculate 2+3*4");
                Assert.Equal("14", line.PressEnter());
                Assert.True(line.SwitchedBack);
                Assert.Equal("", line.Text);

                // Space accepts the suggestion the typed name is a prefix of.
                line.Type("calc 1+1");
                Assert.Equal("calculate 1+1", line.Text);
            }
        }

        [Fact]
        public void LineMatchingNoCommandStartsThatProgram()
        {
            string marker = Folder + "started";
            Directory.CreateDirectory(Folder);
            using (var line = new CommandLineHost())
            {
                line.Type("touch " + marker);
                line.PressEnter();
                Assert.True(WaitFor(() => File.Exists(marker)));
                Assert.True(line.SwitchedBack);
            }
        }

        [Fact]
        public void GetCommandFindsTheLongestCommandNameAndItsArgs()
        {
            CommandStore.Instance.AddCommand(new RunCommand(new[] { "go to" }, "/bin/true|Go"));
            using (var line = new CommandLineHost())
            {
                ICommand command;
                string args, alias;
                Assert.True(line.GetCommand("  Calculate   1+1", out command, out args, out alias));
                Assert.IsType<CalculateCommand>(command);
                Assert.Equal("1+1", args);
                Assert.Equal("calculate   ", alias);

                Assert.True(line.GetCommand("go to notes", out command, out args, out alias));
                Assert.Equal("go to", command.Names.First());
                Assert.Equal("notes", args);

                Assert.True(line.GetCommand("email", out command, out args, out alias));
                Assert.IsType<EmailCommand>(command);
                Assert.Equal("", args);

                Assert.False(line.GetCommand("calculat 1", out command, out args, out alias));
                Assert.False(line.GetCommand("   ", out command, out args, out alias));
            }
        }

        [Fact]
        public void SuggestionsRankByMatchClassThenPriority()
        {
            var command = new CalculateCommand(new[] { "calculate" });
            var suggestions = new List<Suggestion>
            {
                new Suggestion(command, "calc", "clc", "", "", 9),
                new Suggestion(command, "recalculate", "calc", "", "", 1),
                new Suggestion(command, "calculator", "calc", "", "", 1),
                new Suggestion(command, "calculate", "calc", "", "", 5),
                new Suggestion(command, "CALC", "calc", "", "", 0),
                new Suggestion(command, "xyz", "clc", "", "", 9),
            };
            suggestions.Sort();

            Assert.Equal(new[] { MatchClass.Exact, MatchClass.Prefix, MatchClass.Prefix, MatchClass.Substring, MatchClass.Other, MatchClass.Other },
                suggestions.Select(s => s.MatchClass).ToArray());
            Assert.Equal(new[] { "CALC", "calculate", "calculator", "recalculate", "calc", "xyz" }, suggestions.Select(s => s.ListText));
            Assert.True(suggestions[1].TypeAhead().AutomaticListSelection);
            Assert.False(suggestions[4].TypeAhead().AutomaticListSelection);
        }

        [Fact]
        public void UpWithNothingSelectedBrowsesTheHistory()
        {
            using (var line = new CommandLineHost())
            {
                line.Type("calculate 1");
                line.PressEnter();
                line.Type("email x");
                line.PressEnter(1000);

                line.Press(Keys.Up);
                Assert.Equal("email ", line.Text);
                line.Press(Keys.Up);
                Assert.Equal("calculate ", line.Text);
                line.Press(Keys.Down);
                line.Press(Keys.Down);
                Assert.Equal("", line.Text);
            }
        }
    }
}
