using System.IO;
using System.Linq;
using Blur.Commands;
using Xunit;

namespace Blur.Tests
{
    public class CommandTests : FreshSettings
    {
        [Fact]
        public void LoadKeepsTheUseCountOfACommandWithoutArgs()
        {
            var command = Command.Load("SwitchCommand```switch|``````3");
            Assert.IsType<SwitchCommand>(command);
            Assert.Equal(3, command.Frequency);
        }

        [Fact]
        public void SerialiseAndLoadRoundTrip()
        {
            string program = Folder + "program";
            Directory.CreateDirectory(Folder);
            File.WriteAllText(program, "");
            var run = new RunCommand(new[] { "blur", "Blur Launcher" }, program + "|Blur Launcher");
            run.IncrementFrequency();
            var loaded = (RunCommand)Command.Load(run.Serialise());
            Assert.Equal(new[] { "blur", "Blur Launcher" }, loaded.Names);
            Assert.Equal(program, loaded.Path);
            Assert.Equal("Blur Launcher", loaded.AppName);
            Assert.Equal(1, loaded.Frequency);
            Assert.Equal(run.GetUniqueID(), loaded.GetUniqueID());

            Assert.IsType<EmailCommand>(Command.Load("Email```mail|email|``````"));
            Assert.Null(Command.Load("RunCommand```gone|```/no/such/file|gone```4"));
            Assert.Null(Command.Load("NoSuchCommand```x|``````1"));
            Assert.Null(Command.Load("SwitchCommand"));
        }

        [Fact]
        public void EmailLineDescribesAndRunsTheMailCommand()
        {
            using (var line = new CommandLineHost())
            {
                var email = (Command)CommandStore.Instance.GetCommands()["email"];
                Assert.Equal("Sends an email to bob@example.com.", email.GetDescription(" Bob@Example.com"));
                Assert.Equal("Sends an email.", email.GetDescription(""));

                // Mono's mailto: handler fails on Linux; the command line survives it.
                line.Type("email bob@example.com");
                Assert.Null(line.PressEnter(1000));
                Assert.Equal(1, email.Frequency);
                Assert.Equal("", line.Text);
            }
        }
    }
}
