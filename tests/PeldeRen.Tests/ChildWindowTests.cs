/*
 * Tests of child windows opened from the main window or from another child, each on a fresh main
 * window showing a local test server's page. A test opens children with WindowTests.OpenChild and
 * then calls page API methods by name through App.Execute. It calls them either on the child
 * itself or on the main window, passing the child's id from GetWindowId. Results come back as JSON
 * text, so booleans are compared as "true" and "false". Where a step shows only in the log,
 * LogSink.Start is called before that step and the collected messages are checked after it.
 */
using System.Linq;
using System.Windows.Forms;
using Newtonsoft.Json.Linq;
using PeldeRen.Browsers;
using Xunit;

namespace PeldeRen.Tests
{
    public class ChildWindowTests
    {
        /// <summary>
        /// True when any collected log message contains the text as a substring, so a short event
        /// name such as "taskBarUpdate" matches a longer message line.
        /// </summary>
        private static bool Logged(string text) => LogSink.Messages.Any(m => m.Contains(text));

        [Fact]
        public void AChildWindowIsKnownUnderItsIdWithItsTitleAndSettings()
        {
            App.WithMain(new TestServer().Page("kind.html", "Kind"), (main, server) =>
            {
                LogSink.Start();
                // WindowArguments is itself JSON text inside the JSON parameters; GetWindowInfo
                // hands it back as the same string rather than as a parsed object.
                var child = WindowTests.OpenChild(main, new { Url = "kind.html", Width = 500, Height = 400, WindowArguments = "{\"id\":7}" });
                Assert.True(Logged("taskBarUpdate"));
                App.Execute(child, "SetTitle", new { Title = "Order 7" });
                // The caption gets " (PeldeRen)" appended while GetWindowInfo reports the bare
                // title, so "Order 7" shows as "Order 7 (PeldeRen)".
                Assert.Equal("Order 7 (PeldeRen)", child.Text);
                var info = JObject.Parse(App.Execute(main, "GetWindowInfo", new { WindowId = child.GetWindowId() }));
                Assert.Equal(child.GetWindowId(), (string)info["WindowId"]);
                Assert.Equal("Order 7", (string)info["Title"]);
                // The relative Url "kind.html" is stored resolved against the server's address.
                Assert.Equal(server.Url + "kind.html", (string)info["Settings"]["Url"]);
                Assert.Equal("{\"id\":7}", (string)info["Settings"]["WindowArguments"]);
            });
        }

        [Fact]
        public void AModalChildDisablesItsOpenerUntilItIsClosed()
        {
            App.WithMain(new TestServer(), (main, server) =>
            {
                var opener = WindowTests.OpenChild(main, new { Url = "index.html" });
                // The modal child is opened from the opener, not from main, so it is the opener's
                // ModalChild and Plexiglass that are set.
                var modal = WindowTests.OpenChild(opener, new { Url = "index.html", Modal = true });
                Assert.Same(modal, opener.ModalChild);
                Assert.NotNull(opener.Plexiglass);

                LogSink.Start();
                App.Execute(opener, "CloseDialog", new { WindowId = modal.GetWindowId() });
                // The test waits for the modal to be disposed before checking that the opener's
                // ModalChild and Plexiglass are cleared.
                Ui.WaitUntil(() => modal.IsDisposed);
                Assert.Null(opener.ModalChild);
                Assert.Null(opener.Plexiglass);
                Assert.True(Logged("childWindowClose"));
            });
        }

        [Fact]
        public void AChildWindowIsMinimizedMaximizedAndRestoredById()
        {
            App.WithMain(new TestServer(), (main, server) =>
            {
                var child = WindowTests.OpenChild(main, new { Url = "index.html", Resizable = true });
                // One id object serves all three calls, which are made on the main window rather
                // than on the child.
                var id = new { WindowId = child.GetWindowId() };
                // The window manager applies the state. Mono does not read a maximized state
                // back from the window manager: the maximized window's size tells.
                var screen = Screen.FromControl(child).WorkingArea;
                App.Execute(main, "MaximizeDialog", id);
                // The width is compared with the working area, not with the full screen bounds.
                Ui.WaitUntil(() => child.Width >= screen.Width);
                App.Execute(main, "MinimizeDialog", id);
                Ui.WaitUntil(() => child.WindowState == FormWindowState.Minimized);
                App.Execute(main, "RestoreDialog", id);
                // Restoring must bring the window back both to the Normal state and to being
                // visible.
                Ui.WaitUntil(() => child.WindowState == FormWindowState.Normal && child.Visible);
            });
        }

        [Fact]
        public void AWindowGetsTheFocusAndFlashesWithoutIt()
        {
            App.WithMain(new TestServer(), (main, server) =>
            {
                var first = WindowTests.OpenChild(main, new { Url = "index.html" });
                var second = WindowTests.OpenChild(main, new { Url = "index.html" });
                App.Execute(main, "SetFocus", new { WindowId = first.GetWindowId() });
                Ui.WaitUntil(() => App.Execute(first, "HasFocus") == "true");
                Assert.Equal("false", App.Execute(second, "HasFocus"));
                // FlashWindow returns "false" on the window that has the focus and "true" on the
                // one without it.
                Assert.Equal("false", App.Execute(first, "FlashWindow", new { Amount = 3 }));
                Assert.Equal("true", App.Execute(second, "FlashWindow", new { Amount = 3 }));

                // With the focus the flashing stops, before the window closes.
                App.Execute(main, "SetFocus", new { WindowId = second.GetWindowId() });
                // The stopwatch keeps the wait going at least 300 ms after the focus change, even
                // when HasFocus turns true at once, so the second window is still open during that
                // time.
                var focused = System.Diagnostics.Stopwatch.StartNew();
                Ui.WaitUntil(() => App.Execute(second, "HasFocus") == "true" && focused.ElapsedMilliseconds > 300);
            });
        }

        [Fact]
        public void ANotificationReachesTheWindowItIsSentTo()
        {
            App.WithMain(new TestServer(), (main, server) =>
            {
                var child = WindowTests.OpenChild(main, new { Url = "index.html" });
                LogSink.Start();
                App.Execute(main, "SendNotification", new { WindowId = child.GetWindowId(), Name = "opgeslagen", Data = "7" });
                // A message counts only if it starts with "#" and the child's id and also contains
                // "notification", so a message logged for another window does not pass.
                Assert.Contains(LogSink.Messages, m => m.StartsWith("#" + child.GetWindowId()) && m.Contains("notification"));
            });
        }
    }
}
