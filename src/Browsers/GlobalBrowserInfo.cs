/*
 * Keeps process-wide registries of open browser windows and coordinates their lifecycle, focus
 * cycling, bulk closing and minimizing, plus remote support downloads. OpenBrowser and
 * CloseBrowser keep Browsers and BrowserStack in step. In BrowserStack, each entry-level browser
 * owns a stack of the browsers opened under it, so closes are expected in reverse order of
 * opening. ChangeFocusOrder keeps BrowserFocus ordered by most recent focus, and NextBrowser walks
 * that list cyclically. BrowserInfos maps window ids to info objects, and the main window's entry
 * receives task bar updates.
 */
using PeldeRen.Browsers.Global;
using Serilog;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Linq;
using System.Net;
using System.Threading;
using System.Windows.Forms;

namespace PeldeRen.Browsers
{
    public static class GlobalBrowserInfo
    {
        /// <summary>
        /// Shared counter behind AddCrossThreadMessage ids; only changed there through Interlocked,
        /// so ids stay unique across threads.
        /// </summary>
        public static int MessageId = 0;
        /// <summary>
        /// Concurrent because messages are registered and looked up from different threads, keyed
        /// by the id AddCrossThreadMessage returns.
        /// </summary>
        public static readonly ConcurrentDictionary<int, CrossThreadMessage> CrossThreadMessages = new ConcurrentDictionary<int, CrossThreadMessage>();
        public const string MainId = "MainId";

        public static FormMain MainForm { get; set; }
        public static bool Quiting {  get; set;  }
        public static HashSet<BrowserBase> Browsers { get; set; } = new HashSet<BrowserBase>();
        public static Dictionary<string, BrowserInfo> BrowserInfos { get; set; } = new Dictionary<string, BrowserInfo>();
        public static Rectangle MainOffset {  get; set;  }
        /// <summary>
        /// Entry-level browsers ordered from least to most recently focused; ChangeFocusOrder moves
        /// a browser to the end.
        /// </summary>
        public static List<BrowserBase> BrowserFocus = new List<BrowserBase>();
        /// <summary>
        /// Registers a non-top-level browser. An entry-level browser starts a new stack with itself
        /// at the bottom, while any other browser is pushed onto its entry browser's stack.
        /// </summary>
        public static void OpenBrowser(BrowserBase browser)
        {
            if(browser.IsTopLevelBrowser)
                return;                
            Browsers.Add(browser);
            var entry = browser.GetEntryLevelBrowser();
            if(entry == browser)
            {
                GlobalBrowserInfo.BrowserStack[browser] = new Stack<BrowserBase>();
                GlobalBrowserInfo.BrowserStack[browser].Push(browser);
            }
            else 
                GlobalBrowserInfo.BrowserStack[entry].Push(browser);
        }

        /// <summary>
        /// Undoes OpenBrowser and then disposes the browser. Disposal comes last so GetWindowId and
        /// GetEntryLevelBrowser still work during the bookkeeping.
        /// </summary>
        public static void CloseBrowser(BrowserBase browser)
        {
            if (browser.IsTopLevelBrowser)
                return;

            Browsers.Remove(browser);
            BrowserInfos.Remove(browser.GetWindowId());
            BrowserFocus.Remove(browser);
            
            var entry = browser.GetEntryLevelBrowser();
            // Closing the entry browser drops its whole stack, including any children still
            // recorded on it.
            if (browser == entry)
            {
                BrowserStack.Remove(browser);
            }
            else
            {
                if (!GlobalBrowserInfo.BrowserStack.TryGetValue(entry, out var browserStack))
                    return;
                // Stacks are LIFO, so the browser being closed should be the most recently opened
                // one under its entry; a mismatch is only reported when debugging is active.
                var popped = browserStack.Pop();
                if (popped != browser && Debugging.DebugActive)
                    MessageBox.Show("Window management error");
            }

            browser.Dispose();
        }

        /// <summary>
        /// Moves the entry browser to the end of BrowserFocus, so the list's order reflects focus
        /// history and a browser never appears twice.
        /// </summary>
        public static void ChangeFocusOrder(BrowserBase browser)
        {
            browser.LogVerbose("ChangeFocusOrder");
            var entry = browser.GetEntryLevelBrowser();
            if (BrowserFocus.Contains(entry))
                BrowserFocus.Remove(entry);
            BrowserFocus.Add(entry);
        }

        /// <summary>
        /// Focuses the browser after the caller's entry browser in BrowserFocus, wrapping to index
        /// 0 past the end. If the entry is not in the list, IndexOf gives -1, so the first browser
        /// is chosen. The window work is marshalled onto the target's UI thread with BeginInvoke.
        /// </summary>
        public static void NextBrowser(BrowserBase browserBase)
        {
            var entry = browserBase.GetEntryLevelBrowser();
            var indexOfNext = BrowserFocus.IndexOf(entry) + 1;
            if (indexOfNext >= BrowserFocus.Count) indexOfNext = 0;
            entry.LogVerbose("Next browser");
            var browser = BrowserFocus[indexOfNext];
            browser.BeginInvoke(new MethodInvoker(() =>
            {
                browser.RestoreWindowState();
                browser.BringToFront();
                browser.Focus();
            }));
        }

        public static void PreviousBrowser(BrowserBase browserBase)
        {
        }

        public static int AddCrossThreadMessage(CrossThreadMessage message)
        {
            // Interlocked.Add returns the incremented value, so the first id handed out is 1.
            var id = Interlocked.Add(ref MessageId, 1);
            CrossThreadMessages[id] = message;
            return id;
        }

