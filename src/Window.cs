using System;

namespace Blur
{
    /// <summary>
    /// A top-level window found by the TaskMonitor.
    /// </summary>
    public class Window
    {
        public Window(IntPtr handle, string title)
        {
            Handle = handle;
            Title = title;
        }

        public IntPtr Handle { get; private set; }

        public string Title { get; private set; }
    }
}
