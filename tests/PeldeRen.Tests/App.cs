using System;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using PeldeRen.Browsers;

namespace PeldeRen.Tests
{
    /// <summary>
    /// Starts the main window as Program does (a fresh Settings.Global, as in a new process) and
    /// calls the page API as a page does, through the window's scripting object.
    /// </summary>
    public static class App
    {
        public static string SettingsFile => Path.Combine(Settings.SettingsFolder, "settings.json");

        public static void WriteSettings(object settings)
        {
            File.Delete(SettingsFile + ".bak");
            File.WriteAllText(SettingsFile, JsonConvert.SerializeObject(settings));
        }

        public static void DeleteSettings()
        {
            File.Delete(SettingsFile);
            File.Delete(SettingsFile + ".bak");
        }

        /// <summary>
        /// As at the start of the process: no windows of earlier tests, settings not loaded yet,
        /// nothing quitting.
        /// </summary>
        public static void Fresh()
        {
            foreach (var window in System.Windows.Forms.Application.OpenForms.Cast<System.Windows.Forms.Form>().Where(f => f is BrowserBase || f is FormBrowser).ToList())
            {
                window.Dispose();
            }

            GlobalBrowserInfo.Browsers.Clear();
            GlobalBrowserInfo.BrowserInfos.Clear();
            GlobalBrowserInfo.BrowserFocus.Clear();
            GlobalBrowserInfo.BrowserStack.Clear();
            Settings.Global = new Settings();
            GlobalBrowserInfo.Quiting = false;
        }

        /// <summary>
        /// Returns once the window has run its start (FormMain_Shown).
        /// </summary>
        public static FormMain Start(params string[] args)
        {
            return Start(() => new FormMain(args));
        }

        public static FormMain Start(Func<FormMain> create)
        {
            Fresh();
            return Show(create());
        }

        public static FormMain Show(FormMain main)
        {
            var shown = false;
            main.Shown += (sender, e) => shown = true;
            main.Show();
            Ui.WaitUntil(() => shown);
            return main;
        }

        /// <summary>
        /// The main window on that address, once the page has loaded.
        /// </summary>
        public static FormMain StartOn(string url, Func<string[], FormMain> create = null)
        {
            DeleteSettings();
            var args = new[] { "/URL=" + url };
            var main = Start(() => create == null ? new FormMain(args) : create(args));
            Ui.WaitUntil(() => main.GetUrl() != null);
            return main;
        }

        /// <summary>
        /// The test on a main window on the server's page, closed afterwards, with the server.
        /// </summary>
        public static void WithMain(TestServer server, Action<FormMain, TestServer> test, string page = "", Func<string[], FormMain> create = null)
        {
            using (server)
            {
                Ui.Run(() =>
                {
                    var main = StartOn(server.Url + page, create);
                    try
                    {
                        test(main, server);
                    }
                    finally
                    {
                        GlobalBrowserInfo.Quiting = false;
                        Close(main);
                    }
                });
            }
        }

        public static string Execute(FormMain main, string name, object parameters = null)
        {
            return (string)main.BrowserScriptInvoker.Execute(name, parameters == null ? null : JsonConvert.SerializeObject(parameters));
        }

        public static string Execute(BrowserBase browser, string name, object parameters = null)
        {
            return (string)browser.BrowserObject.Execute(name, parameters == null ? null : JsonConvert.SerializeObject(parameters));
        }

        /// <summary>
        /// The item of the tray icon's menu (or of one of its submenus) with that text.
        /// </summary>
        public static System.Windows.Forms.ToolStripMenuItem MenuItem(FormMain main, string text)
        {
            System.Collections.Generic.IEnumerable<System.Windows.Forms.ToolStripMenuItem> Items(System.Windows.Forms.ToolStripItemCollection items) =>
                items.OfType<System.Windows.Forms.ToolStripMenuItem>().SelectMany(item => new[] { item }.Concat(Items(item.DropDownItems)));
            return Items(main.NotifyIcon.ContextMenuStrip.Items).Single(item => item.Text == text);
        }

        public static void ClickMenu(FormMain main, string text)
        {
            MenuItem(main, text).PerformClick();
        }

        public static void Close(FormMain main)
        {
            if (!main.IsDisposed)
            {
                main.Close();
            }
        }
    }
}
