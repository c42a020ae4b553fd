using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Microsoft.Win32;
using Newtonsoft.Json;
using PeldeRen.Browsers;
using Xunit;
using static PeldeRen.Cryptography;

namespace PeldeRen.Tests
{
    /// <summary>
    /// The page API on window data, the status bar, balloon tips, the error state, the log, the
    /// version, stored login data, password dialogs and the legacy openWindow.
    /// </summary>
    public class WindowApiTests
    {
        [Fact]
        public void WindowDataBelongsToItsWindowAndGlobalDataToAll()
        {
            App.WithMain(new TestServer(), (main, server) =>
            {
                var child = WindowTests.OpenChild(main, new { Url = "index.html" });
                App.Execute(child, "SetData", new { Name = "order", Value = "7" });
                App.Execute(child, "SetGlobalData", new { Name = "klant", Value = "3" });
                // Values come back JSON-encoded, hence the quotes.
                Assert.Equal("\"7\"", App.Execute(child, "GetData", new { Name = "order" }));
                // Window data set on the child is not visible from the main window.
                Assert.Null(App.Execute(main, "GetData", new { Name = "order" }));
                Assert.Equal("\"3\"", App.Execute(main, "GetGlobalData", new { Name = "klant" }));
            });
        }

        [Fact]
        public void TheStatusBarShowsItsTextAndSections()
        {
            App.WithMain(new TestServer(), (main, server) =>
            {
                var child = WindowTests.OpenChild(main, new { Url = "index.html", ShowStatus = true });
                Assert.True(child.StatusBar.Visible);
                App.Execute(child, "SetStatusBar", new { Text = "Klaar", Color = "Red" });
                Assert.Equal("Klaar", child.StatusBarLabel.Text);
                Assert.Equal(System.Drawing.Color.Red, child.StatusBarLabel.ForeColor);
                App.Execute(child, "SetStatusBar", new { Text = "Zonder kleur" });
                // A call without Color does not keep the earlier Red.
                Assert.NotEqual(System.Drawing.Color.Red, child.StatusBarLabel.ForeColor);
                // The added section gets index 1 because the bar already holds one item.
                // ResetStatusBar leaves only that one.
                Assert.Equal("1", App.Execute(child, "AddStatusBarSection", new { Width = 80, Text = "Regel 1", Color = "Red" }));
                App.Execute(child, "UpdateStatusBarSection", new { Index = 1, Text = "Regel 2", BackgroundColor = "Yellow" });
                Assert.Equal("Regel 2", child.StatusBar.Items[1].Text);
                Assert.Equal(System.Drawing.Color.Yellow, child.StatusBar.Items[1].BackColor);
                App.Execute(child, "HideStatusBar");
                Assert.False(child.StatusBar.Visible);
                App.Execute(child, "ResetStatusBar");
                Assert.Single(child.StatusBar.Items.Cast<ToolStripItem>());
            });
        }

        [Fact]
        public void UpdateWindowGivesTheWindowTheIconOfThePage()
        {
            var png = File.ReadAllBytes(TestFiles.Image(24, 24, System.Drawing.Imaging.ImageFormat.Png));
            App.WithMain(new TestServer().Add("icoon.png", png, "image/png"), (main, server) =>
            {
                App.Execute(main, "UpdateWindow", new { Icon = "icoon.png" });
                var icon = main.Icon;
                Assert.Equal(24, icon.Width);
                // Expects the image from TestFiles.Image to be orange at its top-left pixel.
                Assert.Equal(System.Drawing.Color.Orange.ToArgb(), icon.ToBitmap().GetPixel(0, 0).ToArgb());
                // An empty Icon keeps the current icon object unchanged.
                App.Execute(main, "UpdateWindow", new { Icon = "" });
                Assert.Same(icon, main.Icon);
            });
        }

        [Fact]
        public void ABalloonTipWithAFixedTimeOutIsHiddenAfterIt()
        {
            App.WithMain(new TestServer(), (main, server) =>
            {
                // One balloon timer is shared by all windows.
                var timer = GlobalBrowserInfo.SharedBrowserObjectMethods.TimerBalloon;
                App.Execute(main, "ShowBalloonTip", new { Header = "Let op", Message = "Opgeslagen", TimeOut = 300, FixedTimeOut = true, Icon = "Info" });
                Assert.Equal("Let op: Opgeslagen", Ui.Balloon());
                Assert.True(timer.Enabled);
                // With a 300 ms fixed time-out, the timer disables itself once it has fired.
                Ui.WaitUntil(() => !timer.Enabled);
                App.Execute(main, "ShowBalloonTip", new { Header = "Let op", Message = "Opgeslagen", TimeOut = 5000, FixedTimeOut = true });
                // Hiding stops the 5000 ms timer before it fires.
                App.Execute(main, "HideBalloonTip");
                Assert.False(timer.Enabled);
            });
        }

        [Fact]
        public void TheErrorStateHidesTheChildWindowsUntilItEnds()
        {
            App.WithMain(new TestServer(), (main, server) =>
            {
                var child = WindowTests.OpenChild(main, new { Url = "index.html" });
                App.Execute(main, "EnableErrorState");
                Assert.False(child.Visible);
                App.Execute(main, "DisableErrorState");
                Assert.True(child.Visible);
            });
        }

        [Fact]
        public void TheLogVersionAndSoftwareVersionAreKept()
        {
            App.WithMain(new TestServer(), (main, server) =>
            {
                LogSink.Start();
                App.Execute(main, "Log", new { Message = "pagina geladen" });
                Assert.Contains(LogSink.Messages, m => m.Contains("pagina geladen"));
                Assert.Equal("106", App.Execute(main, "GetVersion"));
                App.Execute(main, "SetSoftwareVersion", new { Build = 170 });
                Assert.Equal(170, JsonConvert.DeserializeObject<Settings>(File.ReadAllText(App.SettingsFile)).UrlSettings["127.0.0.1"].BuildNumber);
            });
        }

