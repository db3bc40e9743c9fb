using System;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Blur.CommandLineControl;
using Blur.DataEnricher;

namespace Blur
{
    /// <summary>
    /// The launcher: a borderless window hosting the command line, shown and hidden by the hot key.
    /// </summary>
    public class CommandForm : Form
    {
        #region Win32

        [DllImport("user32.dll")]
        private static extern bool RegisterHotKey(IntPtr hWnd, int id, uint fsModifiers, uint vk);

        [DllImport("user32.dll")]
        private static extern bool UnregisterHotKey(IntPtr hWnd, int id);

        [DllImport("user32.dll")]
        private static extern IntPtr GetForegroundWindow();

        [DllImport("user32.dll")]
        private static extern bool SetForegroundWindow(IntPtr hWnd);

        private const uint MOD_ALT = 0x1;
        private const uint MOD_CONTROL = 0x2;
        private const uint MOD_SHIFT = 0x4;

        private const int HOTKEY_BINDING = 1;
        private const int HOTKEY_CAPSLOCK = 2;

        #endregion

        private AutoCompleteCommandLine m_CommandLine;
        private TabForm m_Tab;
        private IntPtr m_PreviousWindow;
        private bool m_Started;

        public CommandForm()
        {
            InitializeComponent();
            m_CommandLine.CommandSource = CommandStore.Instance;
            m_Tab = new TabForm();
            m_Tab.StartPosition = FormStartPosition.Manual;

            ClipboardManager.Initialize(Handle);

            Keys binding = Settings.CustomBinding;
            uint modifiers = 0;
            if ((binding & Keys.Alt) == Keys.Alt)
                modifiers |= MOD_ALT;
            if ((binding & Keys.Control) == Keys.Control)
                modifiers |= MOD_CONTROL;
            if ((binding & Keys.Shift) == Keys.Shift)
                modifiers |= MOD_SHIFT;
            RegisterHotKey(Handle, HOTKEY_BINDING, modifiers, (uint)(binding & Keys.KeyCode));
            if (Settings.CapsLockActivationEnabled)
                RegisterHotKey(Handle, HOTKEY_CAPSLOCK, 0, (uint)Keys.CapsLock);
        }

        /// <summary>
        /// The launcher starts hidden: Application.Run's first show only makes the handle.
        /// </summary>
        protected override void SetVisibleCore(bool value)
        {
            if (!m_Started)
            {
                m_Started = true;
                value = false;
            }
            base.SetVisibleCore(value);
        }

        protected override void WndProc(ref Message m)
        {
            if (m.Msg == (int)WM.HOTKEY)
            {
                if (Visible)
                    HideLauncher();
                else
                    ShowLauncher();
            }
            else if (!ClipboardManager.WndProc(ref m))
                base.WndProc(ref m);
        }

        private void ShowLauncher()
        {
            m_PreviousWindow = GetForegroundWindow();
            ClipboardManager.Capture(this);
            TaskMonitor.Instance.Scan();

            Rectangle screen = Screen.PrimaryScreen.WorkingArea;
            m_Tab.Location = new Point(screen.Left + (screen.Width - m_Tab.Width) / 2, screen.Top);
            Location = new Point(m_Tab.Left, m_Tab.Bottom);
            m_Tab.Show();
            Show();

            m_CommandLine.Focus();
            m_CommandLine.Activate();
            Activate();
        }

        private void HideLauncher()
        {
            m_CommandLine.Deactivate();
            // A capture whose copy changed nothing must not take a later copy of the user's.
            ClipboardManager.SetExpecting(false);
            m_Tab.Hide();
            Hide();
        }

        /// <summary>
        /// Called on the command's worker thread before it runs.
        /// </summary>
        private void SwitchBack()
        {
            Invoke((Action)(() =>
            {
                HideLauncher();
                SetForegroundWindow(m_PreviousWindow);
            }));
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Enter)
            {
                m_CommandLine.SendExecute(SwitchBack);
                e.Handled = true;
            }
            else if (e.KeyCode == Keys.Escape)
            {
                HideLauncher();
                e.Handled = true;
            }
            else if (e.Alt && e.KeyCode == Keys.F4)
            {
                // Windows closes the form on Alt+F4 by itself; Mono leaves it to a window manager.
                Close();
                e.Handled = true;
            }
            base.OnKeyDown(e);
        }

        protected override void OnDeactivate(EventArgs e)
        {
            HideLauncher();
            base.OnDeactivate(e);
        }

        protected override void OnFormClosed(FormClosedEventArgs e)
        {
            ClipboardManager.ShutDown(Handle);
            UnregisterHotKey(Handle, HOTKEY_BINDING);
            UnregisterHotKey(Handle, HOTKEY_CAPSLOCK);
            CommandStore.Instance.SaveToDisk();
            Settings.SaveSettings();
            base.OnFormClosed(e);
        }

        private void InitializeComponent()
        {
            this.m_CommandLine = new Blur.CommandLineControl.AutoCompleteCommandLine();
            this.SuspendLayout();
            // 
            // m_CommandLine
            // 
            this.m_CommandLine.Dock = System.Windows.Forms.DockStyle.Fill;
            this.m_CommandLine.Name = "m_CommandLine";
            // 
            // CommandForm
            // 
            this.BackColor = System.Drawing.Color.Black;
            this.ClientSize = new System.Drawing.Size(800, 170);
            this.Controls.Add(this.m_CommandLine);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.KeyPreview = true;
            this.Name = "CommandForm";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
            this.Text = "Blur";
            this.TopMost = true;
            this.ResumeLayout(false);
        }
    }
}