        public static BrowserInfo GetBrowserInfoById(string windowId)
        {
            // Returns null instead of throwing when the id is unknown.
            return  BrowserInfos.TryGetValue(windowId, out var browserInfo) ?  browserInfo : null;
        }
        public static Dictionary<BrowserBase, Stack<BrowserBase>> BrowserStack = new Dictionary<BrowserBase, Stack<BrowserBase>>();

        /// <summary>
        /// Linear search over open browsers; returns null when no window has that id.
        /// </summary>
        public static BrowserBase GetWindowById(string windowId)
        {
            return Browsers.FirstOrDefault(x => x.GetWindowId() == windowId);
        }

        public static Color Color = ColorHelper.RandomColor;

        public static readonly SharedBrowserObjectMethods SharedBrowserObjectMethods = new SharedBrowserObjectMethods();



        /// <summary>
        /// Each pass closes only non-main windows with no modal child, so modal children close
        /// first and their parents become eligible on a later pass. The loop condition allows at
        /// most 100 passes: i is compared before it is incremented, running 0 to 99.
        /// </summary>
        public static void CloseAllWindows()
        {
            if (Quiting) Log.Information("Quiting, no need to close them all");
            else
            {
                Log.Information("Closing all windows");
                for (var i = 0; i++ < 100;)
                {
                    var windows = Browsers.Where(x => x.ModalChild == null && x.GetWindowId() != MainId).ToList();
                    if (windows.Count == 0)
                        break;
                    foreach (var modalWindow in windows)
                    {
                        modalWindow.BrowserInfo?.CloseDialog(directClose: true); // must be forcelose otherwise problems
                    }
                }
            }
        }

        public static void MinimizeAllWindows()
        {
            // The filtered set is copied with ToList before changing window states; the main
            // window is excluded and restored afterwards.
            foreach (var window in Browsers.Where(x => x.GetWindowId() != MainId).ToList())
            {
                window.WindowState = FormWindowState.Minimized;
            }

            MainForm.RestoreWindowState();
        }

        /// <summary>
        /// Resolves szPath against the browser's current URL, so an absolute szPath replaces it.
        /// Non-file URIs are downloaded synchronously to a temp file, and the local path is
        /// returned in either case.
        /// </summary>
        public static string MakeUrlLocal(BrowserBase browser, string szPath, string szExtension = null)
        {
            Uri uri = new Uri(browser.GetUrl(), szPath);

            if (!uri.IsFile)
            {
                string download = FileSystem.getTempFileUsingUri(uri, szExtension);

                using (WebClient wc = new WebClient())
                {
                    wc.DownloadFile(uri, download);
                }
                szPath = download;
            }
            else
            {
                szPath = uri.LocalPath;
            }

            return szPath;
        }

        /// <summary>
        /// Starts an asynchronous download of the support executable to a temp file. The catch only
        /// covers failures while starting it. Errors or cancellation during the download come back
        /// through the completion handler. On success, the handler kills matching TeamViewer
        /// processes before launching the file.
        /// </summary>
        public static void RemoteSupport()
        {
            using (var client = new WebClient())
            {
                try
                {
                    var file = FileSystem.getTempFileUsingFilename("RemoteSupport.exe");
                    client.DownloadFileCompleted += (o, args) =>
                    {
                                if (args.Error != null || args.Cancelled)
                                {
                                    ShowRemoteSupportError();
                                    return;
                                }
                                KillTeamviewer();
                                Process.Start(file);
                    };

                    client.DownloadFileAsync(new Uri(@"http://support.example/Hybrid%20SaaS%20-%20Customer%20Support.exe"), file);
                }
                catch (Exception)
                {
                    ShowRemoteSupportError();
                }
            }
        }


        /// <summary>
        /// Same flow as RemoteSupport, but for a different executable and temp file name.
        /// </summary>
        public static void RemoteSupportAnyDesk()
        {
            using (var client = new WebClient())
            {
                try
                {
                    var file = FileSystem.getTempFileUsingFilename("Anydesk.exe");
                    client.DownloadFileCompleted += (o, args) =>
                    {
                            if (args.Error != null || args.Cancelled)
                            {
                                ShowRemoteSupportError();
                                return;
                            }
                            KillTeamviewer();
                            Process.Start(file);
                     
                    };

                    client.DownloadFileAsync(new Uri(@"https://download.anydesk.com/AnyDesk.exe"), file);
                }
                catch (Exception)
                {
                    ShowRemoteSupportError();
                }
            }
        }

        private static void ShowRemoteSupportError()
        {
            MessageBox.Show("Er is een fout opgetreden tijdens het opvragen van de remote support applicatie", "PeldeRen", MessageBoxButtons.OK,
                MessageBoxIcon.Error);
        }

        /// <summary>
        /// Kills processes named teamviewer, compared case-insensitively, whose USERNAME matches
        /// the current user; every exception is swallowed, so failures leave processes running
        /// silently.
        /// </summary>
        private static void KillTeamviewer()
        {
            try
            {
                var processes = Process.GetProcesses();
                var current = System.Environment.UserName;
                foreach (var process in processes)
                {
                    if (process.ProcessName.ToLower() == "teamviewer" && process.StartInfo.EnvironmentVariables["USERNAME"] == current)
                    {
                        process.Kill();
                    }
                }
            }
            catch (Exception)
            {
            }

        }

        /// <summary>
        /// Fires taskBarUpdate with the browser's window id on the main window's info; does nothing
        /// if the main window is not registered in BrowserInfos.
        /// </summary>
        public static void UpdateTaskBar(BrowserBase browser)
        {
            browser.LogInformation("Update task bar");
            var mainBrowser = GetBrowserInfoById(MainId);
            mainBrowser?.FireEventBackground("taskBarUpdate", browser.GetWindowId());
        }
    }

}
