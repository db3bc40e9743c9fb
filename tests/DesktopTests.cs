using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Blur.Commands;
using Blur.DataEnricher;
using Xunit;

namespace Blur.Tests
{
    /// <summary>
    /// The launcher and the desktop it works on: the X display, through the stand-in in stubs/user32.
    /// </summary>
    public class DesktopTests : FreshSettings
    {
        [DllImport("user32.dll")]
        private static extern IntPtr GetForegroundWindow();

        private static void Run(string program, string arguments)
        {
            Process.Start(new ProcessStartInfo(program, arguments) { UseShellExecute = false }).WaitForExit();
        }

        private static Process StartWindow(string program, string title)
        {
            var process = Process.Start(new ProcessStartInfo(program, "-title " + title) { UseShellExecute = false });
            WaitFor(() =>
            {
                TaskMonitor.Instance.Scan();
                return TaskMonitor.Instance.WindowsByTitle.ContainsKey(title);
            });
            return process;
        }

        [Fact]
        public void HotKeyTogglesTheLauncherWhichCapturesTheSelectionAndSavesOnClose()
        {
            Settings.Load();
            using (var form = new CommandForm())
            {
                form.Show();
                Assert.False(form.Visible);

                Run("sh", "-c \"printf 'earlier text' | xclip -selection clipboard\"");
                Run("xdotool", "key Escape");
                Assert.True(WaitFor(() => form.Visible));
                Assert.True(WaitFor(() => form.ContainsFocus));

                Run("sh", "-c \"printf 'copied text' | xclip -selection clipboard\"");
                Assert.True(WaitFor(() => ClipboardManager.CapturedString == "copied text"));
                Assert.Equal("earlier text", Clipboard.GetText());

                Run("xdotool", "key Escape");
                Assert.True(WaitFor(() => !form.Visible));

                form.Close();
            }
            Assert.True(File.Exists(Folder + "commands.txt"));
            Assert.Contains("Int32 CustomBinding 27", File.ReadAllLines(Settings.SETTINGS_FILE));
        }

        [Fact]
        public void SwitchBringsTheWindowToTheFront()
        {
            var clock = StartWindow("xclock", "blur-test-clock");
            try
            {
                var window = TaskMonitor.Instance.WindowsByTitle["blur-test-clock"];
                var switchCommand = CommandStore.Instance.GetCommands()["switch"];
                Assert.Equal("Switch to blur-test-clock.", switchCommand.GetDescription(" Blur-Test-Clock "));
                Assert.False(TaskMonitor.Instance.SwitchToWindow("no such window"));

                using (var line = new CommandLineHost())
                {
                    line.Type("test-cl");
                    line.PressEnter(500);
                }
                Assert.True(WaitFor(() => GetForegroundWindow() == window.Handle));
            }
            finally
            {
                clock.Kill();
            }
        }

        [Fact]
        public void ProgramOfASeenWindowIsLearntAndRunAgain()
        {
            StartWindow("xterm", "blur-test-run").Kill();
            var run = CommandStore.Instance.GetCommands()["xterm"] as RunCommand;
            Assert.Equal("/usr/bin/xterm", run.Path);
            CommandStore.Instance.AddCommand(new RunCommand(new[] { "XTerm" }, "/usr/bin/xterm|XTerm"));
            Assert.Single(CommandStore.Instance.GetCommands().Values.Distinct().OfType<RunCommand>());

            WaitFor(() => { TaskMonitor.Instance.Scan(); return !TaskMonitor.Instance.WindowsByTitle.ContainsKey("blur-test-run"); });
            using (var line = new CommandLineHost())
            {
                line.Type("xterm");
                line.PressEnter(500);
            }
            Assert.True(WaitFor(() => Process.GetProcessesByName("xterm").Length > 0));
            foreach (var process in Process.GetProcessesByName("xterm"))
                process.Kill();
        }

        [Fact]
        public void CommandsAndTheirUseCountsSurviveARestart()
        {
            using (var line = new CommandLineHost())
            {
                line.Type("calculate 1+1");
                line.PressEnter();
                line.Type("calculate 1+2");
                line.PressEnter();
            }
            Directory.CreateDirectory(Folder);
            File.WriteAllText(Folder + "program", "");
            CommandStore.Instance.AddCommand(new RunCommand(new[] { "Program" }, Folder + "program|Program"));
            CommandStore.Instance.SaveToDisk();
            File.Delete(Folder + "program");

            CommandStore.Instance.LoadFromDisk();
            var commands = CommandStore.Instance.GetCommands();
            Assert.Equal(2, commands["calculate"].Frequency);
            Assert.Equal(new[] { "calculate", "email", "switch", "translate" }, commands.Keys.OrderBy(k => k));

            // The most used command ranks first, so a letter they share selects it.
            using (var line = new CommandLineHost())
            {
                line.Type("a");
                Assert.Equal("0", line.PressEnter());
            }
        }
    }
}
