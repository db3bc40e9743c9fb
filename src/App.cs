/*
 * Represents one executable, identified by its trimmed, lowercased path, together with the list of
 * its open windows. The constructor picks a display name from the file's version description, then
 * falls back to altName and then to the file name without extension. Windows are added through the
 * exposed list and removed by handle.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;

namespace Blur
{
    // An application abstraction used in the AppSwitchComponenet to facilitate
    //  switching between the various windows an application has open.
    public class App
    {
        private List<Window> m_Windows = new List<Window>();

        public App(string path, string altName)
        {
            // Normalising the path means two paths that differ only in case or surrounding spaces
            // give the same value.
            Path = path.Trim().ToLower();
            var fvi = FileVersionInfo.GetVersionInfo(Path);
            if (fvi != null)
                Name = fvi.FileDescription;
            if (string.IsNullOrEmpty(Name))
                Name = altName;
            ExeName = System.IO.Path.GetFileNameWithoutExtension(Path);
            if (string.IsNullOrEmpty(Name))
                Name = ExeName;
        }

        public List<Window> Windows
        {
            get
            {
                return m_Windows;
            }
        }

        public string ExeName { get; private set; }

        public string Name { get; private set; }

        public string Path { get; private set; }

        /// <summary>
        /// Removes every window whose handle equals h; if no window matches, the list is left
        /// unchanged.
        /// </summary>
        public void RemoveWindow(IntPtr h)
        {
            Windows.RemoveAll(w => w.Handle == h);
        }

        public override string ToString()
        {
            return ExeName;
        }
    }
}
