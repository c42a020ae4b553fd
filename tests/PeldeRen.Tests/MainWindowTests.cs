/*
 * Drives a running main window through the App and Ui helpers and checks what each tray item, key
 * combination, system command or dropped object does. Most tests use App.WithMain with a fresh
 * TestServer. They register a handler for a dialog or message box before the action that opens it,
 * act through the menu, a key press or a page call, then poll with Ui.WaitUntil for the effect.
 * Settings.Global, the current user's registry and GlobalBrowserInfo.Quiting are process-wide, so
 * a test that changes them sets the state it starts from itself. The quit tests go through Exits,
 * which keeps Application.Exit from ending the test process.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Microsoft.Win32;
using Newtonsoft.Json;
using PeldeRen.Browsers;
using Xunit;

namespace PeldeRen.Tests
{
    /// <summary>
    /// The main window's own jobs: the tray menu, its keys, its system menu, dropped files and
    /// quitting.
    /// </summary>
    public class MainWindowTests
    {
        /// <summary>
        /// Opens the tray menu, so that its items show the current state, and closes it again.
        /// </summary>
        private static void OpenMenu(FormMain main)
        {
            main.NotifyIcon.ContextMenuStrip.Show(Point.Empty);
            main.NotifyIcon.ContextMenuStrip.Close();
        }

        [Fact]
        public void TheTrayMenuTurnsZoomOffAndOnAgain()
        {
            App.WithMain(new TestServer(), (main, server) =>
            {
                const string zoom = @"Software\Microsoft\Internet Explorer\Zoom";
                // DeleteValue with false does not throw when the value is absent, so the test
                // always starts with zoom enabled and the first click has to turn it off.
                Registry.CurrentUser.CreateSubKey(zoom).DeleteValue("ZoomDisabled", false);
                OpenMenu(main);
                App.ClickMenu(main, "Zoom uitschakelen");
                Assert.Equal(1, Registry.CurrentUser.OpenSubKey(zoom).GetValue("ZoomDisabled"));
                Assert.Equal(100000, Registry.CurrentUser.OpenSubKey(zoom).GetValue("ZoomFactor"));
                // The menu is opened again so that the item's check mark is read after it has
                // picked up the new registry state.
                OpenMenu(main);
                Assert.True(App.MenuItem(main, "Zoom uitschakelen").Checked);
                App.ClickMenu(main, "Zoom uitschakelen");
                // The second click removes ZoomDisabled rather than writing 0 into it.
                Assert.Null(Registry.CurrentUser.OpenSubKey(zoom).GetValue("ZoomDisabled"));
            });
        }

        [Fact]
        public void TheProxyIsOfferedOnlyWhenSetUpAndThenToggled()
        {
            App.WithMain(new TestServer(), (main, server) =>
            {
                OpenMenu(main);
                // With no proxy host and port set, the item is not offered at all.
                Assert.False(App.MenuItem(main, "Proxy gebruiken").Available);
                // Only the in-memory settings change here; the next opening of the menu has to
                // notice them.
                Settings.Global.ProxyHost = "proxy.local";
                Settings.Global.ProxyPort = 3128;
                OpenMenu(main);
                Assert.True(App.MenuItem(main, "Proxy gebruiken").Available);
                App.ClickMenu(main, "Proxy gebruiken");
                // The settings are read back from the file, so this proves the click saved the
                // choice and did not only change Settings.Global.
                Assert.True(JsonConvert.DeserializeObject<Settings>(File.ReadAllText(App.SettingsFile)).UseProxy);
            });
        }

        [Fact]
        public void RemoteSupportThatCannotBeFetchedIsShownAsAnError()
        {
            App.WithMain(new TestServer(), (main, server) =>
            {
                // The support host (support.example) is never reached from here.
                string error = null;
                // The handler must be in place before the click, because the message box shows up
                // later, once the fetch has failed; the wait below polls for it.
                Ui.WhenMessageBox(text => error = text);
                App.ClickMenu(main, "Remote support opstarten");
                Ui.WaitUntil(() => error != null);
                Assert.StartsWith("Er is een fout", error);
            });
        }

        [Fact]
        public void InDebugModeTheTrayMenuCrashesOnRequest()
        {
            using (var server = new TestServer())
            {
                Ui.Run(() =>
                {
                    // WithMain is not used because DebugMode has to be in the settings file before
                    // App.Start reads it.
                    App.WriteSettings(new { Environments = new[] { new { Url = server.Url } }, DebugMode = true });
                    var main = App.Start();
                    try
                    {
                        Assert.True(App.MenuItem(main, "Debug").Available);
                        // The Crash item's exception surfaces through ClickMenu, which is what
                        // Assert.Throws catches.
                        Assert.Throws<ApplicationException>(() => App.ClickMenu(main, "Crash"));
                    }
                    finally
                    {
                        App.Close(main);
                    }
                });
            }
        }

        [Fact]
        public void TheSystemSettingsOfTheTrayMenuOpenTheChosenEnvironment()
        {
            App.WithMain(new TestServer(), (main, server) =>
            {
                server.Page("ander.html", "Ander");
                // A second environment is added on a page the server really serves, so the
                // navigation can be checked.
                Settings.Global.Environments.Add(new Settings.Environment { Url = server.Url + "ander.html", DisplayName = "Ander" });
                // The handler, registered before the menu click, picks list entry 0 and clicks
                // Openen; the wait below expects this to navigate the main window to ander.html.
                Ui.WhenShown<FormSettings>(settings =>
                {
                    Ui.Find<ListBox>(settings).Single().SelectedIndex = 0;
                    Ui.Click(settings, "Openen");
                });
                App.ClickMenu(main, "Systeeminstellingen");
                Ui.WaitUntil(() => main.GetUrl() == new Uri(server.Url + "ander.html"));
            });
        }

        [Fact]
        public void ShiftF5ReloadsWithoutTheSecondSession()
        {
            App.WithMain(new TestServer(), (main, server) =>
            {
                // The window starts on index.html?a=1&$secondsession=1, the third argument of
                // WithMain. Shift+F5 must reload without the $secondsession parameter, which
                // leaves index.html?a=1.
                Ui.Press(main.controlWebbrowser.webBrowser, Keys.F5 | Keys.Shift);
                Ui.WaitUntil(() => main.GetUrl() == new Uri(server.Url + "index.html?a=1"));
            }, "index.html?a=1&$secondsession=1");
        }

        [Fact]
        public void CtrlDMinimizesTheChildWindowsAndCtrlTabGoesToTheNextWindow()
        {
            App.WithMain(new TestServer(), (main, server) =>
            {
                var child = WindowTests.OpenChild(main, new { Url = "index.html" });
                // The key is pressed in the main window, yet the child is the one that must end up
                // minimized.
                Ui.Press(main.controlWebbrowser.webBrowser, Keys.D | Keys.Control);
                Ui.WaitUntil(() => child.WindowState == FormWindowState.Minimized);

                // SetFocus, given the child's window id, has to restore the minimized child as
                // well as focus it, and the wait checks both.
                App.Execute(main, "SetFocus", new { WindowId = child.GetWindowId() });
                Ui.WaitUntil(() => child.WindowState == FormWindowState.Normal && App.Execute(child, "HasFocus") == "true");
                main.Activate();
                // Ctrl+Tab goes on from the focus order, which the window's Activated event updates
                // after it has the focus.
                Ui.WaitUntil(() => App.Execute(main, "HasFocus") == "true" && GlobalBrowserInfo.BrowserFocus.Last() == main);
                // With the main window last in the focus order, Ctrl+Tab has to move the focus on
                // to the child.
                Ui.Press(main.controlWebbrowser.webBrowser, Keys.Tab | Keys.Control);
                Ui.WaitUntil(() => App.Execute(child, "HasFocus") == "true");
            });
        }

        [Fact]
        public void CtrlShiftDelClearsTheCache()
        {
            App.WithMain(new TestServer(), (main, server) =>
            {
                Ui.Press(main.controlWebbrowser.webBrowser, Keys.Delete | Keys.Control | Keys.Shift);
                // The only visible sign of the cleared cache is the tray balloon, so its exact
                // text is awaited.
                Ui.WaitUntil(() => Ui.Balloon() == "Cache geleegd: Uw bestanden uit de cache zijn verwijderd");
            });
        }

        [Fact]
        public void OnlyAPlainDeleteIsLeftToTheWebControl()
        {
            App.WithMain(new TestServer(), (main, server) =>
            {
                var web = main.controlWebbrowser.webBrowser;
                Ui.Press(web, Keys.Delete);
                // After a plain Delete the web control's own shortcuts stay on, so the control
                // handles the key itself.
                Assert.True(web.WebBrowserShortcutsEnabled);
                Ui.Press(web, Keys.C | Keys.Control);
                // Any other combination, such as Ctrl+C, switches those shortcuts off, leaving the
                // key to the program.
                Assert.False(web.WebBrowserShortcutsEnabled);
            });
        }

        [Fact]
        public void TheSystemMenuHidesTheMainWindowAndShowsItsDesktopAgain()
        {
            App.WithMain(new TestServer(), (main, server) =>
            {
                var child = WindowTests.OpenChild(main, new { Url = "index.html" });
                // A system command on the main window hides it while its child stays open; the
                // window is then shown and minimized so that a system command from the child can
                // be seen bringing it back to Normal.
                Ui.SystemCommand(main, 4);
                Assert.False(main.Visible);
                main.Show();
                main.WindowState = FormWindowState.Minimized;
                // Minimizing is not waited on by WindowState's setter, so the test waits until it
                // has happened before sending the child's command.
                Ui.WaitUntil(() => main.WindowState == FormWindowState.Minimized);
                Ui.SystemCommand(child, 1);
                Ui.WaitUntil(() => main.WindowState == FormWindowState.Normal);
            });
        }

        private static DragEventArgs Drag(object data, string format)
        {
            // The data sits under one format only, the allowed effects are All and the effect
            // starts at None, so a handler that leaves Effect alone reads as a refusal.
            return new DragEventArgs(new DataObject(format, data), 0, 0, 0, DragDropEffects.All, DragDropEffects.None);
        }

        private static void Raise(Control control, string handler, DragEventArgs e)
        {
            // OnDragEnter and OnDragDrop are protected instance methods of Control, so reflection
            // calls them to simulate a drag without a real drag operation.
            typeof(Control).GetMethod(handler, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(control, new object[] { e });
        }

        [Fact]
        public void DroppedFilesAreAcceptedAndShown()
        {
            App.WithMain(new TestServer(), (main, server) =>
            {
                var text = Drag("tekst", DataFormats.Text);
                Raise(main.controlWebbrowser, "OnDragEnter", text);
                // Plain text is refused: the effect stays None.
                Assert.Equal(DragDropEffects.None, text.Effect);

                var file = TestFiles.NewPath(".txt");
                var files = Drag(new[] { file }, DataFormats.FileDrop);
                Raise(main.controlWebbrowser, "OnDragEnter", files);
                Assert.Equal(DragDropEffects.All, files.Effect);
                string shown = null;
                // The drop shows the dropped path in a message box, captured here and compared
                // with the file's path.
                Ui.WhenMessageBox(message => shown = message);
                Raise(main.controlWebbrowser, "OnDragDrop", files);
                Assert.Equal(file, shown);
            });
        }

        /// <summary>
        /// Whether the action on a main window has the program exit: a form loaded before the main
        /// window refuses the exit, as WinForms lets a form do, so that the test process goes on.
        /// </summary>
        private static bool Exits(TestServer server, Action<FormMain> action)
        {
            // Stays false unless the guard form sees an exit request while the program says it is
            // quitting; |= keeps a true from an earlier closing event.
            var exited = false;
            using (var guard = new Form { ShowInTaskbar = false, Size = new Size(10, 10) })
            {
                guard.FormClosing += (sender, e) =>
                {
                    exited |= e.CloseReason == CloseReason.ApplicationExitCall && GlobalBrowserInfo.Quiting;
                    // Cancelling only exit requests still lets the guard close normally when the
                    // using block disposes it.
                    e.Cancel = e.CloseReason == CloseReason.ApplicationExitCall;
                };
                // The guard is shown before the main window starts, so it is open when the action
                // asks the program to exit.
                guard.Show();
                var main = App.StartOn(server.Url);
                try
                {
                    action(main);
                }
                finally
                {
                    // Quiting is reset before closing, so that closing this window and each later
                    // Exits call start from a program that is not quitting.
                    GlobalBrowserInfo.Quiting = false;
                    App.Close(main);
                }
            }

            return exited;
        }

        [Fact]
        public void TheTrayMenuCtrlShiftQAndThePageQuitTheProgram()
        {
            using (var server = new TestServer())
            {
                Ui.Run(() =>
                {
                    // The three ways of quitting run one after another in one Ui.Run, each with
                    // its own guard form and main window on the same server.
                    Assert.True(Exits(server, main => App.ClickMenu(main, "Afsluiten")));
                    Assert.True(Exits(server, main => Ui.Press(main.controlWebbrowser.webBrowser, Keys.Q | Keys.Control | Keys.Shift)));
                    Assert.True(Exits(server, main => App.Execute(main, "Quit")));
                });
            }
        }
    }
}
