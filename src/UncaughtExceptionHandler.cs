/*
 * Provides paired extension methods that turn repainting of a control off and back on through
 * WM_SETREDRAW. It also holds the entry point, which installs handlers that log unhandled
 * exceptions and exits if another process with the same name is running. It then loads commands
 * and settings and runs the command form.
 */
using System;
using System.Windows.Forms;

namespace Blur
{
    public static class ExtensionMethods
    {
        /// <summary>
        /// Win32 WM_SETREDRAW message id.
        /// </summary>
        private const int WM_SETREDRAW = 11; 

        [System.Runtime.InteropServices.DllImport("user32.dll")]
        public static extern int SendMessage(IntPtr hWnd, Int32 wMsg, bool wParam, Int32 lParam);

        public static void SuspendDrawing(this Control parent)
        {
            // Stops repainting until ResumeDrawing is called on the same control.
            SendMessage(parent.Handle, WM_SETREDRAW, false, 0);
        }

        public static void ResumeDrawing(this Control parent)
        {
            SendMessage(parent.Handle, WM_SETREDRAW, true, 0);
            // Turning redraw back on does not repaint by itself, so Refresh forces the changes
            // made while suspended onto the screen.
            parent.Refresh();
        }
    }

    static class Program
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        static void Main()
        {
            // Handlers are attached first so that exceptions from loading commands and settings
            // are also logged.
            AppDomain.CurrentDomain.UnhandledException += CurrentDomain_UnhandledException;
            Application.ThreadException += Application_ThreadException;

            string procName = System.Diagnostics.Process.GetCurrentProcess().ProcessName;
            // The result includes this process, so a count above one means another instance is
            // already running, and this one exits without a message.
            System.Diagnostics.Process[] pname = System.Diagnostics.Process.GetProcessesByName(procName);
           if (pname.Length > 1)
               return;
            
            CommandStore.Instance.LoadFromDisk();
            Settings.Load();
            Application.EnableVisualStyles();
            // This must run before any window is created, hence before CommandForm is constructed.
            Application.SetCompatibleTextRenderingDefault(false);

            CommandForm c = new CommandForm();

            Application.Run(c);
        }

        private static void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            try
            {
                ErrorLog.LogCrash((Exception)e.ExceptionObject);
                MessageBox.Show("Blur crashed! Please check errors.txt in the Blur directory for more information.", "Fatal Error", MessageBoxButtons.OK, MessageBoxIcon.Stop);
            }
            finally
            {
                // Exit runs even if writing the log or showing the dialog throws.
                Application.Exit();
            }
        }

        private static void Application_ThreadException(object sender, System.Threading.ThreadExceptionEventArgs e)
        {
            // Starting from Abort means a failure while logging or showing the dialog still ends
            // the application; Retry and Ignore both let it continue.
            DialogResult result = DialogResult.Abort;
            try
            {
                ErrorLog.LogCrash(e.Exception);
                result = MessageBox.Show("Blur encountered an error! Please check errors.txt in the Blur directory and contact the developer. Continue?", "Application Error", MessageBoxButtons.AbortRetryIgnore, MessageBoxIcon.Stop);
            }
            finally
            {
                if (result == DialogResult.Abort) Application.Exit();
            }
        }
    }
}
