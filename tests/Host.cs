using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using Blur;
using Blur.CommandLineControl;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Blur.Tests
{
    /// <summary>
    /// Gives each test an empty settings folder and the command list the program starts with.
    /// </summary>
    public abstract class FreshSettings : IDisposable
    {
        protected readonly string Folder = Path.Combine(Path.GetTempPath(), "blur-tests-" + Guid.NewGuid().ToString("N")) + "/";

        protected FreshSettings()
        {
            Settings.SETTINGS_DIRECTORY = Folder;
            Settings.SETTINGS_FILE = Folder + "settings.txt";
            ClipboardManager.CapturedString = "";
            CommandStore.Instance.LoadFromDisk();
        }

        public virtual void Dispose()
        {
            if (Directory.Exists(Folder))
                Directory.Delete(Folder, true);
        }

        /// <summary>
        /// Pumps the UI thread's messages until the condition holds or the time runs out.
        /// </summary>
        public static bool WaitFor(Func<bool> condition, int milliseconds = 10000)
        {
            var clock = Stopwatch.StartNew();
            while (!condition())
            {
                if (clock.ElapsedMilliseconds > milliseconds)
                    return false;
                Application.DoEvents();
                Thread.Sleep(20);
            }
            return true;
        }

        public static string RepositoryFile(string relative)
        {
            var folder = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
            while (!Directory.Exists(Path.Combine(folder.FullName, "stubs")))
                folder = folder.Parent;
            return Path.Combine(folder.FullName, relative);
        }
    }

    /// <summary>
    /// The program's command line on a form, typed into key by key as a user would.
    /// </summary>
    public class CommandLineHost : AutoCompleteCommandLine, IUserResponse
    {
        private readonly Form m_Form = new Form();

        public string Shown { get; private set; }
        public bool SwitchedBack { get; private set; }

        public CommandLineHost()
        {
            CommandSource = CommandStore.Instance;
            UserResponse = this;
            m_Form.Controls.Add(this);
            m_Form.Show();
            Activate();
        }

        void IUserResponse.Show(string response)
        {
            Shown = response;
        }

        public void Type(string text)
        {
            foreach (char c in text)
                OnKeyPress(new KeyPressEventArgs(c));
        }

        public void Press(Keys key)
        {
            OnKeyDown(new KeyEventArgs(key));
        }

        /// <summary>
        /// Presses Enter and waits for the command's response; null when none comes in time.
        /// </summary>
        public string PressEnter(int milliseconds = 10000)
        {
            Shown = null;
            SendExecute(() => SwitchedBack = true);
            FreshSettings.WaitFor(() => Shown != null, milliseconds);
            return Shown;
        }

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
            if (disposing && !m_Form.IsDisposed)
                m_Form.Dispose();
        }
    }
}
