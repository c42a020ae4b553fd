/*
 * Hosts the web page that is the application's main window and wires it to the rest of the
 * program. The constructor migrates old settings, loads them, creates the script bridge and hooks
 * browser and keyboard events, then keeps the form hidden until the browser control's Load event
 * shows a black placeholder page. When the form is first shown it registers itself, maximizes and
 * calls Start, which picks the URL from a /URL= argument, a single configured environment or the
 * settings dialog. Keys are offered to page script first, then handled here as clipboard, reload
 * and quit shortcuts, and quitting goes through CanQuit, which lets the page veto or confirm.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;
using PeldeRen.Browsers;
using PeldeRen.Browsers.Forms;
using static PeldeRen.Settings;
using InfoBox;
using Microsoft.Win32;
using PdfiumViewer;
using Serilog;

namespace PeldeRen {
    [ComVisible(true)]
    public partial class FormMain : BrowserBase {
        /// <summary>
        /// Bridge object handed to page script as ObjectForScripting; also used here to raise
        /// onBeforeKeyPressed and focus-change events, so it must exist before any of those
        /// handlers run.
        /// </summary>
        public readonly BrowserScriptInvoker BrowserScriptInvoker;

        /// <summary>
        /// Raw command-line arguments, read only by Start when it looks for a /URL= entry.
        /// </summary>
        private readonly string[] _startArgs;

        /// <summary>
        /// Set by the first DocumentCompleted after a navigation so the click-logging handler is
        /// attached only once; the Navigating handler clears it again.
        /// </summary>
        private bool _completed;
        /// <summary>
        /// Window state restored when the tray icon is clicked while the form is minimized.
        /// </summary>
        private FormWindowState _lastWindowState;
        /// <summary>
        /// Alternating flag for keys that are not exempt in control_PreviewKeyDown: one event is
        /// processed, the next is swallowed, and so on.
        /// </summary>
        private bool _skipTwice;

        /// <summary>
        /// Order matters: InitializeComponent creates controlWebbrowser, which the invoker and
        /// event hooks need, and Upgrade runs before Global.Load so a settings file it copies is
        /// the one that gets loaded.
        /// </summary>
        public FormMain(string[] args) : base(new BrowserSettings()) {
            // Set 'this' as main window
            GlobalBrowserInfo.MainForm = this;

            _startArgs = args;

            Log.Verbose("FormMain.InitializeComponent()");
            InitializeComponent();

            Upgrade();

            Global.Load();

            Log.Verbose("Creating BrowserScriptInvoker");
            BrowserScriptInvoker = new BrowserScriptInvoker {
                                                                UserAgent = controlWebbrowser.OriginalUserAgent,
                                                                FormMain = this,
                                                                Parent = this,
                                                                Browser = controlWebbrowser
                                                            };

            // Exposes the invoker to the hosted page's script.
            controlWebbrowser.ObjectForScripting = BrowserScriptInvoker;

            Log.Verbose("Registering event-handlers");
            // Register event handlers after InitializeComponent() has been called
            controlWebbrowser.webBrowser.PreviewKeyDown += control_PreviewKeyDown;
            controlWebbrowser.webBrowser.Navigating += (sender, eventArgs) => {
                                                           if (eventArgs.Url.AbsoluteUri != "about:blank"
                                                            && !eventArgs.Url.AbsoluteUri.Contains("/signalr/")) {
                                                               _completed = false;
                                                               Log.Information("Closing all child windows due to navigation on main window");
                                                               GlobalBrowserInfo.CloseAllWindows();
                                                           }
                                                       };
            controlWebbrowser.webBrowser.DocumentCompleted += WebBrowserOnDocumentCompleted;

            NotifyIcon.Text = BrowserScriptInvoker.applicationName;
            controlWebbrowser.AutoScaleMode = AutoScaleMode.None;

            Log.Verbose("Hiding main window");
            // Stays hidden until controlWebbrowser_Load calls Show.
            Hide();

            if (Debugging.DebugActive) {
                debugToolStripMenuItem.Visible = true;
            }

            // Keeps GlobalBrowserInfo.MainOffset current after a manual resize, as
            // FormMain_SizeChanged does for other size changes.
            ResizeEnd += OnResizeEnd;
        }

        private void OnResizeEnd(object sender, EventArgs e) {
            // Client area converted to screen coordinates.
            GlobalBrowserInfo.MainOffset = RectangleToScreen(ClientRectangle);
        }

        /// <summary>
        /// DocumentCompleted can fire more than once per navigation; only the first call while
        /// _completed is false does any work.
        /// </summary>
        private void WebBrowserOnDocumentCompleted(object sender,
                                                   WebBrowserDocumentCompletedEventArgs webBrowserDocumentCompletedEventArgs) {
            if (_completed) {
                return;
            }

            _completed = true;

            if (controlWebbrowser.webBrowser.Document?.Body != null) {
                // Logs every mouse press in the page body; BubbleEvent false stops the event from
                // going up the HTML element tree.
                controlWebbrowser.webBrowser.Document.Body.MouseDown += (o, args) => {
                                                                             args.BubbleEvent = false;
                                                                             string text =
                                                                                 controlWebbrowser.webBrowser.Document
                                                                                    .GetElementFromPoint(args
                                                                                        .ClientMousePosition)?.InnerText;
                                                                             // Limits the logged text, e.g. 250 characters become
                                                                             // the first 100 plus "<truncated>"; a null text
                                                                             // makes the comparison false and is logged as empty.
                                                                             if (text?.Length > 100) {
                                                                                 text = text.Substring(0, 100) + "<truncated>";
                                                                             }

                                                                             LogVerbose(
                                                                                        $"Mouse click: {args.MouseButtonsPressed}, position: {args.ClientMousePosition}. innerText: {text}");
                                                                         };
            }
        }

        /// <summary>
        /// Runs only when no current settings exist: a settings.json.bak in SettingsFolder is
        /// restored first, otherwise a settings.json from the older %AppData%\PeldeRen location is
        /// copied in, otherwise nothing happens.
        /// </summary>
        private static void Upgrade() {
            if (Global.Exists()) {
                return;
            }

            if (File.Exists(SettingsFolder + @"\settings.json.bak")) {
                File.Copy(SettingsFolder + @"\settings.json.bak", SettingsFolder + @"\settings.json");
                return;
            }

            var oldSettingsPath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData) + @"\PeldeRen\settings.json";
            if (!File.Exists(oldSettingsPath)) {
                return;
            }

            File.Copy(oldSettingsPath, SettingsFolder + @"\settings.json");
            // -> setting will be loaded from new location automatically!
        }

        /// <summary>
        /// Drag events on the browser control go to the form's handlers, so dropping on either
        /// behaves the same.
        /// </summary>
        private void controlWebbrowser_DragEnter(object sender, DragEventArgs e) {
            FormMain_DragEnter(sender, e);
        }

        private void FormMain_DragEnter(object sender, DragEventArgs e) {
            // Only file drops are accepted; for anything else Effect stays unchanged and the drop
            // is refused.
            if (e.Data.GetDataPresent(DataFormats.FileDrop, false)) {
                e.Effect = DragDropEffects.All;
            }
        }

        private void controlWebbrowser_DragDrop(object sender, DragEventArgs e) {
            FormMain_DragDrop(sender, e);
        }

        private void FormMain_DragDrop(object sender, DragEventArgs e) {
            // Each dropped file's full path is shown in its own message box.
            foreach (string fileLoc in (string[]) e.Data.GetData(DataFormats.FileDrop)) {
                MessageBox.Show(fileLoc);
            }
        }

        private void controlWebbrowser_Load(object sender, EventArgs e) {
            // Shows a black empty page while Start has not yet navigated, and makes the form
            // visible for the first time.
            controlWebbrowser.webBrowser.DocumentText = "<html><body style='background-Color: black'></body></html>";
            Show();
        }

        /// <summary>
        /// Temporary files are cleared only when no other process with the same name as this one is
        /// running. When the quit flag is set, the process is then killed so it ends at once.
        /// </summary>
        private void FormMain_FormClosed(object sender, FormClosedEventArgs e) {
            // Closing the app, delete temporary files
            var noOtherHybridProcessActive = true;
            var currentProcess = Process.GetCurrentProcess();
            foreach (var p in Process.GetProcesses()) {
                if (p.ProcessName != currentProcess.ProcessName || p.Id == currentProcess.Id) {
                    continue;
                }

                noOtherHybridProcessActive = false;
                break;
            }

            if (noOtherHybridProcessActive) {
                FileSystem.clearTemp();
            }

            if (GlobalBrowserInfo.Quiting) {
                Process.GetCurrentProcess().Kill();
            }
        }

        /// <summary>
        /// Also called directly from FormMain_Shown after maximizing.
        /// </summary>
        public void FormMain_SizeChanged(object sender, EventArgs e) {
            GlobalBrowserInfo.MainOffset = RectangleToScreen(ClientRectangle);
        }
        /// <summary>
        /// URL priority: a /URL= argument (prefix matched case-insensitively), then the only
        /// configured environment unless Shift is held, then the settings dialog. For environments,
        /// DisableProxy 0 sets UseProxy false and any other value sets it true; the /URL= path
        /// leaves UseProxy alone.
        /// </summary>
        public void Start() {
            Log.Information("Formain.Start() enter");
            var evaluateSettings = false;

            string url = null;

            if (_startArgs.Length > 0) {
                url = _startArgs.FirstOrDefault(param => param.StartsWith("/URL=", StringComparison.InvariantCultureIgnoreCase));
                if (!string.IsNullOrEmpty(url)) {
                    evaluateSettings = true;
                    url = url.Substring(5);
                }
            }

            if (!evaluateSettings) {
                // Holding Shift at start forces the dialog even when exactly one environment
                // exists; zero or several environments always show it.
                if (Global.Environments.Count == 1 && !Keyboard.IsKeyDown(Keys.Shift)) {
                    url = Global.Environments.First().Url;
                    if (Global.Environments.First().DisableProxy == 0) {
                        Global.UseProxy = false;
                    } else {
                        Global.UseProxy = true;
                    }
                } else {
                    using (var settings = new FormSettings()) {
                        settings.ShowDialog();
                        if (settings.DialogResult == DialogResult.Yes) {
                            url = settings.Environment.Url;
                            if (settings.Environment.DisableProxy == 0) {
                                Global.UseProxy = false;
                            } else {
                                Global.UseProxy = true;
                            }
                        } else {
                            // Any dialog result other than Yes closes the main window and skips
                            // navigation.
                            Close();
                            return;
                        }
                        UpdateSettings();
                    }
                }
            }

            // Reached when the chosen environment has no URL or the argument was a bare "/URL="
            // (which becomes an empty string).
            if (string.IsNullOrEmpty(url)) {
                NotifyIcon.ShowBalloonTip(5000, BrowserScriptInvoker.applicationName, @"Er is geen URL ingesteld",
                                          ToolTipIcon.Error);
                return;
            }

            SetUrl(url);
        }

        /// <summary>
        /// A relative or malformed URL makes the Uri constructor throw; the error is shown as a
        /// tray balloon and the current page stays.
        /// </summary>
        private void SetUrl(string url) {
            try {
                WebBrowserUrl = new Uri(url, UriKind.Absolute);
                controlWebbrowser.webBrowser.Url = WebBrowserUrl;

                controlWebbrowser.Focus();
            } catch {
                NotifyIcon.ShowBalloonTip(5000, BrowserScriptInvoker.applicationName, string.Format(@"Ongeldige url '{0}'", url),
                                          ToolTipIcon.Error);
            }
        }

        /// <summary>
        /// Asks the page through quitApplication. "false" vetoes; the JSON string "confirm"
        /// triggers the confirmation path; any other result, including null from a failed
        /// FireEvent, allows the caller to quit. The confirm path never returns true: it either
        /// vetoes or starts Application.Exit itself after firing logoutApplication.
        /// </summary>
        public bool CanQuit() {
            var result = FireEvent("quitApplication", null);

            if (result == "false") {
                return false;
            }

            // The script result arrives serialized, so a string value keeps its quotes.
            if (result == "\"confirm\"") {
                // The question is shown unless it was suppressed; Ctrl held without Shift shows it
                // even when suppressed.
                if (!Global.SuppressQuitQuestion || (Keyboard.IsKeyDown(Keys.ControlKey) && !Keyboard.IsKeyDown(Keys.ShiftKey))) {
                    var prevCulture = Thread.CurrentThread.CurrentUICulture;
                    // InformationBox takes its button texts from the UI culture, so Dutch is set
                    // for the call and the previous culture restored afterwards.
                    Thread.CurrentThread.CurrentUICulture = new CultureInfo("nl-NL");
                    InformationBoxResult infoBoxResult = InformationBox.Show(
                        "Weet je zeker dat je PeldeRen wil afsluiten?", out CheckState checkState, "Afsluiten",
                        buttons: InformationBoxButtons.YesNo, icon: InformationBoxIcon.Question,
                        showCheckBox: InformationBoxCheckBox.Show, parent: this);
                    Thread.CurrentThread.CurrentUICulture = prevCulture;
                    // Saved every time the box is shown, so leaving the box unchecked clears an
                    // earlier suppression.
                    Global.SuppressQuitQuestion = checkState == CheckState.Checked;
                    Global.Save();

                    if (infoBoxResult == InformationBoxResult.No || infoBoxResult == InformationBoxResult.Cancel) {
                        return false;
                    }
                }

                // Set before exiting so FormMain_FormClosed kills the process.
                GlobalBrowserInfo.Quiting = true;
                FireEvent("logoutApplication", true);

                Application.Exit();
                // False because exit is already under way; callers must not start it again.
                return false;
            }

            return true;
        }

        private void FormMain_FormClosing(object sender, FormClosingEventArgs e) {
        }

        /// <summary>
        /// Focus gains and losses are reported to page script through the invoker.
        /// </summary>
        private void FormMain_Activated(object sender, EventArgs e) {
            BrowserScriptInvoker.OnFocusChanged(this, true);
        }

        private void FormMain_Deactivate(object sender, EventArgs e) {
            BrowserScriptInvoker.OnFocusChanged(this, false);
        }

        /// <summary>
        /// Last absolute URL passed to SetUrl, not updated by in-page navigation.
        /// </summary>
        public Uri WebBrowserUrl { get; set; }

        /// <summary>
        /// Browser shortcuts are enabled only for plain Delete; every other key goes through this
        /// handler. If a key is swallowed by the skipper or handled by page script, the method
        /// returns before GlobalKeyCode.
        /// </summary>
        private void control_PreviewKeyDown(object sender, PreviewKeyDownEventArgs e) {
            try {
                controlWebbrowser.webBrowser.WebBrowserShortcutsEnabled =
                    e.KeyCode == Keys.Delete && !e.Control && !e.Shift && !e.Alt;

                // some keys need to fire twice, once from preview and once from document press.
                bool applySkipper = true;
                // Function keys, navigation and editing keys and the listed Ctrl and Ctrl+Shift+Q
                // combinations are processed on every event and reset the toggle. Other keys
                // arrive twice, so for B the first event sets _skipTwice and is processed, and the
                // second clears it and returns.
                if (e.KeyCode >= Keys.F1 && e.KeyCode <= Keys.F23) {
                    applySkipper = false;
                } else if (e.KeyCode == Keys.Tab || e.KeyCode == Keys.Up || e.KeyCode == Keys.Down || e.KeyCode == Keys.Left
                    || e.KeyCode == Keys.Right || e.KeyCode == Keys.Home || e.KeyCode == Keys.End || e.KeyCode == Keys.PageDown
                    || e.KeyCode == Keys.PageUp || e.KeyCode == Keys.Insert || e.KeyCode == Keys.Delete
                    || (e.KeyCode == Keys.A && e.Control && !e.Shift && !e.Alt)
                    || (e.KeyCode == Keys.C && e.Control && !e.Shift && !e.Alt) || (e.KeyCode == Keys.X && e.Control && !e.Shift && !e.Alt)
                    || (e.KeyCode == Keys.V && e.Control && !e.Shift && !e.Alt)
                    || (e.KeyCode == Keys.Q && e.Control && e.Shift && !e.Alt)) {
                    applySkipper = false;
                }

                if (applySkipper) {
                    if (_skipTwice) {
                        _skipTwice = false;
                        return;
                    }
                    _skipTwice = true;
                } else {
                    _skipTwice = false;
                }

                // The shared event object is filled before fireEvent so script can read key and
                // modifiers; a true result means the page handled the key.
                BrowserScriptInvoker.m_Event.init("beforeKeyPressed");
                BrowserScriptInvoker.m_Event.keyCode = (int) e.KeyCode;
                BrowserScriptInvoker.m_Event.shiftKey = e.Shift;
                BrowserScriptInvoker.m_Event.controlKey = e.Control;
                BrowserScriptInvoker.m_Event.altKey = e.Alt;
                var eventResult = BrowserScriptInvoker.fireEvent("onBeforeKeyPressed", true);
                if (eventResult != null && (bool) eventResult) {
                    return;
                }

                switch (e.KeyCode) {
                case Keys.F5:
                    if (!e.Control && e.Shift && !e.Alt) {
                        var uri = new Uri(controlWebbrowser.webBrowser.Url.ToString().Replace(@"&$secondsession=1", ""));
                        controlWebbrowser.webBrowser.Url = uri;
                    }

                    break;
                case Keys.Q:
                    // Ctrl+Shift+Q quits when CanQuit allows; the confirm path has already started
                    // the exit.
                    if (e.Control && e.Shift && !e.Alt) {
                        if (CanQuit()) {
                            GlobalBrowserInfo.Quiting = true;
                            Application.Exit();
                        }
                    }

                    break;
                // Shift+Delete cuts and Shift+Insert pastes, matching the Ctrl+X and Ctrl+V cases
                // below.
                case Keys.Delete:
                    if (!e.Control && e.Shift && !e.Alt) {
                        controlWebbrowser.webBrowser.Document?.ExecCommand("Cut", false, null);
                    }

                    break;
                case Keys.Insert:
                    if (!e.Control && e.Shift && !e.Alt) {
                        controlWebbrowser.webBrowser.Document?.ExecCommand("Paste", false, null);
                    }

                    break;
                case Keys.A:
                    if (e.Control && !e.Shift && !e.Alt) {
                        controlWebbrowser.webBrowser.Document?.ExecCommand("SelectAll", false, null);
                    }

                    break;
                case Keys.C:
                    if (e.Control && !e.Shift && !e.Alt) {
                        controlWebbrowser.webBrowser.Document?.ExecCommand("Copy", false, null);
                    }

                    break;
                case Keys.V:
                    if (e.Control && !e.Shift && !e.Alt) {
                        controlWebbrowser.webBrowser.Document?.ExecCommand("Paste", false, null);
                    }

                    break;
                case Keys.X:
                    if (e.Control && !e.Shift && !e.Alt) {
                        controlWebbrowser.webBrowser.Document?.ExecCommand("Cut", false, null);
                    }

                    break;
                }
            } catch (Exception) {
            }

            // Runs after built-in handling, also when an exception there was swallowed.
            GlobalKeyCode(this, e);
        }

        /// <summary>
        /// Tray menu quit; on a veto the main window is brought to the front instead.
        /// </summary>
        private void afsToolStripMenuItem_Click(object sender, EventArgs e) {
            if (!CanQuit()) {
                Activate();
                return;
            }

            GlobalBrowserInfo.Quiting = true;
            Application.Exit();
        }

        /// <summary>
        /// Registers the window under the main id with its handle before Start so other code can
        /// find it, then maximizes and refreshes the offset before navigating.
        /// </summary>
        private void FormMain_Shown(object sender, EventArgs e) {
            GlobalBrowserInfo.BrowserInfos[GetWindowId()] = new BrowserInfo { Handle = Handle };
            BrowserScriptInvoker.updateTitle();
            WindowState = FormWindowState.Maximized;

            FormMain_SizeChanged(null, null);

            Start();

            try {
                Show();
            } catch {
            }
        }

        /// <summary>
        /// Restores a minimized window, shows it if hidden and brings it to the front.
        /// </summary>
        private void NotifyIcon_Click(object sender, EventArgs e) {
            if (WindowState == FormWindowState.Minimized) {
                WindowState = _lastWindowState;
            }

            if (!Visible) {
                Show();
            }

            Activate();
        }

        /// <summary>
        /// Reachable only from the Debug menu, which is made visible when Debugging.DebugActive is
        /// set.
        /// </summary>
        private void CrashToolStripMenuItem_Click(object sender, EventArgs e) {
            throw new ApplicationException(@"Debug crash requested");
        }

        /// <summary>
        /// UpdateSettings runs whatever the result; only Yes navigates to the chosen environment,
        /// and unlike Start the proxy setting is not changed.
        /// </summary>
        private void SysteeminstellingenToolStripMenuItem_Click(object sender, EventArgs e) {
            using (var settings = new FormSettings()) {
                settings.ShowDialog();
                UpdateSettings();
                if (settings.DialogResult != DialogResult.Yes) {
                    return;
                }

                SetUrl(settings.Environment.Url);
            }
        }

        private void UpdateSettings() {
        }

        /// <summary>
        /// Menu state is rebuilt on each opening: the proxy item is shown when the system proxy is
        /// used or a host with a positive port is set, and its check mark mirrors UseProxy.
        /// </summary>
        private void ContextMenuStrip_Opening(object sender, System.ComponentModel.CancelEventArgs e) {
            proxyToolStripMenuItem.Visible = Global.UseSystemProxy || (!string.IsNullOrEmpty(Global.ProxyHost) && Global.ProxyPort > 0);
            proxyToolStripMenuItem.Checked = Global.UseProxy;

            SetZoomState();
        }

        private void SetZoomState() {
            using (var key = Registry.CurrentUser.OpenSubKey("Software\\Microsoft\\Internet Explorer\\Zoom")) {
                // ZoomDisabled stored as DWORD 1 checks the item; a missing key or any other value
                // leaves it unchecked.
                if (key?.GetValue("ZoomDisabled") is int val && val == 1) {
                    zoomUitschakelenToolStripMenuItem.CheckState = CheckState.Checked;
                } else {
                    zoomUitschakelenToolStripMenuItem.CheckState = CheckState.Unchecked;
                }
            }
        }

        /// <summary>
        /// Acts on the check state set at the last menu opening: checked deletes ZoomDisabled (no
        /// error if absent), unchecked writes ZoomFactor 100000 and ZoomDisabled 1. A missing key
        /// does nothing; the item's check mark is refreshed on the next opening.
        /// </summary>
        private void ZoomUitschakelenToolStripMenuItem_Click(object sender, EventArgs e) {
            using (var key = Registry.CurrentUser.OpenSubKey("Software\\Microsoft\\Internet Explorer\\Zoom", true)) {
                if (key == null) {
                    return;
                }

                if (zoomUitschakelenToolStripMenuItem.CheckState == CheckState.Checked) {
                    key.DeleteValue("ZoomDisabled", false);
                } else {
                    key.SetValue("ZoomFactor", 100000);
                    key.SetValue("ZoomDisabled", 1);
                }
            }
        }

        private void TakeScreenshot(object sender, EventArgs e) {
            var screenshot = new Screenshot();
            screenshot.TakeScreenShot(null);
        }

        private void RemoteSupport(object sender, EventArgs e) {
            GlobalBrowserInfo.RemoteSupport();
        }

        /// <summary>
        /// Flips the proxy flag and persists it at once.
        /// </summary>
        private void proxyToolStripMenuItem_Click(object sender, EventArgs e) {
            Global.UseProxy = !Global.UseProxy;
            Global.Save();
        }

        public override void OnClose() {
        }

        /// <summary>
        /// Null when no document is loaded.
        /// </summary>
        public override Uri GetUrl() {
            return controlWebbrowser.webBrowser.Document?.Url;
        }

        /// <summary>
        /// The main window never takes a modal child.
        /// </summary>
        public override void SetModalChild(BrowserBase child) {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Returns the script result as a string; failures are logged and give null, which CanQuit
        /// treats as allowing quit.
        /// </summary>
        public override string FireEvent(string name, object value) {
            try {
                return IEMethods.FireEvent(controlWebbrowser.webBrowser, name, value);
            } catch (Exception e) {
                Log.Error(e, @"FireEvent exception", e.Message);
            }

            return null;
        }

        /// <summary>
        /// Unlike FireEvent, exceptions are not caught here.
        /// </summary>
        public override void FireEventBackground(string name, object value) {
            this.LogInformation(@"Fire background event: {event}", name);
            IEMethods.FireEvent(controlWebbrowser.webBrowser, name, value);
        }

        public override void ExecCommand(string name) {
            throw new NotSupportedException();
        }

        /// <summary>
        /// The main window always uses the fixed main id.
        /// </summary>
        public override string GetWindowId() {
            return GlobalBrowserInfo.MainId;
        }

        /// <summary>
        /// A complete refresh also reloads cached content.
        /// </summary>
        public override void ReloadBrowser() {
            controlWebbrowser.webBrowser.Refresh(WebBrowserRefreshOption.Completely);
        }

        /// <summary>
        /// Disposes the designer container, which owns the tray icon and context menu.
        /// </summary>
        protected override void Dispose(bool disposing) {
            if (disposing && components != null) {
                components.Dispose();
            }

            base.Dispose(disposing);
        }
    }
}
