/*
 * Shows a borderless, topmost strip that draws tab.png as a layered window at the configured
 * overlay opacity, and redraws it whenever that setting changes.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace Blur
{
    public class TabForm : Form
    {
        public TabForm()
        {
            InitializeComponent();
            // Loaded relative to the current directory and kept for later redraws until Dispose.
            bmp = (Bitmap)Image.FromFile("tab.png");
            Util.SetBitmap(this, bmp, Settings.OverlayOpacity);
            Settings.OverlayOpacityChanged += new SettingChangedEvent(Settings_OverlayOpacityChanged);
            // Set after InitializeComponent, so the width of 800 overrides the designer's 747.
            this.Height = 24;
            this.Width = 800;
        }

        void Settings_OverlayOpacityChanged(Object value)
        {
            Util.SetBitmap(this, bmp, (byte)value);
        }

        protected override CreateParams CreateParams
        {
            get
            {
                CreateParams cp = base.CreateParams;

                // The layered style is needed for bitmap drawing, transparent lets mouse input
                // pass through, and no-activate keeps the strip from taking focus.
                cp.ExStyle |= 0x80000 /* WS_EX_LAYERED */ |
                              0x8 /* WS_EX_TOPMOST */|
                              0x20 /* WS_EX_TRANSPARENT */ |
                              0x8000000 /* WS_EX_NOACTIVATE */;

                return cp;
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            if (disposing)
            {
                // The event is static, so without this the form would stay reachable. A new
                // delegate for the same method and instance compares equal and removes the
                // original.
                Settings.OverlayOpacityChanged -= new SettingChangedEvent(Settings_OverlayOpacityChanged);
                bmp.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.SuspendLayout();
            // 
            // TabForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(747, 24);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.Name = "TabForm";
            this.ShowInTaskbar = false;
            this.Text = "TabForm";
            this.TopMost = true;
            this.ResumeLayout(false);

        }

        private Bitmap bmp;

        private System.ComponentModel.IContainer components;
    }
}
