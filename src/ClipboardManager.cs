using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.Threading;

namespace Blur
{
    /// <summary>
    /// Puts a window into the clipboard viewer chain so it can pick up text that another program
    /// copies. Capture sends Ctrl+C to that program, and WndProc reads the clipboard when the
    /// resulting change arrives.
    /// </summary>
    public static class ClipboardManager
    {
        // clipboard access monitoring
        [DllImport("User32.dll", CharSet = CharSet.Auto)]
        static extern IntPtr SetClipboardViewer(IntPtr hWnd);

        [DllImport("User32.dll", CharSet = CharSet.Auto)]
        static extern bool ChangeClipboardChain(IntPtr hWndRemove, IntPtr hWndNewNext);

        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        static extern int SendMessage(IntPtr hwnd, int wMsg, IntPtr wParam, IntPtr lParam);

        /// <summary>
        /// This is the next viewer in the chain. Change and chain notices that are not meant for
        /// this window must be forwarded to it, or the viewers after it stop getting them.
        /// </summary>
        static IntPtr _ClipboardViewerNext;

        // public interface
        static string _capturedString = "";

        static bool expecting = false;
        static object padlock = new object();

        static DataObject savedClipboard = null;
        static CommandForm form = null;

        public static string CapturedString 
        { 
            get{ return _capturedString;} 
            // Line breaks and tabs are stripped so a selection becomes one command line, e.g.
            // "a\r\nb\tc" becomes "abc". Setting null throws.
            set { _capturedString = value.Replace("\r", "").Replace("\n", "").Replace("\t", ""); }
        }

        public static void Capture(CommandForm f)
        {
            form = f;
            CapturedString = "";

            // The user's clipboard is kept, its own formats without conversions, to be put back
            // once the copied selection is read. Mono answers null for an empty clipboard.
            IDataObject current = Clipboard.GetDataObject();
            savedClipboard = new DataObject();
            if (current != null)
                foreach (string format in current.GetFormats(false))
                    savedClipboard.SetData(format, false, current.GetData(format, false));

            // SendWait runs off the UI thread, so the UI thread stays free to receive the
            // clipboard notice the keystroke causes. The flag is set before the keystroke so that
            // change is treated as the capture.
            Thread thr = new Thread(new ThreadStart(delegate()
            {
                SetExpecting(true);
                SendCopyKeystroke();
            })) { Name = "Clipboard Capture Thread", IsBackground = true };
            thr.Start();
        }

        public static void Initialize(IntPtr hWnd)
        {
            _ClipboardViewerNext = SetClipboardViewer(hWnd);
        }

        public static void ShutDown(IntPtr hWnd)
        {
            // Pass the same handle given to Initialize, before the window goes away, so the chain
            // links past it.
            ChangeClipboardChain(hWnd, _ClipboardViewerNext);
        }

        static bool GetExpecting()
        {
            bool ret;

            // Makes sure the value doesn't get changed by more than one thread
            // at the same time
            lock (padlock)
            {
                ret = expecting;
            }

            return ret;
        }

        internal static void SetExpecting(bool val)
        {
            // Makes sure the value doesn't get changed by more than one thread
            // at the same time
            lock (padlock)
            {
                // Only actual transitions act, so a repeated false does nothing and savedClipboard
                // is put back on the clipboard at most once per capture.
                if (val && !expecting)
                    expecting = true;
                else if (expecting && !val)
                {
                    expecting = false;

                    if (savedClipboard != null)
                        Clipboard.SetDataObject(savedClipboard, true);
                }
            }
        }

        static void SendCopyKeystroke()
        {
            // do copy
            System.Windows.Forms.SendKeys.SendWait("^c");
        }

        static void SendPasteKeystroke()
        {
            // do Paste
            System.Windows.Forms.SendKeys.SendWait("^v");
        }

        static void GetClipboardData()
        {
            IDataObject iData = new DataObject();

            try
            {
                iData = Clipboard.GetDataObject();
            }
            catch (System.Runtime.InteropServices.ExternalException)
            {
                // This is thrown while another process holds the clipboard. The capture is skipped
                // and CapturedString stays empty.
                return;
            }
            catch (Exception e)
            {
                MessageBox.Show(e.ToString());
                return;
            }

            // override BMP and image clipboard hijacking - Text is the ultimate fallback!
            if (iData.GetDataPresent(DataFormats.UnicodeText))
                CapturedString = (String)(iData.GetData(DataFormats.UnicodeText));
            else if (iData.GetDataPresent(DataFormats.Text))
                CapturedString = (String)(iData.GetData(DataFormats.Text));
        }

        /// <summary>
        /// Returns false for messages not handled here so the caller can process them normally.
        /// Initialize must have been called with this window's handle.
        /// </summary>
        internal static bool WndProc(ref Message m)
        {
            switch ((WM)m.Msg)
            {
                case WM.DRAWCLIPBOARD:
                    if (GetExpecting())
                    {
                        GetClipboardData();
                        // Cleared after one read so later clipboard changes by the user are not
                        // taken as captures.
                        SetExpecting(false);
                    }
                    
                    SendMessage(_ClipboardViewerNext, m.Msg, m.WParam, m.LParam);
                    break;
                case WM.CHANGECBCHAIN:
                    // When the window leaving the chain is our next one, link to its successor
                    // instead of forwarding.
                    if (m.WParam == _ClipboardViewerNext)
                        _ClipboardViewerNext = m.LParam;
                    else
                        SendMessage(_ClipboardViewerNext, m.Msg, m.WParam, m.LParam);
                    break;
                default:
                    return false;
            }

            return true;
        }
    }
}
