/*
 * Checks that settings saved to the fresh folder load back, that hand-appended lines of the form
 * type, name, value are read too, and that an unparsable value makes loading throw.
 */
using System;
using System.IO;
using System.Windows.Forms;
using Xunit;

namespace Blur.Tests
{
    public class SettingsTests : FreshSettings
    {
        [Fact]
        public void SavedAndHandEditedSettingsAreReadBack()
        {
            Settings.Load();
            Assert.Equal(Keys.Escape, Settings.CustomBinding);
            Settings.CustomBinding = Keys.Control | Keys.Space;
            Settings.OverlayOpacity = 99;
            Settings.SaveSettings();

            // Loading must skip the blank line, and FeedbackWaitTime written as 5 is expected back
            // as 1000.
            File.AppendAllText(Settings.SETTINGS_FILE, "Boolean CapsLockActivationEnabled 1\n\nInt32 FeedbackWaitTime 5\n");
            Settings.Load();
            Assert.Equal(Keys.Control | Keys.Space, Settings.CustomBinding);
            Assert.Equal(99, Settings.OverlayOpacity);
            Assert.True(Settings.CapsLockActivationEnabled);
            Assert.Equal(1000, Settings.FeedbackWaitTime);

            File.WriteAllText(Settings.SETTINGS_FILE, "Int32 CustomBinding abc\n");
            Assert.Throws<FormatException>(() => Settings.Load());
        }
    }
}
