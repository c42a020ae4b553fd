/*
 * xUnit tests that start the main window on a TestServer page through App.WithMain and check
 * navigation, child dialogs, system menu changes, the page data API and background events.
 * OpenChild is the shared way to get a child: it asks a window to run ShowDialog, turns the
 * returned JSON into a window id, looks that id up in GlobalBrowserInfo and waits for the child to
 * have a URL. MenuIds snapshots a window's system menu so tests can compare it before and after
 * changes.
 */
using System;
using System.Linq;
using Newtonsoft.Json;
using PeldeRen.Browsers;
using Xunit;

namespace PeldeRen.Tests
{
    /// <summary>
    /// The web engine stand-in, the Windows-DLL stand-ins and the main window's joins.
    /// </summary>
    public class WindowTests
    {
        public static BrowserBase OpenChild(BrowserBase parent, object parameters)
        {
            // Execute answers with JSON, so the window id arrives as a quoted string and must be
            // deserialized before it can be used for the lookup.
            var id = JsonConvert.DeserializeObject<string>(parent is FormMain main ? App.Execute(main, "ShowDialog", parameters) : App.Execute(parent, "ShowDialog", parameters));
            var child = GlobalBrowserInfo.GetWindowById(id);
            // Waiting until the child has an address lets callers assert on its URL and title
            // straight away.
            Ui.WaitUntil(() => child.GetUrl() != null);
            return child;
        }

        [Fact]
        public void TheMainWindowShowsThePageItWasStartedOn()
        {
            LogSink.Start();
            App.WithMain(new TestServer(), (main, server) =>
            {
                // The last argument to WithMain, "index.html", is the start page, so the expected
                // address is the server root plus that name.
                Assert.Equal(new Uri(server.Url + "index.html"), main.GetUrl());
                Assert.Equal("Testpagina (PeldeRen)", main.Text);
                // One loaded page is one title update.
                Assert.Single(LogSink.Messages, m => m.Contains("Update title to"));
            }, "index.html");
        }

        [Fact]
        public void ShowDialogOpensAChildOnAnAddressRelativeToThePage()
        {
            App.WithMain(new TestServer().Page("dialogs/child.html", "Kind"), (main, server) =>
            {
                // The main page is at "dialogs/", so "child.html" resolves to server.Url +
                // "dialogs/child.html", the page registered with the title "Kind".
                var child = OpenChild(main, new { Url = "child.html", Width = 400, Height = 300 });
                Assert.IsType<FormBrowserIE>(child);
                Assert.Equal(new Uri(server.Url + "dialogs/child.html"), child.GetUrl());
                Assert.Equal("Kind", child.Title);
            }, "dialogs/");
        }

        [Fact]
        public void AChildWindowClosesThroughItsBrowserInfo()
        {
            App.WithMain(new TestServer(), (main, server) =>
            {
                var child = OpenChild(main, new { Url = "index.html" });
                // Closing with true must both dispose the form and unregister it, so a later
                // lookup by the same id finds nothing.
                GlobalBrowserInfo.GetBrowserInfoById(child.GetWindowId()).CloseDialog(true);
                Assert.True(child.IsDisposed);
                Assert.Null(GlobalBrowserInfo.GetWindowById(child.GetWindowId()));
            });
        }

        private static int[] MenuIds(BrowserBase browser)
        {
            var menu = SystemMenu.GetSystemMenu(browser.Handle, false);
            // Reads the ids at positions 0 to count minus one, keeping their menu order; a menu
            // with no items gives an empty array.
            return Enumerable.Range(0, SystemMenu.GetMenuItemCount(menu)).Select(i => SystemMenu.GetMenuItemID(menu, i)).ToArray();
        }

        [Fact]
        public void ResetSystemMenuLeavesTheMenuAsItWasBeforeAddSystemMenu()
        {
            App.WithMain(new TestServer(), (main, server) =>
            {
                var child = OpenChild(main, new { Url = "index.html" });
                // Both the main window and a child run the same checks, so the two window kinds
                // must handle the system menu alike.
                foreach (var window in new[] { main, child })
                {
                    var before = MenuIds(window);
                    // The first added item gets id 1000, returned as a string.
                    Assert.Equal("1000", App.Execute(window, "AddSystemMenu", new { Text = "Eerste" }));
                    App.Execute(window, "AddSystemMenu", new { Text = "Tweede" });
                    // Two AddSystemMenu calls add three entries in total, for example 7 items
                    // before and 10 after.
                    Assert.Equal(before.Length + 3, MenuIds(window).Length);
                    App.Execute(window, "ResetSystemMenu");
                    // The ids are compared in order, so reset must restore both the set of items
                    // and their order.
                    Assert.Equal(before, MenuIds(window));
                }
            });
        }

        [Fact]
        public void ThePageOfTheMainWindowReachesThePageApi()
        {
            App.WithMain(new TestServer(), (main, server) =>
            {
                main.BrowserScriptInvoker.Execute("SetGlobalData", "{\"Name\":\"klant\",\"Value\":\"42\"}");
                Assert.Equal("\"42\"", main.BrowserScriptInvoker.Execute("GetGlobalData", "{\"Name\":\"klant\"}"));
            });
        }

        [Fact]
        public void ABackgroundEventReachesTheMainWindow()
        {
            App.WithMain(new TestServer(), (main, server) =>
            {
                LogSink.Start();
                // The event is fired through the browser info of the main id and is checked only
                // through the log line naming it.
                GlobalBrowserInfo.GetBrowserInfoById(GlobalBrowserInfo.MainId).FireEventBackground("ping", 1);
                Assert.Contains(LogSink.Messages, m => m.Contains("Fire background event") && m.Contains("ping"));
                // Handling the background event must not stop the main window from being able to
                // quit.
                Assert.True(main.CanQuit());
            });
        }
    }
}
