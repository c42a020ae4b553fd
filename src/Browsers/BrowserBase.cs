/*
 * Base form for a browser window that sits in a tree of parent, opener and modal-child windows
 * tracked by GlobalBrowserInfo. The constructor registers the window and wires its form events.
 * Shown applies the stored position. Closing asks the page (or, for the main form, CanQuit)
 * whether to close, CloseCall tears the window down once, and Closed notifies the opener. WndProc
 * handles the custom system-menu entries added in OnHandleCreated and the app messages other
 * windows or threads post to it, including cross-thread messages queued in GlobalBrowserInfo.
 * Subclasses supply the embedded browser control and the event calls into the page.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;
using PeldeRen.Browsers.Forms;
using PeldeRen.Browsers.Global;
using PeldeRen.Message;
using Newtonsoft.Json;
using Serilog;
using Serilog.Context;
using Window = PeldeRen.Browsers.Global.Window;

namespace PeldeRen.Browsers
{
    public abstract class BrowserBase : Form
    {
        /// <summary>
        /// Names of the events raised into the page through FireEvent and FireEventBackground; the
        /// string values are what the page side receives.
        /// </summary>
        public static class ClientEvents
        {
            public const string WindowResize = "windowResize";
            public const string BeforeChildWindowClose = "beforeChildWindowClose";
            public const string ChildWindowClose = "childWindowClose";
            public const string UploadCompleted = "uploadProgress";
            public const string UploadProgress = "uploadDone";
            public const string SystemMenu = "systemMenu";
            public const string StatusBarContextMenu = "statusBarContextMenu";
        }

        public BrowserSettings Settings;
        public BrowserObject BrowserObject;
        public Dictionary<string, string> Data { get; } = new Dictionary<string, string>();
        public Stopwatch StopWatch { get; set; } = new Stopwatch();

        // ReSharper disable once InconsistentNaming
        private const int SC_CLOSE = 0xF060;

        /// <summary>
        /// Looked up from the global registry by this window's id on every access rather than
        /// cached.
        /// </summary>
        public BrowserInfo BrowserInfo => GlobalBrowserInfo.GetBrowserInfoById(GetWindowId());

        /// <summary>
        /// Brings this window forward through its registry entry, restoring it first only when it
        /// is minimized; with no registry entry it does nothing. OnActivated calls this on a modal
        /// child so focus moves to it.
        /// </summary>
        public void RestoreWindowState()
        {
            LogInformation("Restoring windowstate");

            var browser = GlobalBrowserInfo.GetBrowserInfoById(GetWindowId());

            if (browser == null)
            {
                return;
            }

            if (WindowState == FormWindowState.Minimized)
            {
                browser.RestoreWindow();
            }

            browser.BringToFront();
            browser.Focus();
        }

        // ReSharper disable InconsistentNaming
        private const int SC_SHOW_DESKTOP = 1;
        private const int SC_REMOTE_SUPPORT = 2;
        private const int SC_SETTINGS = 3;
        /// <summary>
        /// Starts at 1000, the lower end of the command id range (1000 to 1999) that WndProc
        /// forwards to the page as SystemMenu events.
        /// </summary>
        public int SysmenuNext = 1000;
        /// <summary>
        /// Used to close the form on a later message-loop pass instead of inside the current call;
        /// see CloseDialog.
        /// </summary>
        private readonly System.Windows.Forms.Timer _closeTimer = new System.Windows.Forms.Timer();
        /// <summary>
        /// Generated once per instance as 32 hex digits without hyphens; GetWindowId returns it
        /// unless a subclass overrides it.
        /// </summary>
        private readonly string _windowId = Guid.NewGuid().ToString("N");

        public WebClient WebClient { get; set; }

        /// <summary>
        /// When true, OnClosed gives focus back to the opener after this window closes.
        /// </summary>
        public bool SetFocusToParentOnClose { get; set; } = true;

        public Stopwatch StopWatchLog { get; set; } = new Stopwatch();

        /// <summary>
        /// Creating BrowserObject registers this window with GlobalBrowserInfo, so lookups by id
        /// work from here on. The 1 ms timer interval makes a deferred close run on the next tick.
        /// Layout stays suspended while the hidden status bar is added.
        /// </summary>
        public BrowserBase(BrowserSettings settings)
        {
            StopWatch.Start();
            StopWatchLog.Start();

            SuspendLayout();
            Settings = settings;
            BrowserObject = new BrowserObject(this);
            Subscribe();
            _closeTimer.Interval = 1;
            ReDrawStatusBar();

            ResumeLayout(false);
        }

        /// <summary>
        /// Every handler attached here is detached again in Unsubscribe, so the two lists must be
        /// kept in step.
        /// </summary>
        private void Subscribe()
        {
            Load += OnLoad;
            Resize += BrowserBase_Resize;
            ResizeEnd += OnResizeEnd;
            Activated += OnActivated;
            Closed += OnClosed;
            Closing += OnClosing;
            Shown += BrowserBase_Shown;
            _closeTimer.Tick += _closeTimer_Tick;
        }

        public void Unsubscribe()
        {
            Load -= OnLoad;
            Resize -= BrowserBase_Resize;
            ResizeEnd -= OnResizeEnd;
            Activated -= OnActivated;
            Closed -= OnClosed;
            Closing -= OnClosing;
            Shown -= BrowserBase_Shown;
            _closeTimer.Tick -= _closeTimer_Tick;
        }

        /// <summary>
        /// Position and size are applied only once the form has been shown.
        /// </summary>
        private void BrowserBase_Shown(object sender, EventArgs e)
        {
            HandlePosition();
        }

        /// <summary>
        /// For the main form, closing goes ahead while quitting and otherwise only if CanQuit
        /// agrees. A child window with an open modal child cannot close. Otherwise the page
        /// receives BeforeChildWindowClose with this window's id, and its answer decides; an empty
        /// answer lets the close continue into CloseCall.
        /// </summary>
        private void OnClosing(object sender, CancelEventArgs e)
        {
            LogInformation("Window is closing");

            if (this == GlobalBrowserInfo.MainForm)
            {
                if (GlobalBrowserInfo.Quiting)
                {
                    return;
                }

                if (!GlobalBrowserInfo.MainForm.CanQuit())
                {
                    e.Cancel = true;
                }

                return;
            }

            if (ModalChild != null)
            {
                e.Cancel = true;

                LogInformation("Window has modal child window. Cancelling close");
                return;
            }

            var eventResult = FireEvent(ClientEvents.BeforeChildWindowClose, GetWindowId());

            if (string.IsNullOrEmpty(eventResult) == false)
            {
                // A JSON true cancels the close. A result that is not a boolean, such as a quoted
                // string, casts to null and falls back to false, so the window closes.
                e.Cancel = (JsonConvert.DeserializeObject(eventResult) as bool?) ?? default;

                if (!e.Cancel)
                {
                    // Pending messages are processed before teardown starts.
                    Application.DoEvents();
                    CloseCall();
                }

                return;
            }

            Application.DoEvents();
            CloseCall();
        }

        public abstract void OnClose();

        public virtual void OnCloseCall()
        {
        }

        public abstract Uri GetUrl();

        public abstract void ExecCommand(string name);

        public abstract void ReloadBrowser();

        /// <summary>
        /// Runs its teardown only once, guarded by IsClosed. The main window stops after disposing
        /// its controls. Any other window is made invisible and removed from the taskbar, and a
        /// parent with a plexiglass overlay is told by app message to remove it.
        /// </summary>
        public void CloseCall()
        {
            if (IsClosed)
            {
                return;
            }

            IsClosed = true;

            OnCloseCall();

            DestroyStatusBar();

            // Always taking item 0 works because each removal shifts the remaining controls down
            // until none are left.
            while (Controls.Count > 0)
            {
                var item = Controls[0];
                item.Dispose();
                Controls.Remove(item);
            }

            DisablePlexiglass();

            LogInformation($"Window IsClosed = true");

            if (GetWindowId() == GlobalBrowserInfo.MainId)
            {
                return;
            }

            Opacity = 0;
            ShowInTaskbar = false;

            if (Settings.Parent?.Plexiglass != null)
            {
                GlobalBrowserInfo.GetBrowserInfoById(Settings.Parent.GetWindowId())?.SendMessage(AppMessage.RemovePlexiglass, 0);
            }
        }

        /// <summary>
        /// Runs after the form has closed and unregisters it. If it had an opener, the method
        /// re-enables a modal opener and clears its ModalChild, then sends the opener
        /// ChildWindowClose with this window's info as JSON. It optionally focuses the opener and
        /// then drops the reference. The taskbar update runs for every window.
        /// </summary>
        private void OnClosed(object sender, EventArgs eventArgs)
        {
            LogInformation("Window has been closed");

            GlobalBrowserInfo.CloseBrowser(this);

            if (Settings.Opener != null)
            {
                var browserInfo = GlobalBrowserInfo.GetBrowserInfoById(Settings.Opener.GetWindowId());
                if (Settings.Modal)
                {
                    browserInfo?.EnableBrowser();
                    // Clearing ModalChild lets the opener close and take activation again, since
                    // OnClosing and OnActivated both check it.
                    Settings.Opener.ModalChild = null;
                }

                var windowInfo = GlobalBrowserInfo.SharedBrowserObjectMethods.GetWindowInfo(this, null);
                browserInfo?.FireEventBackground(ClientEvents.ChildWindowClose, JsonConvert.SerializeObject(windowInfo));

                if (SetFocusToParentOnClose)
                {
                    Settings.Opener.Focus();
                }

                Settings.Opener = null;
            }

            GlobalBrowserInfo.UpdateTaskBar(this);
        }

        /// <summary>
        /// Fixed-width tag for log lines: the title is cut or right-padded to exactly 15
        /// characters. Example: Text "Orders" gives "#&lt;id&gt;, Orders" followed by nine spaces;
        /// a 20-character title keeps only its first 15 characters.
        /// </summary>
        public string WindowIdentifier
        {
            get
            {
                var value = Text;
                if (value.Length > 15)
                {
                    value = value.Substring(0, 15);
                }

                value = value.PadRight(15, ' ');

                return $"#{GetWindowId()}, {value}";
            }
        }

        /// <summary>
        /// With no modal child, the window records itself as most recently focused. With an open
        /// modal child, activation is passed on to that child instead; a child already marked
        /// closed is ignored.
        /// </summary>
        private void OnActivated(object sender, EventArgs eventArgs)
        {
            if (ModalChild == null)
            {
                LogVerbose("Received focus (OnActivated)");
                GlobalBrowserInfo.ChangeFocusOrder(this);
                return;
            }

            if (ModalChild.IsClosed)
            {
                return;
            }

            LogVerbose("Received focus (OnActivated) => {child}", ModalChild.WindowIdentifier);
            ModalChild?.RestoreWindowState();
        }

        private void OnLoad(object sender, EventArgs eventArgs)
        {
            // The base CreateBrowser returns null, so no control is added unless a subclass
            // overrides it.
            var browser = CreateBrowser();
            if (browser == null)
            {
                return;
            }

            Controls.Add(browser);
        }

        public abstract string FireEvent(string name, object value);

        public abstract void FireEventBackground(string name, object value);

        public virtual Control CreateBrowser()
        {
            return null;
        }

        /// <summary>
        /// Disposes the status strip's controls, removes the strip from the form and disposes it,
        /// then disposes and drops the label; with no status bar it only clears the label.
        /// </summary>
        private void DestroyStatusBar()
        {
            if (StatusBar != null)
            {
                while (StatusBar.Controls.Count > 0)
                {
                    var item = StatusBar.Controls[0];
                    StatusBar.Controls.Remove(item);
                    item.Dispose();
                }

                Controls.Remove(StatusBar);
                StatusBar?.Dispose();
                StatusBar = null;
            }

            StatusBarLabel?.Dispose();
            StatusBarLabel = null;

        }

        /// <summary>
        /// Replaces any existing status bar with a new hidden one holding a single spring label, so
        /// the label fills the strip's width.
        /// </summary>
        public void ReDrawStatusBar()
        {
            DestroyStatusBar();

            StatusBar = new StatusStrip
            {
                Visible = false
            };

            StatusBarLabel = new ToolStripStatusLabel("Bezig met laden...")
            {
                Font = new Font("Microsoft Sans Serif", 8),
                Spring = true,
                TextAlign = ContentAlignment.MiddleLeft
            };

            StatusBar.Items.Add(StatusBarLabel);
            Controls.Add(StatusBar);
        }

        public ToolStripLabel StatusBarLabel { get; set; }

        /// <summary>
        /// The main window keeps its own placement. Other windows get a fixed border when not
        /// resizable, take their bounds from Settings.Dimensions, and become fully opaque. It runs
        /// on Shown and when a HandlePosition cross-thread message arrives.
        /// </summary>
        public void HandlePosition()
        {
            if (GetWindowId() == GlobalBrowserInfo.MainId)
            {
                return;
            }

            if (!Settings.Resizable)
            {
                FormBorderStyle = FormBorderStyle.FixedSingle;
                SizeGripStyle = SizeGripStyle.Hide;
            }

            // Manual start position keeps Windows Forms from overriding the bounds set next.
            StartPosition = FormStartPosition.Manual;
            Left = Settings.Dimensions.Left;
            Top = Settings.Dimensions.Top;
            Height = Settings.Dimensions.Height;
            Width = Settings.Dimensions.Width;
            Opacity = 1;

            UpdateCloseButton();
        }

        /// <summary>
        /// Greys out the Close entry of the system menu when Settings.Closable is false, and
        /// enables it otherwise.
        /// </summary>
        private void UpdateCloseButton()
        {
            SystemMenu.EnableMenuItem(SystemMenu.GetSystemMenu(Handle, false), SC_CLOSE, Settings.Closable ? SystemMenu.MfEnabled : SystemMenu.MfGreyed);
        }

        private void _closeTimer_Tick(object sender, EventArgs e)
        {
            // Stopping first makes the timer fire only once per Start.
            _closeTimer.Stop();
            Close();
        }

        /// <summary>
        /// Application-wide shortcuts for any browser window. The branches are checked in order, so
        /// Shift+F6 and Ctrl+Shift+F6 are matched before the plain F6 branch. That branch then
        /// takes F6 with any other modifiers, such as Ctrl+F6.
        /// </summary>
        public static void GlobalKeyCode(BrowserBase browserBase, PreviewKeyDownEventArgs e)
        {
            if (KeysExtension.Control(e, Keys.D))
            {
                GlobalBrowserInfo.MinimizeAllWindows();
            }
            else if (e.Shift && !e.Control && e.KeyCode == Keys.F6)
            {
                // Opens the Logs folder next to the running assembly in the shell.
                Process.Start($"{Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location)}\\Logs");
            }
            else if (e.Shift && e.Control && e.KeyCode == Keys.F6)
            {
                GlobalBrowserInfo.RemoteSupportAnyDesk();
            }
            else if (e.KeyCode == Keys.F6)
            {
                GlobalBrowserInfo.RemoteSupport();
            }
            else if (e.ControlShift(Keys.Delete))
            {
                WinINETCache.Clear();
                GlobalBrowserInfo.MainForm.NotifyIcon.ShowBalloonTip(2000, "Cache geleegd", "Uw bestanden uit de cache zijn verwijderd", ToolTipIcon.Info);
            }
            else if (KeysExtension.Control(e, Keys.Tab))
            {
                // Switching to the next browser runs on a new thread rather than inside this key
                // handler.
                new Thread(() => GlobalBrowserInfo.NextBrowser(browserBase)).Start();
            }
        }

        /// <summary>
        /// Each insert uses the same position, two items above the menu's end, so every new item
        /// lands above the one inserted before it. Reading down, the final order is: separator, the
        /// tray entry (main form only), show desktop, remote support, then the menu's last two
        /// original items.
        /// </summary>
        protected override void OnHandleCreated(EventArgs e)
        {
            const int MfByPosition = 0x400;
            const int MfSeparator = 0x800;

            base.OnHandleCreated(e);


            //Create our own system menu entries
            IntPtr systemMenuHandle = SystemMenu.GetSystemMenu(Handle, false);

            int count = SystemMenu.GetMenuItemCount(systemMenuHandle) - 2;
            SystemMenu.InsertMenu(systemMenuHandle, count, MfByPosition, SC_REMOTE_SUPPORT, "&Remote support");
            SystemMenu.InsertMenu(systemMenuHandle, count, MfByPosition, SC_SHOW_DESKTOP, "&Toon applicatie desktop");

            if (this == GlobalBrowserInfo.MainForm)
            {
                SystemMenu.InsertMenu(systemMenuHandle, count, MfByPosition, SysMenuMinimizeSystemTray, "&Minimaliseren naar system tray");
            }

            SystemMenu.InsertMenu(systemMenuHandle, count, MfByPosition | MfSeparator, 0, string.Empty);
        }

        private void OnResizeEnd(object sender, EventArgs eventArgs)
        {
            Resized();
        }

        private void BrowserBase_Resize(object sender, EventArgs e)
        {
        }

        private Size _size;
        private FormWindowState _windowState;
        /// <summary>
        /// Raises WindowResize to the page only when the size or window state changed since the
        /// last call, or when forced. Forced calls leave the remembered size alone, so a later drag
        /// is still compared with the size recorded by the last unforced call.
        /// </summary>
        private void Resized(bool forced = false)
        {
            if (Size == _size && _windowState == WindowState && forced == false)
            {
                return;
            }

            if (forced == false)
            {
                _size = Size;
            }

            _windowState = WindowState;

            GlobalBrowserInfo.GetBrowserInfoById(GetWindowId())?.FireEventBackground(ClientEvents.WindowResize, GetWindowId());
        }

        private const int WmSyscommand = 0x0112;

        /// <summary>
        /// While the application is quitting, every message is dropped without reaching the base
        /// handler. Maximize, restore and message 0x00A3 force a resize event. Minimize is handled
        /// completely here and returns early. App messages carry their command in WParam and any
        /// argument in LParam.
        /// </summary>
        protected override void WndProc(ref System.Windows.Forms.Message m)
        {
            const int ScMaximize = 0xF030;
            const int ScRestore = 0xF120;
            const int ScMinimize = 0xF020;

            if (GlobalBrowserInfo.Quiting)
            {
                return;
            }

            switch (m.Msg)
            {
                case WmSyscommand:
                    switch ((int)m.WParam)
                    {
                        case SysMenuMinimizeSystemTray:
                            GlobalBrowserInfo.MainForm.Hide();
                            break;
                        case SC_SETTINGS:
                            using (var formEnvironmentSettings = new FormEnvironmentSettings(GetUrl().DnsSafeHost))
                            {
                                formEnvironmentSettings.ShowDialog(this);
                            }

                            break;
                        case SC_SHOW_DESKTOP:
                            if (GlobalBrowserInfo.MainForm.WindowState == FormWindowState.Minimized)
                            {
                                GlobalBrowserInfo.MainForm.WindowState = FormWindowState.Normal;
                            }

                            // Bring it to the front
                            GlobalBrowserInfo.MainForm.BringToFront();
                            GlobalBrowserInfo.MainForm.Focus();

                            break;
                        case SC_REMOTE_SUPPORT:
                            GlobalBrowserInfo.RemoteSupport();
                            break;
                        case ScMaximize:
                            Resized(true);
                            break;
                        case ScRestore:
                            Resized(true);
                            var browser = Settings.Parent;
                            // Restores each parent up the chain, stopping at the first FormMain or
                            // when there is no further parent.
                            while (browser != null && browser?.GetType() != typeof(FormMain))
                            {
                                Window.ShowWindow(browser.Handle, Window.SwRestore);
                                browser = browser.Settings.Parent;
                            }
                            break;
                        case ScMinimize:
                            // Returns so the base handler never sees the minimize command.
                            Minimize();
                            return;
                    }

                    Log.Information("(int) m.WParam {val}", (int) m.WParam);

                    // Ids 1000 to 1999 are passed on to the page as SystemMenu events; the known
                    // commands above lie outside this range.
                    if ((int) m.WParam >= 1000 && (int) m.WParam < 2000)
                    {
                        var browser = GlobalBrowserInfo.GetBrowserInfoById(GetWindowId());
                        browser?.FireEventBackground(ClientEvents.SystemMenu, (int) m.WParam);
                    }

                    break;
                case 0x00A3:
                    Resized(true);
                    break;
                case AppMessage.WmApp:
                    switch ((int)m.WParam)
                    {
                        case AppMessage.DialogClose:
                            LogVerbose("AppMessage: Dialog close");
                            // Inside this case the comparison is true, so the dialog closes at
                            // once rather than through the timer.
                            CloseDialog((int)m.WParam == AppMessage.DialogClose);
                            break;
                        case AppMessage.SetWindowState:
                            // LParam holds the FormWindowState value as an int.
                            LogVerbose("AppMessage: Set window state, {0}", (FormWindowState)(int)m.LParam);
                            WindowState = (FormWindowState)(int)m.LParam;
                            break;
                        case AppMessage.Show:
                            LogVerbose("AppMessage: Show");
                            Show();
                            break;
                        case AppMessage.Hide:
                            LogVerbose("AppMessage: Hide");
                            Hide();
                            break;
                        case AppMessage.EnableBrowser:
                            LogVerbose("AppMessage: Enable browser");
                            EnableBrowser();
                            break;
                        case AppMessage.CrossThreadMessage:
                            // LParam holds the id of a message queued in
                            // GlobalBrowserInfo.CrossThreadMessages.
                            HandleCrossThreadMessage((int)m.LParam);
                            break;
                        case AppMessage.RemovePlexiglass:
                            LogVerbose("AppMessage: Removing plexiglass");

                            if (Plexiglass == null)
                            {
                                break;
                            }
                            Plexiglass.Close();
                            Plexiglass.Dispose();
                            Plexiglass = null;
                            break;
                        default:
                            // Any other app code throws here, before the try block below.
                            throw new NotImplementedException();
                    }

                    break;
            }

            // Exceptions from the base handler are logged and not rethrown into the message loop.
            try
            {
                base.WndProc(ref m);
            }
            catch (Exception e)
            {
                this.LogInformation("Exception: " + e.Message);
            }
        }

        /// <summary>
        /// Takes the message out of the shared queue by id, so each message is handled once; an
        /// unknown or already-taken id is ignored. A FireBackgroundEvent message carries an
        /// EventInfo payload, and any other message type throws.
        /// </summary>
        private void HandleCrossThreadMessage(int messageId)
        {
            if (GlobalBrowserInfo.CrossThreadMessages.TryRemove(messageId, out var crossThreadMessage) == false)
            {
                return;
            }

            LogInformation("HandleCrossThreadMessage: {0}, {1}", messageId, crossThreadMessage.Type);

            switch (crossThreadMessage.Type)
            {
                case CrossThreadMessageType.FireBackgroundEvent:
                    var eventInfo = (EventInfo)crossThreadMessage.Payload;
                    FireEventBackground(eventInfo.EventName, eventInfo.Data);
                    break;
                case CrossThreadMessageType.HandlePosition:
                    HandlePosition();
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }

        }

        /// <summary>
        /// Prefixes every log message with WindowIdentifier so lines from different windows can be
        /// told apart.
        /// </summary>
        public string LogTemplate(string message)
        {
            return WindowIdentifier + " | " + message;
        }

        public void LogInformation(string message)
        {
            Log.Information(LogTemplate(message));
        }

        public void LogInformation<T>(string message, T value)
        {
            Log.Information(LogTemplate(message), value);
        }

        public void LogInformation<T, T1>(string message, T value1, T1 value2)
        {
            Log.Information(LogTemplate(message), value1, value2);
        }

        public void LogFatal(string message)
        {
            Log.Fatal(LogTemplate(message));
        }

        public void LogFatal<T>(string message, T value)
        {
            Log.Fatal(LogTemplate(message), value);
        }

        public void LogFatal<T, T1>(string message, T value1, T1 value2)
        {
            Log.Fatal(LogTemplate(message), value1, value2);
        }

        public void LogVerbose(string message)
        {
            Log.Verbose(LogTemplate(message));
        }

        public void LogVerbose<T>(string message, T value)
        {
            Log.Verbose(LogTemplate(message), value);
        }

        public void LogVerbose<T>(string message, T value1, T value2)
        {
            Log.Verbose(LogTemplate(message), value1, value2);
        }

        /// <summary>
        /// Minimizes this window and each parent up the chain until FormMain or the end of the
        /// chain, so the main window itself stays as it is.
        /// </summary>
        private void Minimize()
        {
            LogInformation("Minimize current window");

            LogVerbose("Set WindowState to Minimized");
            WindowState = FormWindowState.Minimized;

            var browser = Settings.Parent;
            while (browser != null && browser?.GetType() != typeof(FormMain))
            {
                browser.LogVerbose("Set WindowState to Minimized");
                browser.WindowState = FormWindowState.Minimized;
                browser = browser.Settings.Parent;
            }

        }

        /// <summary>
        /// The caption gets the application name appended, while Title keeps the bare text.
        /// Example: title "Orders" with application name "App" gives caption "Orders (App)".
        /// </summary>
        public void SetTitle(string title)
        {
            LogInformation("Update title to: {title}", title);
            Text = $"{title} ({GlobalBrowserInfo.MainForm.BrowserScriptInvoker.applicationName})";
            Title = title;

            SharedBrowserObjectMethods.UpdateTitle(this);
        }

        public string Title { get; set; }

        /// <summary>
        /// Wraps base.Close for calls inside this class, such as the timer tick and CloseDialog.
        /// </summary>
        private void Close()
        {
            base.Close();
        }

        /// <summary>
        /// With direct false, the close is deferred to the 1 ms timer and happens on a later
        /// message-loop pass. With direct true, OnClose runs and the form closes now.
        /// </summary>
        public void CloseDialog(bool direct = false)
        {
            Log.Information("Closing {0} browser, id: {1}. Direct close: {2}"
                , GetType().Name, GetWindowId(), direct);

            if (direct == false)
            {
                _closeTimer.Start();

                return;
            }

            OnClose();
            Close();
        }

        /// <summary>
        /// Runs this window in a message loop on a thread of its own.
        /// </summary>
        public void RunInNewThread(bool background)
        {
            // Application.Run gives this form its own message loop; a background thread does not
            // keep the process alive after other threads end.
            var thread = new Thread(() => Application.Run(this)) { IsBackground = background };
            // Windows Forms and the hosted browser control need a single-threaded apartment.
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
        }

        /// <summary>
        /// Set by CloseCall before teardown; OnActivated skips a modal child that has it set.
        /// </summary>
        public bool IsClosed { get; set; }
        public StatusStrip StatusBar { get; set; }

        public virtual string GetWindowId()
        {
            return _windowId;
        }

        /// <summary>
        /// The window currently shown modally over this one; while it is set, this window refuses
        /// to close and passes activation on to it.
        /// </summary>
        public BrowserBase ModalChild { get; set; }

        public bool HasExtraSystemMenu { get; set; }
        public bool IsTopLevelBrowser { get; set; }

        public abstract void SetModalChild(BrowserBase child);

        /// <summary>
        /// Overlay shown over the window while it is disabled. At most one exists, created by
        /// EnablePlexiglass and removed by DisablePlexiglass or the RemovePlexiglass app message.
        /// </summary>
        public Plexiglass Plexiglass;
        /// <summary>
        /// Custom system-menu id for hiding the main window to the tray; it is distinct from the
        /// other custom ids 1 to 3.
        /// </summary>
        private const int SysMenuMinimizeSystemTray = 4;

        /// <summary>
        /// Covers the window with the overlay and removes its control box and resizable border;
        /// EnableBrowser undoes all three.
        /// </summary>
        protected void DisableBrowser(bool startUp = false)
        {
            LogVerbose("Disabling browser");
            EnablePlexiglass(startUp);

            ControlBox = false;
            FormBorderStyle = FormBorderStyle.FixedDialog;
        }

        protected void EnableBrowser()
        {
            LogVerbose("Enabling browser");
            FormBorderStyle = FormBorderStyle.Sizable;
            ControlBox = true;

            DisablePlexiglass();
        }

        /// <summary>
        /// Does nothing if an overlay already exists, so repeated disables keep a single overlay.
        /// </summary>
        private void EnablePlexiglass(bool startUp = false)
        {
            if (Plexiglass != null)
            {
                return;
            }

            Plexiglass = new Plexiglass(this, startUp);
        }

        protected void DisablePlexiglass()
        {
            Plexiglass?.Close();
            Plexiglass?.Dispose();
            Plexiglass = null;
        }

        /// <summary>
        /// Follows ModalChild links to the innermost modal window, and returns this window when it
        /// has no modal child.
        /// </summary>
        public BrowserBase GetTopLevelBrowser()
        {
            BrowserBase browserBase = this;
            while (browserBase.ModalChild != null)
            {
                browserBase = browserBase.ModalChild;
            }

            return browserBase;
        }

        public BrowserBase GetEntryLevelBrowser()
        {
            return GetEntryLevelBrowser(this);
        }

        /// <summary>
        /// Climbs Parent links until there is no parent or the parent is flagged IsTopLevelBrowser.
        /// Example: C's parent is B, and B's parent is A with IsTopLevelBrowser set; starting at C
        /// gives B.
        /// </summary>
        public static BrowserBase GetEntryLevelBrowser(BrowserBase browser)
        {
            while (browser.Settings.Parent != null && !browser.Settings.Parent.IsTopLevelBrowser)
            {
                browser = browser.Settings.Parent;
            }

            return browser;
        }
    }
}