        [Fact]
        public void TheLoginNameAndPasswordAreStoredPerHost()
        {
            App.WithMain(new TestServer(), (main, server) =>
            {
                App.Execute(main, "SetSystemSetting", new { Setting = "loginname", Value = "jansen" });
                App.Execute(main, "SetSystemSetting", new { Setting = "password", Value = "geheim" });
                Assert.Equal("\"jansen\"", App.Execute(main, "GetSystemSetting", new { Setting = "loginname" }));
                Assert.Equal("\"geheim\"", App.Execute(main, "GetSystemSetting", new { Setting = "password" }));
                // The stored password bytes are not the plain UTF-8 of the value.
                Assert.NotEqual("geheim", System.Text.Encoding.UTF8.GetString(Settings.Global.GetUrlSettings(main.GetUrl()).Password));
                Assert.Null(App.Execute(main, "GetSystemSetting", new { Setting = "kleur" }));
                // A call without Setting throws instead of answering null.
                Assert.Throws<TargetInvocationException>(() => App.Execute(main, "SetSystemSetting", new { Value = "x" }));
            });
        }

        private static void EnterPassword(Form dialog, string password, string key = null, bool store = false)
        {
            // Text boxes are found by control name. Both password boxes get the same value.
            var boxes = Ui.Find<TextBox>(dialog).ToDictionary(box => box.Name);
            boxes["textBoxPassword1"].Text = password;
            boxes["textBoxPassword2"].Text = password;
            if (key != null)
            {
                boxes["textBoxKey"].Text = key;
                // Single() requires exactly one check box in the dialog.
                Ui.Find<CheckBox>(dialog).Single().Checked = store;
            }

            Ui.Click(dialog, "Bevestig");
        }

        [Fact]
        public void AMasterPasswordOfEightCharactersEncryptsTheValue()
        {
            App.WithMain(new TestServer(), (main, server) =>
            {
                string warning = null;
                // The handlers nest: the first dialog gets a 4-character password, the warning box
                // then arms a handler for the dialog shown again, and that one gets 11 characters.
                Ui.WhenShown<FormEnterPassword>(dialog =>
                {
                    Ui.WhenMessageBox(text =>
                    {
                        warning = text;
                        Ui.WhenShown<FormEnterPassword>(again => EnterPassword(again, "lang genoeg"));
                    });
                    EnterPassword(dialog, "kort");
                });
                var result = JsonConvert.DeserializeObject<string>(App.Execute(main, "EncryptWithPassword", new { Salt = "zout", Value = "gegevens" }));
                Assert.Equal("Wachtwoord moet uit minimaal 8 karakters bestaan", warning);
                // The key is the SHA256 of salt, "|" and the SHA256 of the password. For example:
                // "zout|" + hash("lang genoeg").
                var key = SHA256.GetHashString("zout|" + SHA256.GetHashString("lang genoeg"));
                Assert.Equal("gegevens", Security.decrypt(System.Convert.FromBase64String(result), key));
            });
        }

        [Fact]
        public void AStoredEncryptionKeyCopiesThePasswordWithoutAsking()
        {
            App.WithMain(new TestServer(), (main, server) =>
            {
                var id = Guid.NewGuid().ToString();
                var key = SHA256.GetHashString("zout|" + SHA256.GetHashString("sleutel"));
                // Check is Test encrypted with the key from "sleutel", so the entered key can be
                // checked against it.
                var parameters = new { Title = "Leverancier", Key = id, Salt = "zout", Test = "controle", Check = PeldeRen.Convert.toBase64(Security.encrypt("controle", key)) };

                Ui.WhenShown<FormEnterPassword>(dialog => EnterPassword(dialog, "wachtwoord", "sleutel", true));
                var target = JsonConvert.DeserializeObject<string>(App.Execute(main, "SetPassword", parameters));
                // The key is stored per id, with the id in "N" form: 32 hex digits without
                // hyphens.
                Assert.Equal(key, Registry.CurrentUser.OpenSubKey(@"Software\PeldeRen\Keys").GetValue(Guid.Parse(id).ToString("N")));

                string message = null;
                Ui.WhenMessageBox(text => message = text);
                // No dialog handler is armed, so the copy has to work from the stored key without
                // asking.
                App.Execute(main, "CopyPassword", new { parameters.Title, parameters.Key, parameters.Salt, parameters.Test, parameters.Check, Target = target });
                Assert.Equal("Wachtwoord is gekopieerd", message);
                Assert.Equal("wachtwoord", Clipboard.GetText());
            });
        }

        [Fact]
        public void TheLegacyOpenWindowOpensAPageWithItsData()
        {
            App.WithMain(new TestServer(), (main, server) =>
            {
                // The legacy call takes lower-case names. Only the width is checked; the zero
                // height and position are passed as they are.
                var external = (BrowserControl.BrowserExternal)main.BrowserScriptInvoker.openWindow(new { url = server.Url + "index.html", data = "gegevens", width = 500, height = 0, top = 0, left = 0 });
                var window = Application.OpenForms.OfType<FormBrowser>().Single();
                Assert.Equal("gegevens", external.Data);
                Assert.Equal(500, window.Width);
                Ui.WaitUntil(() => window.Text == "Testpagina");
                external.SetTitle("Oud venster");
                Assert.Equal("Oud venster", window.Text);
                external.Close();
                // Closing through the external object disposes the window.
                Assert.True(window.IsDisposed);
            });
        }
    }
}
