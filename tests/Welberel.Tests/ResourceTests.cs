/*
 * Checks that the generated string classes and tray images load from their resources.
 */
using Xunit;

namespace Welberel.Tests
{
    public class ResourceTests
    {
        [Fact]
        public void StringClassesAndTrayIconsResolveFromTheirResources()
        {
            // These strings are format patterns with one placeholder each; the others only need to
            // be present and non-empty.
            Assert.Equal("The file is larger than the 32 MB limit.", string.Format(I18n.Global.Strings.FileTooLarge, 32));
            Assert.Equal("Version 1.4.0 is available", string.Format(I18n.MainWindow.Strings.UpdateAvailableText2, "1.4.0"));
            Assert.NotEmpty(I18n.TrayMenu.Strings.CancelUpload);
            Assert.NotEmpty(I18n.AdvancedSettingsWindow.Strings.DisabledHotkey);
            Assert.NotEmpty(I18n.ScreenshotWindow.Strings.FailedCaption);
            Assert.NotEmpty(I18n.SettingsWindow.Strings.AccountNotConfigured);
            Assert.NotEmpty(I18n.AccountConfigWindow.Strings.StartSharing);
            // p9 must load as an image 16 pixels wide, and loader must exist.
            Assert.Equal(16, Properties.Resources.p9.Width);
            Assert.NotNull(Properties.Resources.loader);
        }
    }
}
