/*
 * Exercises the translate command end to end, typing into a command line that talks to a local
 * Python translation server, and checks its description text and language completion directly.
 * Each test starts its own server and deletes its settings folder afterwards; tests run one at a
 * time, so the fixed port is never shared.
 */
using System.Diagnostics;
using System.Net.Sockets;
using Blur.Commands;
using Xunit;

namespace Blur.Tests
{
    /// <summary>
    /// Runs against the translation stand-in on the port that this assembly's App.config names.
    /// </summary>
    public class TranslateTests : FreshSettings
    {
        private readonly Process m_Server;

        public TranslateTests()
        {
            // Port 8732 is passed to the server script, and the stubs folder is found by walking
            // up from the test binaries.
            m_Server = Process.Start(new ProcessStartInfo("python3", RepositoryFile("stubs/translate-server/server.py") + " 8732") { UseShellExecute = false });
            // Blocks until a TCP connection to the server succeeds, so no test types before it
            // listens.
            WaitFor(() =>
            {
                try { using (new TcpClient("127.0.0.1", 8732)) return true; }
                catch (SocketException) { return false; }
            });
        }

        public override void Dispose()
        {
            // The server is stopped before base.Dispose deletes the settings folder.
            m_Server.Kill();
            m_Server.WaitForExit();
            base.Dispose();
        }

        [Fact]
        public void TranslateLineShowsTheTranslation()
        {
            using (var line = new CommandLineHost())
            {
                line.Type("translate the red house into spanish");
                Assert.Equal("La casa roja", line.PressEnter());
            }
        }

        [Fact]
        public void TranslateWithNothingTypedTranslatesTheCapturedSelection()
        {
            // The line break and leading space in the captured text are expected not to change the
            // translation.
            ClipboardManager.CapturedString = "la casa\r\n roja";
            using (var line = new CommandLineHost())
            {
                line.Type("translate");
                Assert.Equal("The red house", line.PressEnter());
            }
        }

        [Fact]
        public void MissingLanguagePairGivesNoTranslation()
        {
            Assert.Null(Translator.Instance.Translate("hola", "unknown", "french"));
            using (var line = new CommandLineHost())
            {
                line.Type("translate hola into french");
                // A shorter wait, since no response is expected and PressEnter returns null once
                // the time runs out.
                Assert.Null(line.PressEnter(2000));
            }
        }

        [Fact]
        public void DescriptionReadsTheTextAndLanguages()
        {
            var translate = new TranslateCommand(new[] { "translate" });
            Assert.Equal("Translates \"the red house\" into Spanish.", translate.GetDescription("the red house into spanish"));
            Assert.Equal("Translates \"hola amigo\" into English.", translate.GetDescription("hola amigo"));
            // A trailing "to" with no language after it leaves the target language out of the
            // description.
            Assert.Equal("Translates \"hola\".", translate.GetDescription("hola to "));
            Assert.Equal("Translates a piece of text.", translate.GetDescription(" into french"));
            ClipboardManager.CapturedString = "casa";
            Assert.Equal("Translates \"casa\" into French.", translate.GetDescription(" into french"));
        }

        [Fact]
        public void SpaceCompletesTheLanguageSuggestion()
        {
            using (var line = new CommandLineHost())
            {
                line.Type("translate casa into sp ");
                Assert.Equal("translate casa into spanish ", line.Text);
            }
        }
    }
}
