/*
 * Implements the host-side commands that pages in the application's browser windows call. Each
 * public method takes the calling BrowserBase and usually a parameters object, and the static
 * MethodsDictionary maps the method names, without regard to case, to these methods so they can be
 * found by name. The commands cover window handling (dialogs, focus, flashing, system menu, status
 * bar, tray balloons), printing through Word, Excel, PdfiumViewer, the shell and GDI+, image and
 * clipboard work, registry and file access, uploads and stored login settings. State shared
 * between calls lives in the instance fields (colour cache, global data, flash and balloon timers,
 * upload figures) and in the static ErrorState flag, while per-window state stays on BrowserBase.
 * Background printing and uploads run off the calling thread and report back through events fired
 * on the window that started them.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Drawing.Printing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Management;
using System.Net;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using System.Xml;
using System.Xml.Linq;
using System.Xml.XPath;
using PeldeRen.Browsers;
using PeldeRen.Packages;
using PeldeRen.Wia;
using InfoBox;
using Microsoft.Win32;
using Newtonsoft.Json;
using Serilog;
using PrintDialog = System.Windows.Forms.PrintDialog;

namespace PeldeRen.Browsers {
    public class SharedBrowserObjectMethods {
        /// <summary>
        /// Static, so it is shared by every instance. EnableErrorState and DisableErrorState test
        /// it so that hiding or showing the secondary windows happens once per change, not on every
        /// call.
        /// </summary>
        public static bool ErrorState;

        /// <summary>
        /// Upper bound for the counter in TimerFlash_Tick. Counting from zero, the timer toggles
        /// the caption 11 times before it stops, because it stops only once the counter exceeds
        /// this value.
        /// </summary>
        private const    int                        FlashCount           = 10;
        /// <summary>
        /// Maps a colour's ARGB integer to the KnownColor name GetColorName found for it. Only hits
        /// are stored, so a colour with no name is searched for again on every call.
        /// </summary>
        private readonly Dictionary<int, string>    _colorCache         = new Dictionary<int, string>();
        /// <summary>
        /// Name/value store shared by every window this instance serves. SetData and GetData use
        /// BrowserBase.Data instead, which is separate for each window. Setting an existing name
        /// overwrites it.
        /// </summary>
        private readonly Dictionary<string, string> _globalDataDictionary = new Dictionary<string, string>();
        /// <summary>
        /// Hides the tray balloon when ShowBalloonTip asks for a fixed timeout. Its Tick is wired
        /// in the constructor, and HideBalloonTip stops it.
        /// </summary>
        public readonly  System.Windows.Forms.Timer TimerBalloon       = new System.Windows.Forms.Timer();
        /// <summary>
        /// Created by the first FlashWindow call. Its Tag holds the window being flashed and is
        /// cleared when flashing stops.
        /// </summary>
        private          System.Windows.Forms.Timer _timerFlash;
        /// <summary>
        /// One-shot timer that OpenWord arms to focus the Word window a second after opening. The
        /// previous timer is disposed before a new one replaces it.
        /// </summary>
        private          System.Threading.Timer     _timerFocusWord;
        private          int                        _flashCounter;
        /// <summary>
        /// Figures from the last upload progress event. The completion handler repeats them in its
        /// event and then resets them to zero, so they describe one upload at a time.
        /// </summary>
        private          double                     _sent;
        private          double                     _speed;
        private          double                     _total;
        private          int                        _time;

        static SharedBrowserObjectMethods() {
            // Includes every public method of the class, static and inherited ones too, keyed by
            // name without regard to case, so "showdialog" finds ShowDialog. ToDictionary throws
            // on a repeated key, so overloads or public names differing only in case would make
            // the type fail to initialise.
            MethodsDictionary = typeof(SharedBrowserObjectMethods).GetMethods().ToDictionary(x => x.Name, x => x, StringComparer.InvariantCultureIgnoreCase);
        }

        public SharedBrowserObjectMethods() {
            // Hooked once per instance. The timer fires only after ShowBalloonTip has started it.
            TimerBalloon.Tick += TimerBalloon_Tick;
        }

        /// <summary>
        /// Looks up the target window by parameters.WindowId, not by the calling browser, and fires
        /// a background "notification" event on it. The payload is a JSON object with name and
        /// data. An unknown id makes the call do nothing.
        /// </summary>
        public void SendNotification(BrowserBase browser, SendNotificationParameters parameters) {
            var browserBase = GlobalBrowserInfo.Browsers.FirstOrDefault(x => x.GetWindowId() == parameters.WindowId);
            if (browserBase == null) {
                return;
            }

            var d = new Dictionary<string, string> {
                ["name"] = parameters.Name,
                ["data"] = parameters.Data,
            };
            // GetBrowserInfoById may return null. In that case the event is dropped without an
            // error.
            GlobalBrowserInfo.GetBrowserInfoById(browserBase.GetWindowId())?.FireEventBackground("notification", JsonConvert.SerializeObject(d));
        }

        /// <summary>
        /// Only a supplied value changes the flag. Leaving SetFocusToParentOnClose null keeps the
        /// window's current setting.
        /// </summary>
        public void SetDialogProperty(BrowserBase browser, SetDialogPropertyParameters p) {
            if (p.SetFocusToParentOnClose != null) {
                browser.SetFocusToParentOnClose = p.SetFocusToParentOnClose.Value;
            }
        }

        /// <summary>
        /// Opens a path through the shell with Process.Start. A path that parses as a relative URI
        /// is first resolved against the calling window's URL, so "docs/a.pdf" on a page in folder
        /// app becomes the same host's app/docs/a.pdf. Absolute URIs fail the relative parse and
        /// pass through unchanged. An empty or null path is ignored.
        /// </summary>
        public void Browse(BrowserBase browser, BrowseParameter parameters) {
            if (String.IsNullOrEmpty(parameters.Path)) {
                return;
            }

            if (Uri.TryCreate(parameters.Path, UriKind.Relative, out var v)) {
                var baseUrl = browser.GetUrl();
                parameters.Path = new Uri(baseUrl, v).ToString();
            }

            Process.Start(parameters.Path);
        }

        /// <summary>
        /// Closes every window through GlobalBrowserInfo before asking the main form to reload.
        /// </summary>
        public void Reload(BrowserBase browser) {
            Serilog.Log.Information("Reloading browser");
            GlobalBrowserInfo.CloseAllWindows();
            GlobalBrowserInfo.MainForm.ReloadBrowser();
        }

        /// <summary>
        /// Shows every window except the main one again and clears the static flag. It returns at
        /// once when the flag is already clear, so repeated calls do nothing.
        /// </summary>
        public void DisableErrorState(BrowserBase browser) {
            if (ErrorState == false) {
                return;
            }

            // ToList takes a snapshot of the window list before the loop. Ids with no matching
            // info entry are skipped through the null-conditional call.
            foreach (var nextBrowser in GlobalBrowserInfo.Browsers.Where(x => x.GetWindowId() != GlobalBrowserInfo.MainId).ToList()) {
                GlobalBrowserInfo.GetBrowserInfoById(nextBrowser.GetWindowId())?.Show();
            }

            ErrorState = false;
        }

        /// <summary>
        /// Hides every window except the main one, focuses the main window and sets the static
        /// flag. A second call while the flag is set does nothing, and only DisableErrorState
        /// brings the hidden windows back.
        /// </summary>
        public void EnableErrorState(BrowserBase browser) {
            if (ErrorState) {
                return;
            }

            foreach (var nextBrowser in GlobalBrowserInfo.Browsers.Where(x => x.GetWindowId() != GlobalBrowserInfo.MainId).ToList()) {
                GlobalBrowserInfo.GetBrowserInfoById(nextBrowser.GetWindowId())?.Hide();
            }

            GlobalBrowserInfo.GetBrowserInfoById(GlobalBrowserInfo.MainId)?.Focus();

            ErrorState = true;
        }

        /// <summary>
        /// Stores the build number the page reports in the per-URL settings. Only a change saves
        /// the settings and clears Global.WinINETCache, so reporting the same build again has no
        /// effect.
        /// </summary>
        public void SetSoftwareVersion(BrowserBase browser, SetSoftwareVersionParameters parameters) {
            var url = Settings.Global.GetUrlSettings(browser);
            if (url.BuildNumber == parameters.Build) {
                return;
            }

            url.BuildNumber = parameters.Build;
            Settings.Global.Save();

            Global.WinINETCache.Clear();
        }

        /// <summary>
        /// Writes one Serilog line with the milliseconds since the window's StopWatch started and
        /// since the previous Log call. It then restarts StopWatchLog so the next entry measures
        /// from this one. For example, two calls 250 ms apart show a last value of about 250 on the
        /// second.
        /// </summary>
        public void Log(BrowserBase browser, LogParameters parameters) {
            Serilog.Log.Information("{total}ms | {last}ms | {windowId} | {message}", browser.StopWatch.ElapsedMilliseconds, browser.StopWatchLog.ElapsedMilliseconds, browser.GetWindowId(), parameters.Message);
            browser.StopWatchLog.Restart();
        }

        /// <summary>
        /// Shows a modal InformationBox over the calling window and returns the chosen result as an
        /// int. For anything but a plain OK box, and unless HideDoNotShowAgain is set, it offers a
        /// checkbox and can store the answer in a current-user registry key. That key is built from
        /// the page kind and a SHA-256 of the serialized parameters, and a later identical call
        /// returns the stored answer without showing the box.
        /// </summary>
        public int MessageBox(BrowserBase browser, MessageBoxParameters parameters) {
            // The key path is per host, followed by a page-specific part. Query pages use their
            // datasource query value, dialog pages their Dialog query value, and any other page
            // uses Generic. A missing query value becomes unknown.
            var reg       = $"SOFTWARE\\PeldeRen\\{browser.GetUrl().Host}\\MessageBox\\";
            var keyExists = false;
            var uriUrl    = browser.GetUrl();
            if (uriUrl.AbsolutePath == "/Framework/Runtime/Query/Query.asp") {
                reg += $"Query\\{uriUrl.GetQueryStringValue("datasource") ?? "unknown"}\\";
            }
            else if (uriUrl.AbsolutePath == "/system/classic-ui/dialog" || uriUrl.AbsolutePath == "/Framework/Runtime/Dialog/Dialog.asp") {
                reg += $"Dialog\\{uriUrl.GetQueryStringValue("Dialog") ?? "unknown"}\\";
            }
            else {
                reg += "Generic\\";
            }

            // Stays None for OK-only boxes and when HideDoNotShowAgain is set. In those cases reg
            // never gets the hash appended and the registry is neither read nor written.
            var cb = InformationBoxCheckBox.None;

            if (parameters.Buttons != InformationBoxButtons.OK && parameters.HideDoNotShowAgain == false) {
                cb = InformationBoxCheckBox.Show;
                using (SHA256 mySHA256 = new SHA256Managed()) {
                    // The hash covers every serialized parameter, so changing the text, title,
                    // buttons or any other field gives a different key and the question is asked
                    // afresh. Each of the 32 hash bytes becomes two uppercase hex digits, giving a
                    // 64-character key name.
                    var result = mySHA256.ComputeHash(Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(parameters)));
                    var sb     = new StringBuilder();
                    foreach (var b in result) {
                        sb.AppendFormat("{0:X2}", b);
                    }

                    reg += $"{sb}";
                }

                // OpenSubKey returns null when no answer was stored, which leaves keyExists false.
                using (var key = Registry.CurrentUser.OpenSubKey(reg, true)) {
                    if (key is { }) {
                        keyExists = true;
                        // Without Ctrl, a stored Value skips the dialog: the text is parsed back
                        // into InformationBoxResult by name. A key that has no Value falls through
                        // and shows the box.
                        if (Keyboard.IsKeyDown(Keys.ControlKey) == false) {
                            if (key.GetValue("Value") is { } value) {
                                return (int)Enum.Parse(typeof(InformationBoxResult), (string)value);
                            }
                        }
                        else {
                            // With Ctrl held, the stored answer is bypassed and the box is shown
                            // again with the checkbox, so the remembered answer can be changed or
                            // cleared.
                            cb = InformationBoxCheckBox.Show;
                        }
                    }
                }
            }

            // Activates the calling window and processes pending messages before and after the
            // modal box, which is centred on that window and owned by it.
            browser.Activate();
            Application.DoEvents();

            // Switches the UI culture to nl-NL only for the InformationBox call and puts it back
            // afterwards, so the box's built-in texts follow that culture without affecting later
            // code on this thread.
            var cultureInfo = Thread.CurrentThread.CurrentUICulture;
            Thread.CurrentThread.CurrentUICulture = new CultureInfo("nl-NL");

            // The calling browser is passed as the owner, cb as the checkbox mode and Modal as the
            // behaviour. check receives the checkbox state the user left.
            var answer = InformationBox.Show(parameters.Text, out var check, parameters.Title, "", "", InformationBoxInitialization.FromParametersOnly, parameters.Buttons, parameters.Icon, null, parameters.DefaultButton
                , parameters.CustomButtons, InformationBoxButtonsLayout.GroupMiddle, InformationBoxAutoSizeMode.MinimumHeight, InformationBoxPosition.CenterOnParent, false, HelpNavigator.TableOfContents, cb
                , InformationBoxStyle.Standard, null, null, InformationBoxTitleIconStyle.None, null, null, null, null, InformationBoxBehavior.Modal, null, InformationBoxOpacity.NoFade, browser, InformationBoxOrder.Default);

            browser.Activate();
            Application.DoEvents();

            Thread.CurrentThread.CurrentUICulture = cultureInfo;

            // Only a checked box stores the answer, together with the text, title, icon, buttons
            // and optional Type. An unchecked box on a previously stored key deletes the whole
            // key, so the question is asked next time. An indeterminate state changes nothing.
            if (parameters.Buttons != InformationBoxButtons.OK) {
                if (check == CheckState.Checked) {
                    using (var key = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(reg, true)) {
                        key.SetValue("Text", parameters.Text);
                        key.SetValue("Title", parameters.Title);
                        key.SetValue("Icon", parameters.Icon.ToString());
                        key.SetValue("Buttons", parameters.Buttons.ToString());
                        if (!string.IsNullOrEmpty(parameters.Type)) {
                            key.SetValue("Type", parameters.Type);
                        }

                        key.SetValue("Value", answer);
                    }
                }
                else {
                    if (check == CheckState.Unchecked) {
                        if (keyExists) {
                            Registry.CurrentUser.DeleteSubKeyTree(reg);
                        }
                    }
                }
            }

            return (int)answer;
        }

        /// <summary>
        /// Inserts a page-defined item into the window's system menu, just above the window's own
        /// trailing items counted by OwnSystemMenuItems, and returns the item id. For example, a
        /// dialog whose menu holds 8 items gets the item at position 3. The first such item also
        /// gets a separator inserted at that same position, which pushes the item down so the
        /// separator sits above the page's items.
        /// </summary>
        public int AddSystemMenu(BrowserBase browser, AddSystemMenuParameters parameters) {
            Serilog.Log.Information("Adding systemmenu {param} to {window}", parameters, browser.WindowIdentifier);

            var hSysMenu              = SystemMenu.GetSystemMenu(browser.Handle, false);
            var mItemCount            = SystemMenu.GetMenuItemCount(hSysMenu);
            var underBeforeExtendMenu = mItemCount - OwnSystemMenuItems(browser);

            // GetValueOrDefault evaluates its argument first, so SysmenuNext advances on every
            // call, including when the page supplies its own Id.
            var ret = parameters.Id.GetValueOrDefault(browser.SysmenuNext++);

            SystemMenu.InsertMenu(hSysMenu, underBeforeExtendMenu, SystemMenu.MfByposition, ret, parameters.Text);
            // HasExtraSystemMenu records that the separator exists. It makes sure the separator is
            // added only once and tells ResetSystemMenu to remove it.
            if (!browser.HasExtraSystemMenu) {
                SystemMenu.InsertMenu(hSysMenu, underBeforeExtendMenu, SystemMenu.MfByposition | SystemMenu.MfSeparator, 0, string.Empty);
                browser.HasExtraSystemMenu = true;
            }

            return ret;
        }

        /// <summary>
        /// Removes every system-menu item whose id is from 1000 to 1999, then removes the separator
        /// AddSystemMenu put above them, and clears HasExtraSystemMenu.
        /// </summary>
        public void ResetSystemMenu(BrowserBase browser) {
            Serilog.Log.Information("Resetting system menu {window}", browser.WindowIdentifier);
            var hSysMenu   = SystemMenu.GetSystemMenu(browser.Handle, false);
            var mItemCount = SystemMenu.GetMenuItemCount(hSysMenu);
            for (var i = 0; i < mItemCount; i++) {
                var id = SystemMenu.GetMenuItemID(hSysMenu, i);
                // After a removal the following items shift up one position. Decrementing both i
                // and the count makes the loop re-examine the same slot.
                if (id >= 1000 && id < 2000) {
                    SystemMenu.RemoveMenu(hSysMenu, i, SystemMenu.MfByposition);
                    mItemCount--;
                    i--;
                }
            }

            if (browser.HasExtraSystemMenu) {
                // With the page items gone, the separator is the entry directly above the window's
                // own trailing items, at the count minus their number.
                SystemMenu.RemoveMenu(hSysMenu, mItemCount - OwnSystemMenuItems(browser), SystemMenu.MfByposition);
            }

            browser.HasExtraSystemMenu = false;
        }

        /// <summary>
        /// The items below the page's entries; the main window's own entries include one more
        /// (Minimaliseren naar system tray).
        /// </summary>
        private static int OwnSystemMenuItems(BrowserBase browser) {
            return browser == GlobalBrowserInfo.MainForm ? 6 : 5;
        }

        public void ShowStatusBar(BrowserBase browser) {
            browser.StatusBar.Visible = true;
        }

        public void HideStatusBar(BrowserBase browser) {
            browser.StatusBar.Visible = false;
        }

        /// <summary>
        /// Appends a fixed-width, etched label section to the status bar and returns its index,
        /// which UpdateStatusBarSection takes later. The label's Tag holds the browser so the
        /// right-click handler can find the window.
        /// </summary>
        public int AddStatusBarSection(BrowserBase browser, AddStatusBarSectionParameters parameters) {
            var tssl = new ToolStripStatusLabel {
                                                    Text        = parameters.Text ?? "",
                                                    AutoSize    = false,
                                                    Width       = parameters.Width,
                                                    BorderSides = ToolStripStatusLabelBorderSides.Left,
                                                    BorderStyle = Border3DStyle.Etched,
                                                    Font        = new Font("Microsoft Sans Serif", 8F),
                                                };
            if (!string.IsNullOrEmpty(parameters.Color)) {
                // Color.FromName accepts known colour names. An unknown name gives a colour whose
                // components are all zero rather than an exception.
                tssl.ForeColor = Color.FromName(parameters.Color);
            }

            tssl.Tag       =  browser;
            tssl.MouseUp   += Control_MouseUp;
            return browser.StatusBar.Items.Add(tssl);
        }

        public void ResetStatusBar(BrowserBase browser) {
            browser.ReDrawStatusBar();
        }

        /// <summary>
        /// Reacts to the right mouse button only. It finds the clicked label's index in its
        /// window's status bar and fires the status-bar context-menu event on that window with the
        /// index.
        /// </summary>
        private static void Control_MouseUp(object sender, MouseEventArgs e) {
            if (e.Button != MouseButtons.Right) {
                return;
            }

            // The Tag set by AddStatusBarSection links the label to its window. A label without
            // one is ignored.
            if (!(((ToolStripStatusLabel)sender).Tag is BrowserBase browser)) {
                return;
            }

            // The index is looked up at click time rather than stored, so it reflects the label's
            // position at the moment of the click.
            for (var i = 0; i < browser.StatusBar.Items.Count; i++) {
                if (browser.StatusBar.Items[i] == sender) {
                    var d = new Dictionary<string, object> {
                        ["index"] = i,
                    };
                    GlobalBrowserInfo.GetBrowserInfoById(browser.GetWindowId())?.FireEventBackground(BrowserBase.ClientEvents.StatusBarContextMenu, d);
                }
            }
        }

        /// <summary>
        /// Changes only the properties supplied: a null Width, Color, BackgroundColor or Text
        /// leaves that property alone. An empty Color or BackgroundColor string resets it to the
        /// inherited colour. An Index outside the items throws from the indexer.
        /// </summary>
        public void UpdateStatusBarSection(BrowserBase browser, UpdateStatusBarSectionParameters parameters) {
            var item = browser.StatusBar.Items[parameters.Index];
            if (parameters.Width is { }) {
                item.Width = parameters.Width.Value;
            }

            if (parameters.Color == "") {
                item.ResetForeColor();
            }
            else if (!string.IsNullOrEmpty(parameters.Color)) {
                item.ForeColor = Color.FromName(parameters.Color);
            }

            if (parameters.BackgroundColor == "") {
                item.ResetBackColor();
            }
            else if (!string.IsNullOrEmpty(parameters.BackgroundColor)) {
                item.BackColor = Color.FromName(parameters.BackgroundColor);
            }

            // Text cannot be cleared here, because an empty string is treated like null.
            if (!string.IsNullOrEmpty(parameters.Text)) {
                item.Text = parameters.Text;
            }
        }

        /// <summary>
        /// Unlike the section update, a null or empty Color resets the main label's colour. Text is
        /// always replaced, null included.
        /// </summary>
        public void SetStatusBar(BrowserBase browser, SetStatusBarParameters parameters) {
            browser.StatusBarLabel.Text = parameters.Text;
            if (string.IsNullOrEmpty(parameters.Color)) {
                browser.StatusBarLabel.ResetForeColor();
            }
            else {
                browser.StatusBarLabel.ForeColor = Color.FromName(parameters.Color);
            }
        }

        /// <summary>
        /// Loads an image file and puts a copy of it on the clipboard. A null input or a missing
        /// file throws before the clipboard is touched.
        /// </summary>
        public void CopyImageToClipboard(BrowserBase browser, CopyImageToClipboardParameters parameters) {
            if (parameters.Input == null) {
                throw new Exception("Parameter error: input or image not set");
            }

            var file = new FileInfo(parameters.Input);
            if (!file.Exists) {
                throw new FileNotFoundException("File '" + parameters.Input + "' not found");
            }

            using (var bitmap = new Bitmap(parameters.Input)) {
                // A copy: under Mono the clipboard keeps the image itself, which must outlive this block.
                Clipboard.SetImage(new Bitmap(bitmap));
            }
        }

        /// <summary>
        /// Saves a clipboard image as a JPEG at quality 85 into a new temp file from
        /// FileSystem.getTempFile and returns its path. Returns null when the clipboard holds no
        /// image.
        /// </summary>
        public string SaveClipboardImageToTemp(BrowserBase browser) {
            if (Clipboard.ContainsImage() == false) {
                return null;
            }
            
            using (var img = Clipboard.GetImage()) {
                if (img == null) {
                    return null;
                }

                // The codec is picked by the JPEG format id from the decoder list.
                var jpgEncoder = ImageCodecInfo.GetImageDecoders().FirstOrDefault(codec => codec.FormatID == ImageFormat.Jpeg.Guid);
                using (var ep = new EncoderParameters(1)) {
                    ep.Param[0] = new EncoderParameter(System.Drawing.Imaging.Encoder.Quality, 85L);
                    var tempFile = FileSystem.getTempFile(".jpg");
                    img.Save(tempFile, jpgEncoder, ep);
                    return tempFile;
                }
            }
        }

        /// <summary>
        /// Returns the clipboard's file drop list as a string array, or null when the clipboard
        /// holds none.
        /// </summary>
        public object GetClipboardFileList(BrowserBase browser) {
            if (Clipboard.ContainsFileDropList() == false) {
                return null;
            }
            
            var result = new List<string>();
            foreach (var file in Clipboard.GetFileDropList()) {
                result.Add(file);
            }

            return result.ToArray();
        }

        /// <summary>
        /// Reports the first matching kind in this order: audio, filelist, image, text, otherwise
        /// unknown. Data offered in several formats is reported by the earliest one, so a copied
        /// file list is filelist even when text is also present.
        /// </summary>
        public string GetClipboardType(BrowserBase browser) {
            if (Clipboard.ContainsAudio()) {
                return "audio";
            }

            if (Clipboard.ContainsFileDropList()) {
                return "filelist";
            }

            if (Clipboard.ContainsImage()) {
                return "image";
            }

            if (Clipboard.ContainsText()) {
                return "text";
            }

            return "unknown";
        }

        /// <summary>
        /// Prints a workbook through the shared Excel wrapper. The steps are: open Excel, open the
        /// file, optionally select the printer, print the requested copies when Print is above
        /// zero, mark the book saved, close it, and quit Excel when no workbook is left. A failure
        /// while opening, selecting the printer, printing or marking saved shows an error box and
        /// stops at that step.
        /// </summary>
        public void PrintExcel(BrowserBase browser, PrintExcelParameters parameters) {
            browser.LogInformation("Print Excel, printer: {0}", parameters.Printer);

            if (Excel.open()) {
                var book = Excel.document.open(parameters.File);
                if (book != null) {
                    if (parameters.Print > 0) {
                        if (parameters.Printer?.Length > 0) {
                            try {
                                Excel.setPrinter(parameters.Printer);
                            }
                            catch {
                                System.Windows.Forms.MessageBox.Show("Er is een probleem met het zetten van de printen in Microsoft Excel", "PeldeRen", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                                return;
                            }
                        }

                        try {
                            Excel.print(parameters.Print);
                        }
                        catch {
                            System.Windows.Forms.MessageBox.Show("Er is een probleem met het printen van een Microsoft Excel-document", "PeldeRen", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                            return;
                        }
                    }

                    try {
                        // Marks the book saved before closing so Excel does not ask whether to
                        // save it.
                        Excel.document.setSaved(book, true);
                    }
                    catch {
                        System.Windows.Forms.MessageBox.Show("Er is een probleem met het zetten van de saved state in een Microsoft Excel-document", "PeldeRen", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                        return;
                    }

                    // Close and release errors are ignored; printing has already happened by this
                    // point.
                    try {
                        Excel.document.close(book);
                        Com.disposeObject(ref book);
                    }
                    catch {
                    }

                    // Excel is quit only when no workbooks remain, so other workbooks open in the
                    // same instance are left alone.
                    try {
                        if (Excel.document.count == 0) {
                            Excel.quit();
                        }
                    }
                    catch {
                    }
                }
                else {
                    System.Windows.Forms.MessageBox.Show("Er is een probleem met het openen van Microsoft Excel-document", "PeldeRen", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                    return;
                }
            }
            else {
                System.Windows.Forms.MessageBox.Show("Er is een probleem met het openen van Microsoft Excel", "PeldeRen", MessageBoxButtons.OK, MessageBoxIcon.Hand);
            }
        }

        /// <summary>
        /// Shows FormEnterPassword with the salt and value. Returns its Result when the user
        /// confirms, otherwise null.
        /// </summary>
        public string EncryptWithPassword(BrowserBase browser, PasswordParameters parameters) {
            using (var dialog = new FormEnterPassword(parameters.Salt, parameters.Value)) {
                if (dialog.ShowDialog(browser) == DialogResult.OK) {
                    return dialog.Result;
                }
            }

            return null;
        }

        /// <summary>
        /// Uses the other FormEnterPassword constructor, with title, key, salt, test and check
        /// values. Returns Result on OK and null on cancel.
        /// </summary>
        public string SetPassword(BrowserBase browser, PasswordParameters parameters) {
            using (var dialog = new FormEnterPassword(parameters.Title, parameters.Key, parameters.Salt, parameters.Test, parameters.Check)) {
                if (dialog.ShowDialog(browser) == DialogResult.OK) {
                    return dialog.Result;
                }
            }

            return null;
        }

        /// <summary>
        /// Shows FormCopyPassword modally over the caller. The dialog's result is not passed back.
        /// </summary>
        public void CopyPassword(BrowserBase browser, PasswordParameters parameters) {
            using (var dialog = new FormCopyPassword(parameters.Title, parameters.Key, parameters.Salt, parameters.Test, parameters.Check, parameters.Target)) {
                dialog.ShowDialog(browser);
            }
        }

        /// <summary>
        /// Returns a new temp file path ending in the requested extension, taken from
        /// FileSystem.getTempFile.
        /// </summary>
        public string GetTempFileExtension(BrowserBase parent, GetTempFileExtensionParameters parameters) {
            return FileSystem.getTempFile(parameters.Extension);
        }

        public string GetTempFile(BrowserBase parent) {
            return FileSystem.getTempFile();
        }

        /// <summary>
        /// A constant; pages receive the same number on every call.
        /// </summary>
        public int GetVersion(BrowserBase browser) {
            return 106;
        }

        /// <summary>
        /// Scales an image to fit inside Width by Height, keeping its aspect ratio, optionally
        /// saves the result to Output, and returns the original and new sizes. A null input, a
        /// missing file, or a zero width or height throws. The encoder defaults to image/png, and a
        /// quality of 0 becomes 100.
        /// </summary>
        public object ResizeImage(BrowserBase browser, ResizeImageParameters parameters) {
            if (parameters.Input == null) {
                throw new Exception("Parameter error: input or image not set");
            }

            var file = new FileInfo(parameters.Input);
            if (!file.Exists) {
                throw new FileNotFoundException("File '" + parameters.Input + "' not found");
            }

            if (parameters.Width == 0) {
                throw new Exception("Parameter error: width not set");
            }

            if (parameters.Height == 0) {
                throw new Exception("Parameter error: height not set");
            }

            parameters.Output = parameters.Output ?? "";
            if (string.IsNullOrEmpty(parameters.Encoder)) {
                parameters.Encoder = "image/png";
            }

            var encoder = GetEncoderInfo(parameters.Encoder);
            if (encoder == null) {
                throw new Exception("Encoder '" + parameters.Encoder + "' is not found on this server");
            }

            using (var image = new Bitmap(parameters.Input)) {
                var from = new Dictionary<string, object> {
                                   ["width"]  = image.Size.Width,
                                   ["height"] = image.Size.Height,
                               };
                // Integer arithmetic fits the width first and falls back to the height. A 1000x500
                // image into 200x200 gives height 200*500/1000 = 100, which fits, so the result is
                // 200x100. A 500x1000 image gives height 400, which is too tall, so width becomes
                // 200*500/1000 = 100 and the result is 100x200.
                var newHeight = parameters.Width * image.Size.Height / image.Size.Width;
                var newWidth  = 0;
                if (newHeight > parameters.Height) {
                    newWidth  = parameters.Height * image.Size.Width / image.Size.Height;
                    newHeight = parameters.Height;
                }
                else {
                    newWidth = parameters.Width;
                }

                // The scaled image is drawn with high-quality bicubic interpolation into a 32-bit
                // premultiplied ARGB bitmap.
                using (var newImage = new Bitmap(newWidth, newHeight, PixelFormat.Format32bppPArgb)) {
                    using (var graphics = Graphics.FromImage(newImage)) {
                        graphics.InterpolationMode = InterpolationMode.HighQualityBicubic;
                        graphics.SmoothingMode     = SmoothingMode.AntiAlias;
                        graphics.DrawImage(image, 0, 0, newWidth, newHeight);
                        graphics.Dispose();
                        var to = new Dictionary<string, object> {
                                         ["width"]  = newWidth,
                                         ["height"] = newHeight,
                                     };
                        // An empty Output writes no file and only the sizes are returned.
                        if (parameters.Output.Length > 0) {
                            SaveBitmap(parameters.Output, newImage, encoder, parameters.Quality == 0 ? 100 : parameters.Quality);
                        }

                        return new Dictionary<string, object> {
                                       ["original"] = from,
                                       ["resized"]  = to,
                                   };
                    }
                }
            }
        }

        /// <summary>
        /// Re-encodes Source into Output with the encoder for the MIME type. The type defaults to
        /// image/jpeg and a quality of 0 becomes 100. An unknown MIME type throws before the source
        /// file is opened.
        /// </summary>
        public void SaveImage(BrowserBase browser, SaveImageParameters parameters) {
            if (string.IsNullOrEmpty(parameters.Encoder)) {
                parameters.Encoder = "image/jpeg";
            }

            var encoder = GetEncoderInfo(parameters.Encoder);
            if (encoder == null) {
                throw new Exception("Encoder '" + parameters.Encoder + "' is not found on this server");
            }

            parameters.Quality = parameters.Quality == 0 ? 100 : parameters.Quality;
            using (var bitmap = new Bitmap(parameters.Source)) {
                SaveBitmap(parameters.Output, bitmap, encoder, parameters.Quality);
            }
        }

        /// <summary>
        /// Rotates an image clockwise by 90, 180 or 270 degrees and writes it to Output with the
        /// requested encoder. Any other angle, a missing input or output, a missing file or an
        /// unmatched encoder throws. Unlike the other image commands there is no default encoder,
        /// so Encoder must be given.
        /// </summary>
        public bool RotateImage(BrowserBase browser, RotateImageParameters parameters) {
            if (parameters.Input == null) {
                throw new Exception("Error: input property is not set!");
            }

            if (parameters.Output == null) {
                throw new Exception("Error: output property is not set!");
            }

            if (parameters.Angle != 90 && parameters.Angle != 180 && parameters.Angle != 270) {
                throw new Exception("Invalid angle, only 90, 180 and 270 degrees allowed");
            }

            var file = new FileInfo(parameters.Input);
            if (!file.Exists) {
                throw new Exception("Template " + parameters.Input + " is not found");
            }

            // The starting value is always overwritten, because the angle check above lets only
            // the three handled angles through.
            var rotateFlip = RotateFlipType.RotateNoneFlipNone;
            switch (parameters.Angle) {
                case 90:
                    rotateFlip = RotateFlipType.Rotate90FlipNone;
                    break;
                case 180:
                    rotateFlip = RotateFlipType.Rotate180FlipNone;
                    break;
                case 270:
                    rotateFlip = RotateFlipType.Rotate270FlipNone;
                    break;
            }

            var encoderType = parameters.Encoder;
            var encoder     = GetEncoderInfo(encoderType);
            if (encoder == null) {
                throw new Exception("Encoder '" + encoderType + "' is not found on this server");
            }

            parameters.Quality = parameters.Quality == 0 ? 100 : parameters.Quality;
            using (var img = new Bitmap(parameters.Input)) {
                img.RotateFlip(rotateFlip);
                SaveBitmap(parameters.Output, img, encoder, parameters.Quality);
            }

            return true;
        }

        /// <summary>
        /// Saves with a single quality encoder parameter. A null codec returns without writing
        /// anything. Callers pass 100 when the page gave a quality of 0.
        /// </summary>
        private static void SaveBitmap(string path, Image img, ImageCodecInfo oCodec, long quality) {
            using (var myEncoderParameter = new EncoderParameter(System.Drawing.Imaging.Encoder.Quality, quality)) {
                if (oCodec == null) {
                    return;
                }

                var myEncoderParameters = new EncoderParameters(1);
                myEncoderParameters.Param[0] = myEncoderParameter;
                img.Save(path, oCodec, myEncoderParameters);
            }
        }

        /// <summary>
        /// Searches the installed GDI+ encoders for an exact, case-sensitive MIME match such as
        /// image/png. Returns null when none matches, and the callers turn that into an exception.
        /// </summary>
        private static ImageCodecInfo GetEncoderInfo(string mimeType) {
            var encoders = ImageCodecInfo.GetImageEncoders();
            for (var i = 0; i < encoders.Length; i++) {
                if (encoders[i].MimeType == mimeType) {
                    return encoders[i];
                }
            }

            return null;
        }

        /// <summary>
        /// Opens ColorPanel at a screen point taken from the location of the browser's first
        /// control plus the page's Left/Top offset. Returns the picked colour as an HTML string, or
        /// null when the panel gives Color.Empty.
        /// </summary>
        public object ShowColorPicker(BrowserBase browser, ShowColorPickerParameters parameters) {
            var pt = browser.Controls[0].PointToScreen(browser.Controls[0].Location);
            pt.Offset(parameters.Left, parameters.Top);
            using (var colorPanel = new ColorPanel(pt)) {
                colorPanel.customButton         = "";
                colorPanel.customButtonSelected = false;
                colorPanel.moreColors           = true;

                colorPanel.ShowDialog();
                var c = colorPanel.color;
                return c == Color.Empty ? null : ColorTranslator.ToHtml(c);
            }
        }

        /// <summary>
        /// Returns the name of the non-system known colour whose ARGB value equals the given HTML
        /// colour, or the input unchanged when none matches. For example, #FF0000 parses to ARGB
        /// 0xFFFF0000, which equals Red, so Red is returned and cached. When several names share a
        /// value, as Aqua and Cyan do for #00FFFF, the one earlier in the KnownColor enumeration
        /// wins.
        /// </summary>
        public string GetColorName(BrowserBase browser, GetColorNameParameters parameters) {
            var c  = ColorTranslator.FromHtml(parameters.Color);
            int ci = c.ToArgb();

            if (_colorCache.ContainsKey(ci)) {
                return _colorCache[ci];
            }

            var res = parameters.Color;
            foreach (var n in Enum.GetNames(typeof(KnownColor))) {
                var k  = Color.FromName(n);
                var ki = k.ToArgb();
                // System colours are skipped because their values follow the current desktop
                // settings.
                if (!k.IsSystemColor && ki == ci) {
                    res = k.Name;
                    _colorCache.Add(ci, res);
                    break;
                }
            }

            return res;
        }

        /// <summary>
        /// Passes the URL and extension unchanged to GlobalBrowserInfo.MakeUrlLocal and returns its
        /// result.
        /// </summary>
        public string EnsureLocalUrlExtension(BrowserBase browser, EnsureLocalUrlExtensionParameters parameters) {
            return GlobalBrowserInfo.MakeUrlLocal(browser, parameters.Url, parameters.Extension);
        }

        /// <summary>
        /// Scans through WIA at A4 size and the requested DPI and returns the results as an array.
        /// The feeder choice comes from the remembered scan source. The source dialog appears when
        /// nothing is remembered or Shift is held, and a confirmed dialog stores the choice, or
        /// Unknown when Remember is off, so the dialog returns next time.
        /// </summary>
        public object Scan(BrowserBase browser, ScanParameters parameters) {
            bool useADF = Settings.Global.RememberScanSource == FormSelectScannerSource.ScanSources.AutomaticDocumentFeeder;
            if (Settings.Global.RememberScanSource == FormSelectScannerSource.ScanSources.Unknown ||
                Keyboard.IsKeyDown(Keys.ShiftKey)) {
                using (var fsse = new FormSelectScannerSource()) {
                    if (fsse.ShowDialog() == DialogResult.OK) {
                        Settings.Global.RememberScanSource = fsse.Remember ? fsse.SelectedScanSource : FormSelectScannerSource.ScanSources.Unknown;
                        useADF = fsse.SelectedScanSource == FormSelectScannerSource.ScanSources.AutomaticDocumentFeeder;
                    }
                }
            }

            // The other WiaWrapper.Scan flags are passed as false; useADF selects the document
            // feeder.
            var wrapper = new WiaWrapper();
            
            return wrapper.Scan(WiaWrapper.A4, false, parameters.Dpi, useADF, false).ToArray();
        }

        /// <summary>
        /// Opens a document in the shared Word instance for editing. It optionally saves the
        /// document as OutputFile, configures the add-in, moves the cursor to the start, maximizes
        /// and shows Word, and focuses the document. A null File throws; if Word cannot be started,
        /// an error box is shown.
        /// </summary>
        public void OpenWord(BrowserBase browser, OpenWordParameters parameters) {
            if (parameters.File == null) {
                throw new Exception("Error: file property is not set!");
            }


            if (Word.open()) {
                var doc = Word.document.open(parameters.File);

                if (parameters.OutputFile != null) {
                    Word.document.save(doc, parameters.OutputFile);
                }

                // The add-in is used when a definition or an upload URL is given. With
                // DefinitionXml it receives the variables XML and is switched to definition mode
                // with the upload URL; otherwise it is switched to upload mode. Errors here are
                // logged and the document still opens.
                if ((parameters.DefinitionXml != null) || (parameters.UploadUrl != null)) {
                    try {
                        // The add-in's automation object is reached through its COM Object
                        // property.
                        var addin = Word.getAddIn("PeldeRen Word Add-In");

                        if (addin != null) {
                            var addinObject = Com.getProperty(addin, "Object");
                            if (parameters.DefinitionXml != null) {
                                Com.invokeMethod(addinObject, "setVariablesXML", parameters.DefinitionXml.ToString());
                                Com.invokeMethod(addinObject, "setDefinitionMode", parameters.UploadUrl.ToString());
                            }
                            else {
                                Com.invokeMethod(addinObject, "setUploadMode", parameters.UploadUrl.ToString());
                            }
                        }
                        else {
                            Serilog.Log.Error("Error in setting definition: Error loading Add-In");
                        }
                    }
                    catch (Exception ex) {
                        Serilog.Log.Error("Error in setting definition: " + ex.Message);
                    }
                }

                Word.selection.moveToBegin();
                Word.window.maximize();
                Word.window.visible = true;
                Word.document.focus(doc);
                // Only the local COM reference is released; the document stays open in Word.
                Com.disposeObject(ref doc);

                // A period of -1 makes the timer fire once, 1000 ms later, on a thread-pool
                // thread.
                _timerFocusWord?.Dispose();
                _timerFocusWord = new System.Threading.Timer(FocusWord);
                _timerFocusWord.Change(1000, -1);
            }
            else {
                System.Windows.Forms.MessageBox.Show("Could not open Microsoft Word", "Error", MessageBoxButtons.OK, MessageBoxIcon.Hand);
            }
        }

        /// <summary>
        /// Asks the Word wrapper about an add-in by name and returns the wrapper's result. Returns
        /// -1 when no name is given or Word cannot be started. Afterwards Word is quit if it has no
        /// open documents and the wrapper is released, except when KeepWordOpen is set, or when
        /// KeepWordOpenIfFound is set and the result is 0.
        /// </summary>
        public int CheckWordAddIn(BrowserBase browser, CheckWordAddInParameters parameters) {
            int result = -1;

            if (parameters.Name == null) {
                return result;
            }

            if (!Word.open()) {
                return result;
            }

            Thread.Sleep(1000);
            result = Word.checkAddIn(parameters.Name);
            if (parameters.KeepWordOpenIfFound) {
                if (result == 0) {
                    return result;
                }

                if (Word.document.count == 0) {
                    Word.quit();
                }

                Word.release();
            }
            else if (!parameters.KeepWordOpen) {
                if (Word.document.count == 0) {
                    Word.quit();
                }
                Word.release();
            }
            return result;
        }

        /// <summary>
        /// One entry of the JSON array in PrintWordParameters.Urls. Format pdf sends the entry to
        /// PdfiumViewer; every other format goes to Word.
        /// </summary>
        class PrintUrl {
            public string Url    { get; set; }
            public string Printer { get; set; }
            public int    Print  { get; set; }
            public string Format { get; set; }
        }
        
        /// <summary>
        /// Print is the copy count. A non-empty Urls holds a JSON array of PrintUrl entries and
        /// makes background printing handle several files.
        /// </summary>
        public class PrintWordParameters {
            public string File       { get; set; }
            public int    Print      { get; set; }
            public string Printer    { get; set; }
            public bool   Collate    { get; set; }
            public bool   Background { get; set; }
            public string Urls       { get; set; }
        }

        /// <summary>
        /// Prints one file on a background thread through its own Word instance, created from the
        /// Word.Application ProgID. Nothing happens when Print is zero or less or when Word is not
        /// registered. An absolute URI is downloaded first through FormSaveExecuteFile and the
        /// downloaded path replaces File. Exceptions are logged, never shown.
        /// </summary>
        private static void PrintWordBackgroundSingle(BrowserBase browser, PrintWordParameters parameters) {
            try {
                if (parameters.Print <= 0) {
                    return;
                }
                var type = Type.GetTypeFromProgID("Word.Application");
                if (type == null) {
                    return;
                }

                if (Uri.TryCreate(parameters.File, UriKind.Absolute, out var v)) {
                    using (var fsef = new FormSaveExecuteFile(v)) {
                        fsef.autoDownloadMode = true;
                        if (fsef.ShowDialog() == DialogResult.OK) {
                            parameters.File = fsef.downloadedFile;
                        }
                    }
                }

                // A new Word instance is started here rather than using the shared Word wrapper.
                var obj  = Activator.CreateInstance(type);
                var doc  = Com.getProperty(obj, "Documents");
                // The positional arguments follow Word's Documents.Open order, with Missing.Value
                // wherever Word's default is kept.
                var file = Com.invokeMethod(doc, "Open", parameters.File, Missing.Value, false, Missing.Value, Missing.Value, Missing.Value, Missing.Value, Missing.Value, Missing.Value, Missing.Value, Missing.Value, true, Missing.Value, Missing.Value, Missing.Value, Missing.Value);
                Com.disposeObject(ref doc);
                // Word's printer is chosen through WordBasic.FilePrintSetup, called with the named
                // arguments Printer and DoNotSetAsSysDefault, which InvokeMember binds through the
                // names array.
                if (!string.IsNullOrEmpty(parameters.Printer)) {
                    try {
                        var parm  = new object[] { parameters.Printer, true };
                        var names = new[] { "Printer", "DoNotSetAsSysDefault" };
                        var word  = Com.getProperty(obj, "WordBasic");
                        word.GetType().InvokeMember("FilePrintSetup", BindingFlags.InvokeMethod, null, word, parm, null, null, names);
                        Com.disposeObject(ref word);
                    }
                    catch (Exception ex) {
                        Serilog.Log.Error("Er is een probleem met het zetten van de printer in Microsoft Word\n\nMelding: {msg}", ex.Message);
                        return;
                    }
                }

                try {
                    // PrintOut gets false as its first argument, the copy count as the eighth and
                    // the collate flag as the twelfth. The loop then polls
                    // BackgroundPrintingStatus every 100 ms until it is zero, and only then is the
                    // document closed.
                    Com.invokeMethod(obj, "PrintOut", false, Missing.Value, Missing.Value, Missing.Value, Missing.Value, Missing.Value, Missing.Value, parameters.Print, Missing.Value, Missing.Value, Missing.Value, parameters.Collate, Missing.Value, Missing.Value, Missing.Value, Missing.Value, Missing.Value, Missing.Value, Missing.Value);
                    while ((int)Com.getProperty(obj, "BackgroundPrintingStatus") > 0) {
                        Thread.Sleep(100);
                    }
                }
                catch (Exception ex) {
                    Serilog.Log.Error("Er is een probleem met het printer van een Microsoft Word-document\n\nMelding: {msg}", ex.Message);
                    return;
                }

                // Saved is set to true so Close does not prompt. The document is closed and
                // released, Word is told to quit, and there is a 500 ms pause before the last COM
                // reference is released.
                Com.setProperty(file, "Saved", true);
                Com.invokeMethod(file, "Close", Missing.Value, Missing.Value, Missing.Value);
                Com.disposeObject(ref file);
                Com.invokeMethod(obj, "Quit", Missing.Value, Missing.Value, Missing.Value);
                Thread.Sleep(500);
                Com.disposeObject(ref obj);
            }
            catch (Exception e) {
                Serilog.Log.Error(e.Message);
            }
        }

        /// <summary>
        /// Prints a list of files on a background thread: first every non-PDF entry through one
        /// Word instance, then every PDF entry through PdfiumViewer, whatever the order in the
        /// list. Each entry overwrites parameters.File and Print, but its Printer replaces
        /// parameters.Printer only when set. An entry without a printer therefore uses the last one
        /// named before it, or the caller's: entries A on P1 and then B with none both print on P1.
        /// </summary>
        private static void PrintWordBackgroundMulti(BrowserBase browser, PrintWordParameters parameters, PrintUrl[] urls) {
            try {
                // Word is started only when at least one entry is not a PDF; a list of PDFs goes
                // straight to the PdfiumViewer loop.
                if (urls.Any(x => String.Compare(x.Format, "pdf", StringComparison.OrdinalIgnoreCase) != 0)) {
                    Serilog.Log.Information("PrintWordBackgroundMulti heeft Word nodig");
                    var type = Type.GetTypeFromProgID("Word.Application");
                    if (type == null) {
                        return;
                    }

                    var obj  = Activator.CreateInstance(type);
                    foreach (var url in urls.Where(x => String.Compare(x.Format, "pdf", StringComparison.OrdinalIgnoreCase) != 0)) {
                        var doc  = Com.getProperty(obj, "Documents");
                        parameters.File = url.Url;
                        parameters.Print = url.Print;
                        if (!string.IsNullOrEmpty(url.Printer)) {
                            parameters.Printer = url.Printer;
                        }
                        // Only values beginning with http, in any case, are downloaded first.
                        // Other values are opened as local paths.
                        if (Uri.TryCreate(parameters.File, UriKind.RelativeOrAbsolute, out var v) && parameters.File.ToLower().StartsWith("http")) {
                            using (var fsef = new FormSaveExecuteFile(v)) {
                                fsef.autoDownloadMode = true;
                                if (fsef.ShowDialog() == DialogResult.OK) {
                                    parameters.File = fsef.downloadedFile;
                                }
                            }
                        }

                        var file = Com.invokeMethod(doc, "Open", parameters.File, Missing.Value, false, Missing.Value, Missing.Value, Missing.Value, Missing.Value, Missing.Value, Missing.Value, Missing.Value, Missing.Value, true, Missing.Value, Missing.Value, Missing.Value, Missing.Value);
                        Com.disposeObject(ref doc);
                        if (!string.IsNullOrEmpty(parameters.Printer)) {
                            try {
                                var parm  = new object[] { parameters.Printer, true };
                                var names = new[] { "Printer", "DoNotSetAsSysDefault" };
                                var word  = Com.getProperty(obj, "WordBasic");
                                word.GetType().InvokeMember("FilePrintSetup", BindingFlags.InvokeMethod, null, word, parm, null, null, names);
                                Com.disposeObject(ref word);
                            }
                            catch (Exception ex) {
                                Serilog.Log.Error("Er is een probleem met het zetten van de printer in Microsoft Word\n\nMelding: {msg}", ex.Message);
                                // A printer failure returns from the whole method, so later
                                // entries, PDFs included, are not printed.
                                return;
                            }
                        }

                        try {
                            Com.invokeMethod(obj, "PrintOut", false, Missing.Value, Missing.Value, Missing.Value, Missing.Value, Missing.Value, Missing.Value, parameters.Print, Missing.Value, Missing.Value, Missing.Value, parameters.Collate, Missing.Value, Missing.Value, Missing.Value, Missing.Value, Missing.Value, Missing.Value, Missing.Value);
                            while ((int)Com.getProperty(obj, "BackgroundPrintingStatus") > 0) {
                                Thread.Sleep(100);
                            }
                        }
                        catch (Exception ex) {
                            Serilog.Log.Error("Er is een probleem met het printer van een Microsoft Word-document\n\nMelding: {msg}", ex.Message);
                            return;
                        }

                        Com.setProperty(file, "Saved", true);
                        Com.invokeMethod(file, "Close", Missing.Value, Missing.Value, Missing.Value);
                        Com.disposeObject(ref file);
                        // Word stays open between entries and is quit once, after the last
                        // document.
                        Thread.Sleep(500);
                    }

                    Com.invokeMethod(obj, "Quit", Missing.Value, Missing.Value, Missing.Value);
                    Thread.Sleep(500);
                    Com.disposeObject(ref obj);
                }

                {
                    // PDF, also after the Word documents of a mixed list
                    foreach (var url in urls.Where(x => String.Compare(x.Format, "pdf", StringComparison.OrdinalIgnoreCase) == 0)) {
                        parameters.File = url.Url;
                        parameters.Print = url.Print;
                        if (!string.IsNullOrEmpty(url.Printer)) {
                            parameters.Printer = url.Printer;
                        }

                        // Copies is cast to short, as PrinterSettings requires. Margins are zero
                        // and each page is placed with AdjustForMargin.
                        var printerSettings = new PrinterSettings() { PrinterName = parameters.Printer, Copies = (short) parameters.Print };
                        var pageSettings    = new PageSettings(printerSettings) { Margins = new Margins(0, 0, 0, 0) };
                        if (Uri.TryCreate(parameters.File, UriKind.RelativeOrAbsolute, out var v) && parameters.File.ToLower().StartsWith("http")) {
                            using (var fsef = new FormSaveExecuteFile(v)) {
                                fsef.autoDownloadMode = true;
                                if (fsef.ShowDialog() == DialogResult.OK) {
                                    parameters.File = fsef.downloadedFile;
                                }
                            }
                        }

                        using (var document = PdfiumViewer.PdfDocument.Load(parameters.File)) {
                            browser.LogInformation("Print pdf file {0}", parameters.File);
                            using (var printDocument = document.CreatePrintDocument(PdfiumViewer.PdfPrintMode.AdjustForMargin)) {
                                printDocument.PrinterSettings       = printerSettings;
                                printDocument.DefaultPageSettings   = pageSettings;
                                // StandardPrintController prints without a status dialog.
                                printDocument.PrintController       = new StandardPrintController();
                                printDocument.Print();
                            }
                        }
                    }
                }
            }
            catch (Exception e) {
                Serilog.Log.Error(e.Message);
            }
        }

        /// <summary>
        /// Dispatches background printing. A missing Urls, or an empty JSON array, prints the
        /// single File; otherwise the list is printed.
        /// </summary>
        private static void PrintWordBackground(BrowserBase browser, PrintWordParameters parameters) {
            if (String.IsNullOrEmpty(parameters.Urls)) {
                PrintWordBackgroundSingle(browser, parameters);
                return;
            }

            var urls = JsonConvert.DeserializeObject<PrintUrl[]>(parameters.Urls);
            if (urls.Length == 0) {
                PrintWordBackgroundSingle(browser, parameters);
                return;
            }

            PrintWordBackgroundMulti(browser, parameters, urls);

            return;
        }

        /// <summary>
        /// With Background set, printing runs on a new thread and the call returns at once; errors
        /// there are only logged. Otherwise it prints through the shared Word wrapper in the same
        /// steps as PrintExcel: download an http file, open it, select the printer, print the
        /// copies with collation, mark it saved, close it, and quit Word when no documents remain.
        /// Failures show an error box that includes the exception message.
        /// </summary>
        public void PrintWord(BrowserBase browser, PrintWordParameters parameters) {
            browser.LogInformation("Print Word, printer: {0}", parameters.Printer);

            if (parameters.Background) {
                // A new Thread is a foreground thread, so the process stays alive until the print
                // finishes.
                var thread = new Thread(() => { PrintWordBackground(browser, parameters); });
                thread.Start();
                return;
            }

            if (Word.open()) {
                if (Uri.TryCreate(parameters.File, UriKind.RelativeOrAbsolute, out var v) && parameters.File.ToLower().StartsWith("http")) {
                    // DownloadFile is called on a fresh instance. Its dictionary has ok and, on
                    // success, downloadedFile, which replaces the URL as the file to open. A
                    // cancelled download leaves File as the URL.
                    var d = new SharedBrowserObjectMethods();
                    var r = (Dictionary<string, object>)d.DownloadFile(browser, new DownloadToTempParameters { Url = v.ToString() });
                    if (r != null && (bool)r["ok"]) {
                        parameters.File = r["downloadedFile"].ToString();
                    }
                }

                var doc = Word.document.open(parameters.File);

                if (doc != null) {
                    if (parameters.Print > 0) {
                        if (parameters.Printer?.Length > 0) {
                            try {
                                Word.setPrinter(parameters.Printer);
                            }
                            catch (Exception ex) {
                                System.Windows.Forms.MessageBox.Show("Er is een probleem met het zetten van de printer in Microsoft Word\n\nMelding: " + ex.Message, "PeldeRen", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                                return;
                            }
                        }

                        try {
                            Word.print(parameters.Print, parameters.Collate);
                        }
                        catch (Exception ex) {
                            System.Windows.Forms.MessageBox.Show("Er is een probleem met het printer van een Microsoft Word-document\n\nMelding: " + ex.Message, "PeldeRen", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                            return;
                        }
                    }

                    try {
                        Word.document.setSaved(doc, true);
                    }
                    catch (Exception ex) {
                        System.Windows.Forms.MessageBox.Show("Er is een probleem met het zetten van de saved state in een Microsoft Word-document\n\nMelding: " + ex.Message, "PeldeRen", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                        return;
                    }

                    try {
                        Word.document.close(doc);
                        Com.disposeObject(ref doc);
                    }
                    catch { }

                    try {
                        if (Word.document.count == 0) {
                            Word.quit();
                        }
                    }
                    catch { }
                }
                else {
                    System.Windows.Forms.MessageBox.Show("Er is een probleem met het openen van Microsoft Word-document", "PeldeRen", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                    return;
                }
            }
            else {
                System.Windows.Forms.MessageBox.Show("Er is een probleem met het openen van Microsoft Word", "PeldeRen", MessageBoxButtons.OK, MessageBoxIcon.Hand);
            }
        }

        /// <summary>
        /// Timer callback armed by OpenWord. It runs on a thread-pool thread and only focuses the
        /// Word window.
        /// </summary>
        private static void FocusWord(object data) {
            Word.window.focus();
        }

        public class PrintFileParameters {
            public string FileName    { get; set; }
            public string PrinterName { get; set; }
        } 
        
        /// <summary>
        /// Builds PrinterSettings for the named printer and opens that printer's driver properties
        /// dialog, owned by the calling window.
        /// </summary>
        public void ShowPrinterProperties(BrowserBase browser, PrinterParameters parameters) {
            var    printer = new PrinterSettings() { PrinterName = parameters.PrinterName };

            OpenPrinterPropertiesDialog(browser, printer);
        }

        /// <summary>
        /// Sets the system default printer through winspool; the Boolean result is not returned.
        /// </summary>
        public void SetDefaultPrinter(BrowserBase browser, PrinterParameters parameters) {
            MyPrinters.SetDefaultPrinter(parameters.PrinterName);
        }

        /// <summary>
        /// Prints a file on the named printer, or on the current default printer when no name is
        /// given. The extensions .png, .jpg, .jpeg and .bmp, in any case, go to PrintImage. Any
        /// other file goes to the shell's printto verb with the quoted printer name as the
        /// argument. The result has ok and errorMessage, and afterwards the printer that was
        /// default at the start is set as default again.
        /// </summary>
        public object PrintFile(BrowserBase browser, PrintFileParameters parameters) {
            browser.LogInformation("Print file {0}, printer: {1}", parameters.FileName, parameters.PrinterName);

            // save current printer
            var printer = new PrinterSettings();
            // A new PrinterSettings starts on the default printer, so its name is the default at
            // the time of the call.
            var currentPrinterName = printer.PrinterName;

            var d = new Dictionary<string, object>();

            if (String.IsNullOrEmpty(parameters.PrinterName)) {
                parameters.PrinterName = currentPrinterName;
            }

            var imageExtensions = new List<string> { ".png", ".jpg", ".jpeg", ".bmp" };
            if (imageExtensions.Contains(Path.GetExtension(parameters.FileName)?.ToLower())) {
                PrintImage(browser, new PrintImageParameters {
                    File = parameters.FileName,
                    PrinterName = parameters.PrinterName
                });
                d["ok"] = true;
                return d;
            }

            using (var p = new Process()) {
                p.StartInfo.FileName        = parameters.FileName;
                p.StartInfo.UseShellExecute = true;
                p.StartInfo.Verb            = "printto";
                p.StartInfo.CreateNoWindow  = true;
                p.StartInfo.WindowStyle     = ProcessWindowStyle.Hidden;
                p.StartInfo.Arguments       = "\"" + parameters.PrinterName + "\" ";
                p.StartInfo.WorkingDirectory = Path.GetDirectoryName(parameters.FileName);
                
                try {
                    p.Start();
                    d["ok"]           = true;
                    d["errorMessage"] = "Geen programma geinstalleerd voor het afdrukken van bestand: " + parameters.FileName;
                    // WaitForExit(2000) only limits the wait; a slower print program keeps running
                    // after the call returns.
                    p.WaitForExit(2000);
                }
                catch (Exception) {
                    // Start throws when no application handles printto for this file type, and the
                    // result then reports failure.
                    d["ok"]           = false;
                    d["errorMessage"] = "Geen programma geinstalleerd voor het afdrukken van bestand: " + parameters.FileName;
                }
            }

            // restore printer
            SetDefaultPrinter(browser, new PrinterParameters() { PrinterName = currentPrinterName });

            return d;
        }

        /// <summary>
        /// Queries the WMI Win32_Printer class for the printer whose name matches without regard to
        /// case. Returns its network flag, description, port, status codes, offline flag and
        /// location. Returns null when no printer matches or when the query or a cast throws,
        /// because found is set only after every field has been read.
        /// </summary>
        public object GetPrinterInfo(BrowserBase browser, PrinterParameters parameters) {
            var d = new Dictionary<string, object>();

            var found = false;

            try {
                using (var searcher = new ManagementObjectSearcher("SELECT * FROM Win32_Printer")) {
                    foreach (var printer in searcher.Get()) {
                        var name = printer["Name"].ToString();
                        if (String.Compare(name, parameters.PrinterName, StringComparison.OrdinalIgnoreCase) == 0) {
                            d["network"]               = (bool)printer["Network"];
                            d["description"]           = (string)printer["Description"];
                            d["portName"]              = (string)printer["PortName"];
                            d["extendedPrinterStatus"] = System.Convert.ToInt32((ushort)printer["ExtendedPrinterStatus"]);
                            d["detectedErrorState"]    = System.Convert.ToInt32((ushort)printer["DetectedErrorState"]);
                            d["workOffline"]           = (bool)printer["WorkOffline"];
                            // WMI can give a null Location, which is returned as an empty string.
                            if (printer["Location"] == null) {
                                d["location"] = "";
                            }
                            else {
                                d["location"] = (string)printer["Location"];
                            }
                            found = true;
                            break;
                        }
                    }
                }
            }
            catch (Exception) {
            }

            if (!found) {
                return null;
            }

            return d;
        }

        /// <summary>
        /// Shows the driver's document properties dialog through DocumentProperties. The DEVMODE
        /// handle from the settings is locked to get a pointer. The first call, with mode 0,
        /// returns the size needed, and the second call gets a buffer of that size as output. The
        /// buffer is then applied to the printer and page settings, and both the buffer and the
        /// DEVMODE handle are freed.
        /// </summary>
        private static void OpenPrinterPropertiesDialog(BrowserBase browser, PrinterSettings printerSettings) {

            IntPtr hDevMode = printerSettings.GetHdevmode(printerSettings.DefaultPageSettings);

            IntPtr pDevMode = GlobalLock(hDevMode);

            int sizeNeeded = DocumentProperties(browser.Handle, IntPtr.Zero, printerSettings.PrinterName, pDevMode, ref pDevMode, 0);
            IntPtr devModeData = Marshal.AllocHGlobal(sizeNeeded);

            DocumentProperties(browser.Handle, IntPtr.Zero, printerSettings.PrinterName, devModeData, ref pDevMode, 14);

            GlobalUnlock(hDevMode);

            printerSettings.SetHdevmode(devModeData);
            printerSettings.DefaultPageSettings.SetHdevmode(devModeData);
            GlobalFree(hDevMode);
            Marshal.FreeHGlobal(devModeData);
        }

        /// <summary>
        /// Prints one image scaled to the page bounds with its aspect ratio kept, anchored at the
        /// page's top-left corner. Without a printer name, the print dialog is shown and printing
        /// happens only on OK; with a name, the image prints straight to that printer.
        /// </summary>
        public void PrintImage(BrowserBase browser, PrintImageParameters parameters) {
            browser.LogInformation("Print image: {0}", parameters.File);
            var pd = new PrintDocument();
            pd.PrintPage += new PrintPageEventHandler((o, args) => {
                // The file is opened for each page event and released as soon as the page is
                // drawn.
                using (var bitmap = new Bitmap(parameters.File)) {
                    var r = args.PageBounds;
                    // An image wider than the page keeps the page width and gets a smaller height;
                    // a taller one keeps the page height. For example, a 2000x1000 image on an
                    // 850x1100 page has a ratio of 2.0 against 0.77, so the height becomes
                    // 1000/2000*850 = 425 and the image is drawn at 850x425.
                    if ((double)bitmap.Width / bitmap.Height > (double)r.Width / r.Height) {
                        r.Height = (int)((double)bitmap.Height / bitmap.Width * r.Width);
                    }
                    else {
                        r.Width = (int)((double)bitmap.Width / bitmap.Height * r.Height);
                    }

                    args.Graphics.DrawImage(bitmap, r);
                }
            });

            if (string.IsNullOrEmpty(parameters.PrinterName)) {
                using (var printDialog = new PrintDialog { Document = pd, UseEXDialog = true }) {
                    if (printDialog.ShowDialog() == DialogResult.OK) {
                        pd.Print();
                    }
                }
            }
            else {
                pd.PrinterSettings.PrinterName = parameters.PrinterName;
                pd.Print();
            }
        }

        /// <summary>
        /// Copies defaults to 1. When DownloadPdfList is set, it is a URL relative to the page that
        /// returns an XML list of base64 PDFs, and it takes precedence over File.
        /// </summary>
        public class PrintPdfParameters {
            public string File            { get; set; }
            public short  Copies          { get; set; } = 1;
            public string PaperName       { get; set; }
            public string PrinterName     { get; set; }
            public string DownloadPdfList { get; set; }
        }

        /// <summary>
        /// Prints PDFs through PdfiumViewer on the named printer, or the default one, with zero
        /// margins, the requested copies, and the paper named PaperName when the printer offers it.
        /// Any exception is logged as fatal rather than shown or thrown.
        /// </summary>
        public void PrintPdf(BrowserBase browser, PrintPdfParameters parameters) {
            try {
                var printerSettings = new PrinterSettings { Copies = parameters.Copies };

                if (!string.IsNullOrEmpty(parameters.PrinterName)) {
                    printerSettings.PrinterName = parameters.PrinterName;
                }

                browser.LogInformation("Print PDF {0}, printer: {1}", parameters.DownloadPdfList ?? parameters.File, printerSettings.PrinterName);

                var pageSettings = new PageSettings(printerSettings) { Margins = new Margins(0, 0, 0, 0) };
                // Paper names are compared exactly. Without a match, the page settings keep their
                // default paper.
                foreach (PaperSize paperSize in printerSettings.PaperSizes) {
                    if (paperSize.PaperName == parameters.PaperName) {
                        pageSettings.PaperSize = paperSize;
                        break;
                    }
                }

                // List mode downloads the XML to a temp file and decodes the text of each
                // /pdf-list/pdf element from base64 into its own temp PDF. Each PDF is printed and
                // then deleted, and a print error is logged before the loop moves on to the next
                // file. The list file is deleted at the end.
                if (!string.IsNullOrEmpty(parameters.DownloadPdfList)) {
                    browser.LogInformation("Downloading pdf list from {0}", parameters.DownloadPdfList);
                    var uri       = new Uri(browser.GetUrl(), parameters.DownloadPdfList);
                    var webClient = new WebClient();
                    var tempFile  = Path.GetTempFileName();
                    webClient.DownloadFile(uri, tempFile);

                    var doc = new XmlDocument();
                    doc.Load(tempFile);
                    var nodeList = doc.SelectNodes("/pdf-list/pdf");
                    if (nodeList.Count > 0) {
                        foreach (XmlElement element in nodeList) {
                            var tempPdf = Path.GetTempFileName();
                            File.WriteAllBytes(tempPdf, System.Convert.FromBase64String(element.InnerText));
                            try {
                                using (var document = PdfiumViewer.PdfDocument.Load(tempPdf)) {
                                    browser.LogInformation("Print pdf file {0}", tempPdf);
                                    using (var printDocument = document.CreatePrintDocument(PdfiumViewer.PdfPrintMode.AdjustForMargin)) {
                                        printDocument.PrinterSettings       = printerSettings;
                                        printDocument.DefaultPageSettings   = pageSettings;
                                        printDocument.PrintController       = new StandardPrintController();
                                        printDocument.Print();
                                    }
                                }
                            }
                            catch (Exception ex) {
                                browser.LogFatal("Error printing pdf: {0}", ex.ToString());
                            }

                            browser.LogVerbose("Deling file {0}", tempPdf);
                            File.Delete(tempPdf);
                        }
                    }

                    browser.LogVerbose("Deling temp file {0}", tempFile);
                    File.Delete(tempFile);
                }
                else {
                    // A File that parses as an absolute URI is downloaded through
                    // FormSaveExecuteFile first; any other value is loaded as a local path.
                    if (Uri.TryCreate(parameters.File, UriKind.Absolute, out var v)) {
                        using (var fsef = new FormSaveExecuteFile(v)) {
                            fsef.autoDownloadMode = true;
                            if (fsef.ShowDialog() == DialogResult.OK) {
                                parameters.File = fsef.downloadedFile;
                            }
                        }
                    }
                    browser.LogInformation("Print pdf file {0}", parameters.File);
                    using (var document = PdfiumViewer.PdfDocument.Load(parameters.File)) {
                        using (var printDocument = document.CreatePrintDocument(PdfiumViewer.PdfPrintMode.AdjustForMargin)) {
                            printDocument.PrinterSettings       = printerSettings;
                            printDocument.DefaultPageSettings   = pageSettings;
                            printDocument.PrintController       = new StandardPrintController();
                            printDocument.Print();
                        }
                    }
                }
            }
            catch (Exception ex) {
                browser.LogFatal("Error printing pdf: {0}", ex.ToString());
            }
        }

        /// <summary>
        /// Returns ok, the installed printer names sorted with the default string comparer, and an
        /// empty errorMessage. If an exception occurs, it returns ok false, printers null and the
        /// exception's message.
        /// </summary>
        public object GetPrinterList(BrowserBase browser) {
            var d = new Dictionary<string, object>();
            try {
                string[] prnList = new string[PrinterSettings.InstalledPrinters.Count];
                var      i       = 0;
                foreach (var x in PrinterSettings.InstalledPrinters) {
                    prnList[i] = x.ToString();
                    i++;
                }

                d["ok"]       = true;
                d["printers"] = prnList.OrderBy(x => x).ToArray();
                d["errorMessage"] = "";
            }
            catch (Exception e) {
                d["ok"]       = false;
                d["printers"] = null;
                d["errorMessage"] = e.Message;
            }

            return d;
        }

        /// <summary>
        /// A new PrinterSettings reports the default printer's name; an exception gives null.
        /// </summary>
        public string GetCurrentPrinter(BrowserBase browser) {
            try {
                var printer = new PrinterSettings();
                return printer.PrinterName;
            }
            catch (Exception) {
                return null;
            }
        }

        /// <summary>
        /// PaperKind is compared with each available size's Kind as an int. Width and Height define
        /// a custom paper when PaperKind is absent or the printer has no such size. FileList is a
        /// URL relative to the page.
        /// </summary>
        public class PrintImageLabelParameters {
            public string PrinterName    { get; set; }
            public int    Width          { get; set; }
            public int    Height         { get; set; }
            public int?   PaperKind      { get; set; }
            public string File           { get; set; }
            public string FileList       { get; set; }
        }

        /// <summary>
        /// Downloads an XML list from FileList, decodes each /files/file element from base64 into a
        /// temp image and prints it on PrinterName, stretched over the whole page. Without FileList
        /// the call only logs. The paper is the printer's size whose Kind matches PaperKind,
        /// otherwise a custom Width by Height, which PaperSize measures in hundredths of an inch.
        /// </summary>
        public void PrintImageLabel(BrowserBase browser, PrintImageLabelParameters parameters) {
            browser.LogInformation("Print image label, printer: {0}", parameters.PrinterName);

            if (!string.IsNullOrEmpty(parameters.FileList)) {
                browser.LogInformation("Downloading pdf list from {0}", parameters.FileList);
                var uri       = new Uri(browser.GetUrl(), parameters.FileList);
                var webClient = new WebClient();
                var tempFile  = Path.GetTempFileName();
                webClient.DownloadFile(uri, tempFile);

                var doc = new XmlDocument();
                doc.Load(tempFile);
                var nodeList = doc.SelectNodes("/files/file");
                if (nodeList.Count > 0) {
                    foreach (XmlElement element in nodeList) {
                        var tempImage = Path.GetTempFileName();
                        File.WriteAllBytes(tempImage, System.Convert.FromBase64String(element.InnerText));
                        using (var printDocument = new PrintDocument()) {
                            printDocument.PrinterSettings.PrinterName = parameters.PrinterName;

                            PaperSize paperSize = null;
                            if (parameters.PaperKind.HasValue) {
                                paperSize = printDocument.PrinterSettings.PaperSizes.Cast<PaperSize>().FirstOrDefault(size => (int)size.Kind == parameters.PaperKind.Value);
                            }

                            printDocument.DefaultPageSettings.PaperSize = paperSize ?? new PaperSize("Custom", parameters.Width, parameters.Height);
                            // High printer resolution is requested for every label.
                            printDocument.DefaultPageSettings.PrinterResolution = new PrinterResolution { Kind = PrinterResolutionKind.High };
                            printDocument.PrintPage += new PrintPageEventHandler((object o, PrintPageEventArgs e) => {
                                // The image is read from the temp file while the page prints, so
                                // the file is deleted only after Print returns.
                                using (var stream = new FileStream(tempImage, FileMode.Open)) {
                                    using (var image = Image.FromStream(stream)) {
                                        e.Graphics.DrawImage(image, e.PageBounds);
                                    }
                                }
                            });

                            printDocument.Print();
                        }

                        browser.LogVerbose("Deleting file {0}", tempImage);
                        File.Delete(tempImage);
                    }
                }

                browser.LogVerbose("Deling temp file {0}", tempFile);
                File.Delete(tempFile);
            }
        }

        /// <summary>
        /// Creates the application's key under HKEY_CURRENT_USER if it is missing and returns the
        /// key's full name as text.
        /// </summary>
        public string GetRegistryRootCurrentUser(BrowserBase browser) {
            using (var root = Registry.CurrentUser.CreateSubKey("Software\\PeldeRen")) {
                return root?.ToString();
            }
        }

        public class RegistryKeyParameters {
            public string Key { get; set; }
        }

        /// <summary>
        /// RegistryKeyParse splits the path, and ToString joins SubKey and the last segment again,
        /// so the whole path is opened as a key. Returns false for an unknown root, where RegKey is
        /// null.
        /// </summary>
        public bool GetRegistryKeyExists(BrowserBase browser, RegistryKeyParameters parameters) {
            var k = new RegistryKeyParse(parameters.Key);
            using (var key = k.RegKey?.OpenSubKey(k.ToString())) {
                return key != null;
            }
        }

        /// <summary>
        /// Opens the whole path as a key, as GetRegistryKeyExists does, and returns its subkey
        /// names, or null when the key or the root is missing.
        /// </summary>
        public object GetRegistrySubkeys(BrowserBase browser, RegistryKeyParameters parameters) {
            var k = new RegistryKeyParse(parameters.Key);
            using (var reg = k.RegKey?.OpenSubKey(k.ToString())) {
                if (reg == null) {
                    return null;
                }

                return reg.GetSubKeyNames();
            }
        }

        /// <summary>
        /// Here the last path segment is the value name and the rest is the key, so
        /// HKCU\Software\App\Colour reads the value Colour from HKCU\Software\App. A missing key, a
        /// missing value or an unknown root returns null. Array values, such as multi-string or
        /// binary data, are wrapped through the JScript Array constructor before being returned.
        /// </summary>
        public object GetRegistryValue(BrowserBase browser, RegistryKeyParameters parameters) {
            var key = new RegistryKeyParse(parameters.Key);
            object v;
            using (var subKey = key.RegKey?.OpenSubKey(key.SubKey)) {
                v = subKey?.GetValue(key.KeyName);
            }
            if (v == null) {
                return null;
            }

            if (!v.GetType().IsArray)
                return v;
            else
                return Microsoft.JScript.GlobalObject.Array.CreateInstance(new object[1] { v });
        }

        public class RegistryKeyValueParameters {
            public string Key   { get; set; }
            public object Value { get; set; }
        }

        /// <summary>
        /// Writes the value named by the last path segment, creating the key path if needed. An
        /// unknown root does nothing. The registry kind follows from the .NET type of the value.
        /// </summary>
        public void SetRegistryValue(BrowserBase browser, RegistryKeyValueParameters parameters) {
            var key = new RegistryKeyParse(parameters.Key);
            if (key.RegKey == null) {
                return;
            }

            using (var subKey = key.RegKey.CreateSubKey(key.SubKey)) {
                subKey?.SetValue(key.KeyName, parameters.Value);
            }
        }

        /// <summary>
        /// Splits a registry path into a root hive, a key path and a final segment. Forward slashes
        /// become backslashes and doubled backslashes are collapsed in one pass. Only
        /// HKEY_CURRENT_USER/HKCU and HKEY_LOCAL_MACHINE/HKLM are recognised, in any case; for any
        /// other first segment RegKey stays null, KeyName stays empty and SubKey holds the whole
        /// path. For example, HKCU/Software/App/Size gives CurrentUser, SubKey Software\App and
        /// KeyName Size.
        /// </summary>
        private class RegistryKeyParse {
            public readonly RegistryKey RegKey;
            public readonly string      KeyName = "";
            public readonly string      SubKey;

            public override string ToString() {
                return SubKey + "\\" + KeyName;
            }

            public RegistryKeyParse(string szRegistryKey) {
                this.SubKey = szRegistryKey.Replace('/', '\\');
                // Replace makes a single pass, so a run of three or four backslashes ends up as
                // two.
                this.SubKey = this.SubKey.Replace("\\\\", "\\");
                var szKeys = this.SubKey.Split('\\');
                if (szKeys.Length > 0) {
                    switch (szKeys[0].ToUpper()) {
                        case "HKEY_CURRENT_USER":
                        case "HKCU":
                            // Substring drops the root name and the separator after it.
                            this.SubKey = this.SubKey.Substring(szKeys[0].Length + 1);
                            this.RegKey = Registry.CurrentUser;
                            break;

                        case "HKEY_LOCAL_MACHINE":
                        case "HKLM":
                            this.SubKey = this.SubKey.Substring(szKeys[0].Length + 1);
                            this.RegKey = Registry.LocalMachine;
                            break;
                    }
                }

                // KeyName is the last segment, and SubKey loses that segment together with the
                // backslash before it.
                if (this.RegKey != null) {
                    this.KeyName = szKeys[szKeys.Length - 1];
                    this.SubKey = this.SubKey.Substring(0, this.SubKey.Length - this.KeyName.Length - 1);
                }
            }
        }

        public class DirectoryParameters {
            public string Directory { get; set; }
        }

        public bool DirectoryExists(BrowserBase browser, DirectoryParameters parameters) {
            return FileSystem.directoryExists(parameters.Directory);
        }

        public class FileParameters {
            public string File { get; set; }
        }

        public bool FileExists(BrowserBase browser, FileParameters parameters) {
            return FileSystem.fileExists(parameters.File);
        }

        public void CreateDirectory(BrowserBase browser, DirectoryParameters parameters) {
            FileSystem.createDirectory(parameters.Directory);
        }

        /// <summary>
        /// The parameters are not used; the path of a new temp directory is returned.
        /// </summary>
        public string CreateTempDirectory(BrowserBase browser, FileParameters parameters) {
            return FileSystem.createTempDirectory();
        }

        public void DeleteFile(BrowserBase browser, FileParameters parameters) {
            FileSystem.deleteFile(parameters.File);
        }

        public class MoveFileParameters {
            public string From    { get; set; }
            public string To      { get; set; }
            public bool   Replace { get; set; }
        }

        public void MoveFile(BrowserBase browser, MoveFileParameters parameters) {
            FileSystem.moveFile(parameters.From, parameters.To, parameters.Replace);
        }

        /// <summary>
        /// Calls File.Copy directly. An existing target is overwritten only when Replace is true;
        /// otherwise the copy throws.
        /// </summary>
        public void CopyFile(BrowserBase browser, MoveFileParameters parameters) {
            File.Copy(parameters.From, parameters.To, parameters.Replace);
        }

        /// <summary>
        /// Copies into a temp path that FileSystem derives from the file name, and returns that
        /// path.
        /// </summary>
        public string CopyFileToTemp(BrowserBase browser, FileParameters parameters) {
            var tempFile = FileSystem.getTempFileUsingFilename(parameters.File);
            FileSystem.copyFile(parameters.File, tempFile);
            return tempFile;
        }

        public class WriteFileParameters {
            public string Path { get; set; }
            public string Data { get; set; }
        }

        /// <summary>
        /// A StreamWriter built from a path alone replaces any existing file and writes UTF-8.
        /// </summary>
        public void WriteFile(BrowserBase browser, WriteFileParameters parameters) {
            using (var outfile = new StreamWriter(parameters.Path)) {
                outfile.Write(parameters.Data);
                outfile.Close();
            }
        }

        public class WaitForFileLockReleaseParameters {
            public string File     { get; set; }
            public int    TimeInMs { get; set; }
        }

        /// <summary>
        /// Polls every 100 ms for exclusive read access until TimeInMs has passed. Returns true on
        /// the first open that succeeds and false on timeout, so 1000 ms allows about ten attempts.
        /// A timeout of 0 or less returns false without trying. Any open error, a missing file
        /// included, counts as still locked.
        /// </summary>
        public bool WaitForFileLockRelease(BrowserBase browser, WaitForFileLockReleaseParameters parameters) {
            var timeout = DateTime.Now.AddMilliseconds(parameters.TimeInMs);
            while (DateTime.Now < timeout) {
                try {
                    using (var fs = File.Open(parameters.File, FileMode.Open, FileAccess.Read, FileShare.None)) {
                        fs.Close();
                        return true;
                    }
                }
                catch (Exception) {
                    Thread.Sleep(100);
                    continue;
                }
            }

            return false;
        }

        public class OpenFileParameters {
            public string Url { get; set; }
        }

        /// <summary>
        /// Shows the download form for a URL resolved against the page, with both the save and open
        /// buttons hidden, and returns whether it ended with OK.
        /// </summary>
        public bool OpenFile(BrowserBase browser, OpenFileParameters parameters) {
            using (var form = new FormSaveExecuteFile(new Uri(browser.GetUrl(), parameters.Url))) {
                form.hideSaveButton = true;
                form.hideOpenButton = true;
                return form.ShowDialog() == DialogResult.OK;
            }
        }

        /// <summary>
        /// Sets GlobalBrowserInfo.Quiting before Application.Exit starts closing the forms.
        /// </summary>
        public void Quit(BrowserBase browser) {
            GlobalBrowserInfo.Quiting = true;
            Application.Exit();
        }

        public class PlaySoundParameters {
            public string Url { get; set; }
        }

        /// <summary>
        /// The URL is made local on the calling thread. Playback then starts on a new thread.
        /// </summary>
        public void PlaySound(BrowserBase browser, PlaySoundParameters parameters) {
            var filename = GlobalBrowserInfo.MakeUrlLocal(browser, parameters.Url, null);
            var thread   = new Thread(PlaySoundThread);
            thread.Start(filename);
        }

        /// <summary>
        /// Play loads the file if needed and plays it on its own thread. Exceptions, such as an
        /// unreadable file, end this thread without being reported.
        /// </summary>
        private static void PlaySoundThread(object url) {
            try {
                var player = new System.Media.SoundPlayer((string)url);
                player.Play();
            }
            catch {
                return;
            }
        }

        public class SetSystemSettingParameters {
            public string Setting { get; set; }
            public string Value   { get; set; }
        }

        /// <summary>
        /// Stores a per-URL setting and saves the settings. loginname requires a value. password
        /// stores the value encrypted with Security.encrypt, or clears it when the value is null.
        /// Returns true for these two names and null for any other name, which changes nothing.
        /// </summary>
        public object SetSystemSetting(BrowserBase browser, SetSystemSettingParameters parameters) {
            if (parameters.Setting == null) {
                throw new Exception("Error: setting property is not set!");
            }

            switch (parameters.Setting) {
                case "loginname":
                    var loginName = parameters.Value;
                    if (loginName == null) {
                        throw new Exception("Error: value property is not set!");
                    }

                    Settings.Global.GetUrlSettings(browser.GetUrl()).LoginName = loginName;
                    Settings.Global.Save();
                    return true;
                case "password":
                    var password = parameters.Value;
                    var url      = Settings.Global.GetUrlSettings(browser.GetUrl());
                    url.Password = password == null
                                   ? null
                                   : Security.encrypt(password, "login");
                    Settings.Global.Save();
                    return true;
                default:
                    return null;
            }
        }

        public class GetSystemSettingParameters {
            public string Setting { get; set; }
        }

        /// <summary>
        /// Reads a per-URL setting. When the settings have none, it falls back to the value under
        /// the current-user registry key for the host and copies any value found into the settings
        /// so later reads use it. Login names come back as strings and passwords decrypted, each
        /// empty when absent. Unknown setting names give null.
        /// </summary>
        public object GetSystemSetting(BrowserBase browser, GetSystemSettingParameters parameters) {
            if (parameters.Setting == null) {
                throw new Exception("Error: setting property is not set!");
            }

            var urlSettings = Settings.Global.GetUrlSettings(browser.GetUrl());

            switch (parameters.Setting) {
                case "loginname":
                    var loginName = urlSettings.LoginName;
                    if (loginName == null) {
                        using (var registry = Microsoft.Win32.Registry.CurrentUser.OpenSubKey("SOFTWARE\\PeldeRen\\" + browser.GetUrl().Host)) {
                            if (registry != null) {
                                loginName = (string)registry.GetValue("Loginname");
                                if (loginName != null) {
                                    Settings.Global.GetUrlSettings(browser.GetUrl()).LoginName = loginName;
                                    Settings.Global.Save();
                                }
                            }
                        }
                    }

                    return loginName ?? "";
                case "password":
                    var password = urlSettings.Password;
                    if (password == null) {
                        using (var registry = Microsoft.Win32.Registry.CurrentUser.OpenSubKey("SOFTWARE\\PeldeRen\\" + browser.GetUrl().Host)) {
                            if (registry != null) {
                                // The registry value is read as a byte array, the same form the
                                // settings hold for the encrypted password.
                                password = (byte[])registry.GetValue("Password");
                                if (password != null) {
                                    Settings.Global.GetUrlSettings(browser.GetUrl()).Password = password;
                                    Settings.Global.Save();
                                }
                            }
                        }
                    }

                    if (password == null) {
                        return "";
                    }
                    else {
                        return Security.decrypt(password, "login");
                    }
                default:
                    return null;
            }
        }

        public class StartProcessParameters {
            public string Filename  { get; set; }
            public string Arguments { get; set; }
        }

        /// <summary>
        /// Starts a process with the given file name and optional arguments. Disposing the Process
        /// object right away releases it without ending the started program.
        /// </summary>
        public void StartProcess(BrowserBase browser, StartProcessParameters parameters) {
            if (parameters.Filename == null) {
                throw new Exception("Error: fileName property is not set!");
            }

            var startInfo = new ProcessStartInfo {
                                                     FileName = parameters.Filename,
                                                 };

            if (parameters.Arguments != null) {
                startInfo.Arguments = parameters.Arguments;
            }

            using (var proc = new Process {
                                              StartInfo = startInfo,
                                          }) {
                proc.Start();
            }
        }

        public class GetImageInfoParameters {
            public string Path { get; set; }
        }

        /// <summary>
        /// Returns the MIME type matching the image's RawFormat, or image/unknown for other
        /// formats, plus the width and height. A missing file throws.
        /// </summary>
        public object GetImageInfo(BrowserBase browser, GetImageInfoParameters parameters) {
            var file = new FileInfo(parameters.Path);
            if (!file.Exists) {
                throw new Exception("Template " + parameters.Path + " is not found");
            }

            var res = new Dictionary<string, object>();
            using (var img = new Bitmap(parameters.Path)) {
                if (img.RawFormat.Equals(ImageFormat.Jpeg)) {
                    res["type"] = "image/jpeg";
                }
                else if (img.RawFormat.Equals(ImageFormat.Png)) {
                    res["type"] = "image/png";
                }
                else if (img.RawFormat.Equals(ImageFormat.Bmp)) {
                    res["type"] = "image/bmp";
                }
                else if (img.RawFormat.Equals(ImageFormat.Gif)) {
                    res["type"] = "image/gif";
                }
                else if (img.RawFormat.Equals(ImageFormat.Tiff)) {
                    res["type"] = "image/tiff";
                }
                else {
                    res["type"] = "image/unknown";
                }

                res["width"]  = img.Width;
                res["height"] = img.Height;
            }

            return res;
        }

        public class OpenFileDialogParameters {
            public string Filter           { get; set; }
            public int    FilterIndex      { get; set; }
            public string InitialDirectory { get; set; }
            public bool   MultiSelect      { get; set; }
            public string Title            { get; set; }
        }

        /// <summary>
        /// Shows an open-file dialog and returns an array of paths when MultiSelect is set, a
        /// single path otherwise, or null on cancel. Filter and InitialDirectory are applied unless
        /// they are the empty string, and FilterIndex is applied only together with Filter.
        /// </summary>
        public object OpenFileDialog(BrowserBase browser, OpenFileDialogParameters parameters) {
            using (var dialog = new System.Windows.Forms.OpenFileDialog()) {
                if (parameters.Filter != "") {
                    dialog.Filter      = parameters.Filter;
                    dialog.FilterIndex = parameters.FilterIndex;
                }

                if (parameters.InitialDirectory != "") {
                    dialog.InitialDirectory = parameters.InitialDirectory;
                }

                dialog.Title = parameters.Title;

                dialog.Multiselect = parameters.MultiSelect;

                var result = dialog.ShowDialog();
                if (result != DialogResult.OK) {
                    return null;
                }

                return parameters.MultiSelect ? dialog.FileNames : dialog.FileName;
            }
        }

        public class SaveFileDialogParameters {
            public string Filter           { get; set; }
            public int    FilterIndex      { get; set; }
            public string InitialDirectory { get; set; }
            public string Title            { get; set; }
        }

        /// <summary>
        /// Works like OpenFileDialog, except that both null and empty Filter or InitialDirectory
        /// are skipped. Returns the chosen path, or null on cancel.
        /// </summary>
        public object SaveFileDialog(BrowserBase browser, SaveFileDialogParameters parameters) {
            using (var dialog = new System.Windows.Forms.SaveFileDialog()) {
                var filter = parameters.Filter;
                if (!string.IsNullOrEmpty(filter)) {
                    dialog.Filter      = filter;
                    dialog.FilterIndex = parameters.FilterIndex;
                }

                var initialDirectory = parameters.InitialDirectory;
                if (!string.IsNullOrEmpty(initialDirectory)) {
                    dialog.InitialDirectory = initialDirectory;
                }

                dialog.Title = parameters.Title;

                var result = dialog.ShowDialog();
                if (result == DialogResult.OK) {
                    return dialog.FileName;
                }
            }

            return null;
        }

        public class BrowseFolderDialogParameters {
            public string Title         { get; set; }
            public string InitialFolder { get; set; }
        }

        /// <summary>
        /// Shows FolderBrowserDialogEx with an edit box that shows the full path, starting at
        /// InitialFolder, with the title defaulting to Select a folder. Returns the selected path
        /// on OK, otherwise null.
        /// </summary>
        public object BrowseFolderDialog(BrowserBase browser, BrowseFolderDialogParameters parameters) {
            if (string.IsNullOrEmpty(parameters.Title)) {
                parameters.Title = "Select a folder";
            }

            using (var dialog = new FolderBrowserDialogEx()) {
                dialog.ShowEditBox          = true;
                dialog.ShowFullPathInEditBox = true;
                dialog.Description          = parameters.Title;
                dialog.SelectedPath         = parameters.InitialFolder ?? "";

                var result = dialog.ShowDialog();
                return result == DialogResult.OK ? dialog.SelectedPath : null;
            }
        }

        public class SaveExecuteFileParameters {
            public string Url { get; set; }
        }

        /// <summary>
        /// Shows the save-or-open form for a URL resolved against the page and returns whether it
        /// ended with OK.
        /// </summary>
        public bool SaveExecuteFile(BrowserBase browser, SaveExecuteFileParameters parameters) {
            using (var form = new FormSaveExecuteFile(new Uri(browser.GetUrl(), parameters.Url))) {
                return form.ShowDialog() == DialogResult.OK;
            }
        }

        public class DownloadToTempParameters {
            public string Url { get; set; }
        }

        /// <summary>
        /// Downloads the URL, resolved against the page, through Http.DownloadFile and returns the
        /// local file. Returns null when the download did not complete.
        /// </summary>
        public string DownloadToTemp(BrowserBase browser, DownloadToTempParameters parameters) {
            var info = Http.DownloadFile(new Uri(browser.GetUrl(), parameters.Url), true);
            if (!info.Complete) {
                return null;
            }

            return info.File;
        }

        /// <summary>
        /// Same as DownloadToTemp under another command name.
        /// </summary>
        public string Download(BrowserBase browser, DownloadToTempParameters parameters) {
            return DownloadToTemp(browser, parameters);
        }

        /// <summary>
        /// Downloads in the form's automatic mode and returns ok, plus fileName and downloadedFile
        /// on success. A dialog result other than OK returns only ok false. PrintWord reads these
        /// same keys.
        /// </summary>
        public object DownloadFile(BrowserBase browser, DownloadToTempParameters parameters) {
            var result = new Dictionary<string, object>() { ["ok"] = false };

            using (var form = new FormSaveExecuteFile(new Uri(browser.GetUrl(), parameters.Url))) {
                form.autoDownloadMode = true;
                if (form.ShowDialog() != DialogResult.OK) {
                    return result;
                }

                result["fileName"]       = form.fileName;
                result["downloadedFile"] = form.downloadedFile;
                result["ok"]             = true;
            }

            return result;
        }

        public class UploadParameters {
            public string Files       { get; set; }
            public string File        { get; set; }
            public string Url         { get; set; }
            public bool   Async       { get; set; }
            public string Title       { get; set; }
            public string FileDisplay { get; set; }
        }

        /// <summary>
        /// Uploads one or more files to a URL relative to the page, returning false at once while a
        /// background upload for this window is running. Files is a newline-separated list with
        /// carriage returns removed; when it gives nothing, File must name an existing file. With
        /// Async, each file starts a background upload and true is returned at once. Otherwise
        /// FormUpload runs modally and its UploadOk is returned.
        /// </summary>
        public bool Upload(BrowserBase browser, UploadParameters parameters) {
            if (browser.WebClient != null) {
                return false;
            }

            if (parameters.Files != null) {
                parameters.Files = parameters.Files.Replace("\r", "");
            }

            List<FormUpload.FileUploadInfo> list;
            if (!String.IsNullOrEmpty(parameters.Files)) {
                list = new List<FormUpload.FileUploadInfo>(parameters.Files.Split('\n').Select(x => new FormUpload.FileUploadInfo(x)));
            }
            else {
                list = new List<FormUpload.FileUploadInfo>();
            }

            if (list.Count == 0) {
                if (parameters.File.Length == 0) {
                    throw new Exception("Error in parameter: file property is not set");
                }

                if (!new FileInfo(parameters.File).Exists) {
                    throw new Exception(parameters.File + " is not found");
                }

                list.Add(new FormUpload.FileUploadInfo(parameters.File));
            }

            if (parameters.Url.Length == 0) {
                throw new Exception("Error in parameter: url property is not set");
            }

            if (parameters.Async) {
                foreach (var item in list) {
                    BackgroundUpload(browser, parameters, item.Path, parameters.Url);
                }
                return true;
            }

            using (var form = new FormUpload() { FileNameDisplay = parameters.FileDisplay }) {
                if (parameters.Title?.Length > 0) {
                    form.Text = parameters.Title;
                }

                form.FileList = list;
                form.Uri      = new Uri(browser.GetUrl(), parameters.Url);
                form.ShowDialog();
                return form.UploadOk;
            }
        }

        public class MultiUploadParameters {
            public class UploadInfo {
                public string Path { get; set; }
                public string Url  { get; set; }
            }

            public List<UploadInfo> Files       { get; set; }
            public string           Title       { get; set; }
            public string           FileDisplay { get; set; }
        }

        /// <summary>
        /// Uploads each file to its own URL; every Url must be relative and is resolved against the
        /// page. Returns false while a background upload runs for this window. An empty list or a
        /// missing file throws before any upload starts.
        /// </summary>
        public bool MultiUpload(BrowserBase browser, MultiUploadParameters parameters) {
            if (browser.WebClient != null) {
                return false;
            }

            if (!(parameters.Files?.Count > 0)) {
                throw new Exception("Error in parameter: files property is not set");
            }

            var list = new List<FormUpload.FileUploadInfo>();
            foreach (var file in parameters.Files) {
                if (!File.Exists(file.Path)) {
                    throw new Exception(file.Path + " is not found");
                }

                list.Add(new FormUpload.FileUploadInfo(file.Path)
                             {
                                 Url = new Uri(browser.GetUrl(), new Uri(file.Url, UriKind.Relative)),
                             });
            }

            using (var form = new FormUpload() { FileNameDisplay = parameters.FileDisplay }) {
                if (parameters.Title?.Length > 0) {
                    form.Text = parameters.Title;
                }

                form.FileList = list;
                form.ShowDialog();
                return form.UploadOk;
            }
        }

        /// <summary>
        /// Starts an asynchronous POST of one file with a new WebClient stored on the browser;
        /// Upload and MultiUpload check that WebClient to refuse overlapping uploads. A file locked
        /// by another process is first copied into a new temp directory and the copy is uploaded;
        /// if the copy fails, the original path is used. The browser is passed as user state so the
        /// progress and completion handlers can find its window.
        /// </summary>
        private void BackgroundUpload(BrowserBase browser, UploadParameters parameters, string file, string url) {
            var tempFile = new FileInfo(file);
            if (!tempFile.Exists) {
                throw new Exception(file + " is not found");
            }

            if (FileSystem.IsFileLocked(tempFile)) {
                var newFileName = $"{FileSystem.createTempDirectory()}\\{tempFile.Name}";
                try {
                    tempFile.CopyTo(newFileName);
                    file = newFileName;
                }
                catch (Exception) {
                }
            }

            browser.WebClient                        =  new WebClient();
            browser.WebClient.UploadFileCompleted    += WebClientOnUploadFileCompleted;
            browser.WebClient.UploadProgressChanged  += WebClientOnUploadProgressChanged;

            // UploadStart belongs to this instance, so speeds are measured from the most recent
            // upload started through it.
            UploadStart = DateTime.Now;
            browser.WebClient.UploadFileAsync(new Uri(browser.GetUrl(), url), "POST", file, browser);
        }

        private DateTime UploadStart { get; set; }

        /// <summary>
        /// Sends a progress event to the uploading window. For example, 512000 of 1024000 bytes
        /// sent 5 s after the start gives progress 50.00, averagespeed 512000/5/1024 = 100.00 KB
        /// per second, and duration 5. Numbers use the invariant culture, so the page always sees a
        /// dot as the decimal separator.
        /// </summary>
        private void WebClientOnUploadProgressChanged(object sender, UploadProgressChangedEventArgs e) {
            var sent    = (double)e.BytesSent;
            var total   = (double)e.TotalBytesToSend;
            var percent = sent / total * 100;
            var elapsed = DateTime.Now.Subtract(UploadStart);
            var speed   = sent / elapsed.TotalSeconds / 1024; // Kb/s;

            _sent  = sent;
            _total = total;
            _speed = speed;
            // Convert.ToInt32 rounds the elapsed seconds to the nearest integer, with halves going
            // to the even number.
            _time  = System.Convert.ToInt32(elapsed.TotalSeconds);

            var d = new Dictionary<string, object> {
                ["event"]        = "progress",
                ["progress"]     = percent.ToString("0.00", CultureInfo.InvariantCulture),
                ["duration"]     = _time,
                ["averagespeed"] = _speed.ToString("0.00", CultureInfo.InvariantCulture),
                ["filesize"]     = _total.ToString("0", CultureInfo.InvariantCulture),
                ["sentbytes"]    = _sent.ToString("0", CultureInfo.InvariantCulture),
            };
            GlobalBrowserInfo.GetBrowserInfoById(((BrowserBase)e.UserState).GetWindowId())?.FireEventBackground(BrowserBase.ClientEvents.UploadProgress, d);
        }

        /// <summary>
        /// Fires the completed event, marked error when the upload failed, with the last progress
        /// figures. It then disposes the WebClient, clears browser.WebClient so another upload can
        /// start, and resets the shared figures.
        /// </summary>
        private void WebClientOnUploadFileCompleted(object sender, UploadFileCompletedEventArgs uploadFileCompletedEventArgs) {
            var       d       = new Dictionary<string, object> {
                ["event"]        = uploadFileCompletedEventArgs.Error == null ? "complete" : "error",
                ["duration"]     = _time,
                ["averagespeed"] = _speed.ToString("0.00", CultureInfo.InvariantCulture),
                ["filesize"]     = _total.ToString("0", CultureInfo.InvariantCulture),
                ["sentbytes"]    = _sent.ToString("0", CultureInfo.InvariantCulture),
            };
            var browser = (BrowserBase)uploadFileCompletedEventArgs.UserState;
            GlobalBrowserInfo.GetBrowserInfoById(browser.GetWindowId())?.FireEventBackground(BrowserBase.ClientEvents.UploadCompleted, d);
            ((WebClient)sender).Dispose();
            browser.WebClient = null;
            _sent             = 0;
            _total            = 0;
            _speed            = 0;
            _time             = 0;
        }

        public class SetDialogPropertyParameters {
            public bool? SetFocusToParentOnClose { get; set; }
        }

        public class BrowseParameter {
            public string Path { get; set; }
        }

        public class SetSoftwareVersionParameters {
            public int Build { get; set; }
        }

        public class LogParameters {
            public string Message { get; set; }
        }

        /// <summary>
        /// The whole object is serialized for the remembered-answer hash in MessageBox, so every
        /// property here affects which stored answer matches.
        /// </summary>
        public class MessageBoxParameters {
            public string                      Text               { get; set; }
            public string                      Title              { get; set; }
            public string                      Type               { get; set; }
            public InformationBoxIcon          Icon               { get; set; }
            public InformationBoxDefaultButton DefaultButton      { get; set; }
            public InformationBoxButtons       Buttons            { get; set; }
            public string[]                    CustomButtons      { get; set; }
            public bool                        HideDoNotShowAgain { get; set; }
        }

        public class AddSystemMenuParameters {
            /// <summary>
            /// When Id is null, the window's SysmenuNext counter supplies the id.
            /// </summary>
            public int?  Id   { get; set; }
            public string Text { get; set; }
        }

        public class AddStatusBarSectionParameters {
            public int    Width { get; set; }
            public string Text  { get; set; }
            public string Color { get; set; }
        }

        public class UpdateStatusBarSectionParameters {
            /// <summary>
            /// Index is the value AddStatusBarSection returned for the section.
            /// </summary>
            public int    Index           { get; set; }
            public int?   Width           { get; set; }
            public string Text            { get; set; }
            public string Color           { get; set; }
            public string BackgroundColor { get; set; }
        }

        public class SetStatusBarParameters {
            public string Text  { get; set; }
            public string Color { get; set; }
        }

        public class OpenWordParameters {
            /// <summary>
            /// A public field rather than a property. Both DefinitionXml and UploadUrl reach the
            /// add-in as their ToString text.
            /// </summary>
            public object      DefinitionXml       = null;
            public string      File                { get; set; }
            public string      OutputFile          { get; set; }
            public object      UploadUrl           { get; set; }
        }

        /// <summary>
        /// A null Name makes CheckWordAddIn return -1 without starting Word.
        /// </summary>
        public class CheckWordAddInParameters {
            public object       Name                { get; set; }
            public bool         KeepWordOpenIfFound { get; set; }
            public bool         KeepWordOpen        { get; set; }
        }

        public class PrintExcelParameters {
            public string File    { get; set; }
            public int    Print   { get; set; }
            public string Printer { get; set; }
        }

        public class PrinterParameters {
            public string PrinterName { get; set; }
        }

        public class PrintImageParameters {
            public string File        { get; set; }
            public string PrinterName { get; set; }
        }

        public class GetTempFileExtensionParameters {
            public string Extension { get; set; }
        }

        public class ResizeImageParameters {
            public string Input   { get; set; }
            public int    Width   { get; set; }
            public int    Height  { get; set; }
            public string Output  { get; set; }
            public string Encoder { get; set; }
            public int    Quality { get; set; }
        }

        public class SaveImageParameters {
            public string Encoder { get; set; }
            public string Source  { get; set; }
            public int    Quality { get; set; }
            public string Output  { get; set; }
        }

        public class RotateImageParameters {
            public string Input   { get; set; }
            public string Output  { get; set; }
            public int    Angle   { get; set; }
            public string Encoder { get; set; }
            public int    Quality { get; set; }
        }

        public class CopyImageToClipboardParameters {
            public string Input { get; set; }
        }

        public class ShowColorPickerParameters {
            public int Left { get; set; }
            public int Top  { get; set; }
        }

        public class GetColorNameParameters {
            public string Color { get; set; }
        }

        public class EnsureLocalUrlExtensionParameters {
            public string Url       { get; set; }
            public string Extension { get; set; }
        }

        public class ScanParameters {
            public int Dpi { get; set; }
        }

        public class FlashWindowParameters {
            public int Amount { get; set; }
        }

        public class UpdateWindowParameters {
            public string Icon { get; set; }
        }

        public class GetWindowInfoParameters {
            /// <summary>
            /// A null or empty WindowId makes GetWindowInfo describe the calling window.
            /// </summary>
            public string WindowId { get; set; }
        }

        public class GetWindowInfoResult {
            public string                      WindowId { get; set; }
            public string                      Title    { get; set; }
            public Dictionary<string, string>  Data     { get; set; }
            public BrowserSettings             Settings { get; set; }
            public bool                        Minimized { get; set; }
            public bool                        Maximized { get; set; }
            public int                         Width     { get; set; }
            public int                         Height    { get; set; }
        }

        public class SetFocusParameters {
            public string WindowId { get; set; }
        }

        public class ShowBalloonTipParameters {
            /// <summary>
            /// A null or 0 TimeOut means 5000 ms. FixedTimeOut makes TimerBalloon hide the tip
            /// after that same time.
            /// </summary>
            public int?           TimeOut      { get; set; }
            public string         Header       { get; set; }
            public string         Message      { get; set; }
            public ToolTipIcon    Icon         { get; set; }
            public bool           FixedTimeOut { get; set; }
        }

        public class WindowIdParameters {
            public string WindowId { get; set; }
        }

        public class SendNotificationParameters {
            public string WindowId { get; set; }
            public string Name { get; set; }
            public string Data { get; set; }
        }

        public class GetGlobalDataParameters {
            public string Name { get; set; }
        }        
        
        public class SetGlobalDataParameters {
            public string Name  { get; set; }
            public string Value { get; set; }
        }        
        
        public class SetDataParameters {
            public string Name  { get; set; }
            public string Value { get; set; }
        }

        public class SetTitleParameters {
            public string Title { get; set; }
        }

        public class GetDataParameters {
            public string Name  { get; set; }
        }

        public class CloseDialogParameters {
            public string WindowId { get; set; }
        }

        public class ShowDialogParameters {
            public bool   Chrome          { get; set; }
            public bool   Maximized       { get; set; }
            public string Url             { get; set; }
            public bool   Modal           { get; set; }
            /// <summary>
            /// A Width or Height of 200 or less makes ShowDialog use 640x480 for both.
            /// </summary>
            public int    Width           { get; set; }
            public int    Height          { get; set; }
            public bool   Resizable       { get; set; }
            public bool   Closable        { get; set; }
            public bool   ShowStatus      { get; set; }
            public string WindowArguments { get; set; }
        }


        /// <summary>
        /// Filled by the static constructor. The MethodInfo values of non-static methods still need
        /// an instance to be invoked.
        /// </summary>
        public static readonly Dictionary<string, MethodInfo> MethodsDictionary;

        /// <summary>
        /// Overwrites any earlier value for the name. A null name throws from the dictionary.
        /// </summary>
        public void SetGlobalData(BrowserBase parent, SetGlobalDataParameters parameters) {
            _globalDataDictionary[parameters.Name] = parameters.Value;
        }

        /// <summary>
        /// Returns null for a name that was never set. A null name throws.
        /// </summary>
        public string GetGlobalData(BrowserBase parent, GetGlobalDataParameters parameters) {
            if (_globalDataDictionary.TryGetValue(parameters.Name, out var v)) {
                return v;
            }

            return null;
        }

        /// <summary>
        /// Stores into the calling window's own Data, so each window keeps its own values;
        /// GetWindowInfo returns this dictionary.
        /// </summary>
        public void SetData(BrowserBase parent, SetDataParameters parameters) {
            parent.Data[parameters.Name] = parameters.Value;
        }

        public void SetTitle(BrowserBase browser, SetTitleParameters parameters) {
            browser.SetTitle(parameters.Title);
        }

        public string GetData(BrowserBase parent, GetDataParameters parameters) {
            return parent.Data.TryGetValue(parameters.Name, out var k) ? k : null;
        }

        /// <summary>
        /// Without a WindowId the calling window closes; with one, the matching window closes, and
        /// an unknown id does nothing.
        /// </summary>
        public void CloseDialog(BrowserBase browser, CloseDialogParameters parameters) {
            if (parameters?.WindowId == null) {
                browser.CloseDialog(false);
            }
            else {
                GlobalBrowserInfo.GetBrowserInfoById(parameters.WindowId)?.CloseDialog(false);
            }
        }

        public void RemoteSupport(BrowserBase browser) {
            GlobalBrowserInfo.RemoteSupport();
        }

        /// <summary>
        /// Opens a new browser window for a URL resolved against the caller, sizes and places it
        /// relative to the caller, registers it and returns its window id. The caller is always the
        /// Opener. For modal windows it is also the Parent, and it is linked through SetModalChild
        /// and shown as the owner.
        /// </summary>
        public string ShowDialog(BrowserBase parent, ShowDialogParameters parameters) {
            parent.LogInformation("Open new dialog {window}", parameters.Url);
            var arguments = new BrowserSettings() {
                                                      Url             = new Uri(parent.GetUrl(), parameters.Url),
                                                      Modal           = parameters.Modal,
                                                      Parent          = parameters.Modal ? parent : null,
                                                      Opener          = parent,
                                                      Maximized       = parameters.Maximized,
                                                      Resizable       = parameters.Resizable,
                                                      Closable        = parameters.Closable,
                                                      ShowStatus      = parameters.ShowStatus,
                                                      WindowArguments = parameters.WindowArguments,
                                                  };

            BrowserBase form;
            if (parameters.Chrome) {
                form = new FormBrowserIE(arguments);
            }
            else {
                form = new FormBrowserIE(arguments);
            }

            // The window starts fully transparent. Its icon is a clone of the main form's icon, so
            // each window holds its own Icon object.
            form.ShowInTaskbar = Settings.Global.ShowInTaskBar;
            form.BackColor     = ColorTranslator.FromHtml("#EEEEEE");
            form.Icon          = (Icon)GlobalBrowserInfo.MainForm.Icon.Clone();

            form.Opacity = 0;

            var width  = parameters.Width;
            var height = parameters.Height;
            // If either side is 200 or less, both are replaced with 640x480, so a request for
            // 800x150 becomes 640x480.
            if (width <= 200 || height <= 200) {
                width  = 640;
                height = 480;
            }

            int top;
            int left;
            // Dialogs of the main window are placed at a fixed offset from MainOffset, 147 pixels
            // right and 2 down. They are limited to MainOffset's width less 145 and to its height,
            // and a maximized request takes exactly that area. For example, with MainOffset at
            // 1200x800, a 1500x600 request becomes 1055x600.
            if (parent.GetWindowId() == GlobalBrowserInfo.MainId) {
                top = GlobalBrowserInfo.MainOffset.Top;
                left = GlobalBrowserInfo.MainOffset.Left;
                left += 147;
                top += 2;
                if (parameters.Maximized) {
                    width  = GlobalBrowserInfo.MainOffset.Width - 145;
                    height = GlobalBrowserInfo.MainOffset.Height;
                }
                else {
                    if (width > GlobalBrowserInfo.MainOffset.Width - 145) {
                        width = GlobalBrowserInfo.MainOffset.Width - 145;
                    }

                    if (height > GlobalBrowserInfo.MainOffset.Height) {
                        height = GlobalBrowserInfo.MainOffset.Height;
                    }
                }
            }
            else {
                // Other dialogs are centred on the parent, using the origin of its client
                // rectangle on screen and its outer size. They are then pushed back inside only
                // the top and left edges of the working area. For example, a parent client at
                // 100,100 with size 800x600 and a 640x480 dialog gives 180,160.
                var screen       = Screen.FromControl(parent);
                var parentRect   = parent.RectangleToScreen(parent.ClientRectangle);
                var childPoint   = new Point(parentRect.X + parent.Width / 2 - width / 2, parentRect.Y + parent.Height / 2 - height / 2);
                if (childPoint.Y < screen.WorkingArea.Top) {
                    childPoint.Y = screen.WorkingArea.Top;
                }

                if (childPoint.X < screen.WorkingArea.Left) {
                    childPoint.X = screen.WorkingArea.Left;
                }

                top = childPoint.Y;
                left = childPoint.X;
            }

            form.Settings.Dimensions = new Rectangle(left, top, width, height);

            // Only dialogs of other windows are maximized through WindowState; dialogs of the main
            // window got their maximized size above.
            if (parent.GetWindowId() != GlobalBrowserInfo.MainId && parameters.Maximized) {
                form.WindowState = FormWindowState.Maximized;
            }

            parameters.Chrome = true;
            if (parameters.Modal) {
                parent.SetModalChild(form);
                if (parameters.Chrome) {
                    form.Show(parent);
                }
                else {
                    form.RunInNewThread(true);
                }
            }
            else {
                if (parameters.Chrome) {
                    form.Show();
                }
                else {
                    form.RunInNewThread(true);
                }
            }

            form.LogInformation("Form showed");

            if (parameters.Chrome) {
                // The new window's handle is registered under its id, which GetBrowserInfoById
                // uses to find it for later events and state changes.
                GlobalBrowserInfo.BrowserInfos[form.GetWindowId()] = new BrowserInfo() { Handle = form.Handle };
            }

            GlobalBrowserInfo.UpdateTaskBar(form);

            return form.GetWindowId();
        }

        /// <summary>
        /// Applies the state to the calling form when no WindowId is given; otherwise it goes to
        /// the window with that id through its info entry. An unknown id does nothing.
        /// </summary>
        private void SetWindowState(Form browser, WindowIdParameters parameters, FormWindowState state) {
            if (parameters?.WindowId == null) {
                browser.WindowState = state;
            }
            else {
                GlobalBrowserInfo.GetBrowserInfoById(parameters.WindowId)?.SetWindowState(state);
            }
        }

        public void RestoreDialog(BrowserBase browser, WindowIdParameters parameters) {
            SetWindowState(browser, parameters, FormWindowState.Normal);
        }

        public void MinimizeDialog(BrowserBase browser, WindowIdParameters parameters) {
            SetWindowState(browser, parameters, FormWindowState.Minimized);
        }

        public void MaximizeDialog(BrowserBase browser, WindowIdParameters parameters) {
            SetWindowState(browser, parameters, FormWindowState.Maximized);
        }

        public void Focus(BrowserBase browser) {
            browser.Activate();
        }

        /// <summary>
        /// GetActiveWindow reports only the active window of the calling thread's message queue, so
        /// this is true only when the browser's handle is that window.
        /// </summary>
        public bool HasFocus(BrowserBase browser) {
            return GetActiveWindow() == browser.Handle;
        }

        /// <summary>
        /// Starts flashing the window's caption with a timer when the window lacks focus, and
        /// returns false when it already has focus. A call while the timer is running returns true
        /// without changing which window flashes.
        /// </summary>
        public bool FlashWindow(BrowserBase browser, FlashWindowParameters parameters) {
            if (_timerFlash == null) {
                _timerFlash      =  new System.Windows.Forms.Timer();
                _timerFlash.Tick += TimerFlash_Tick;
            }

            if (parameters.Amount <= 0 || parameters.Amount >= 20) {
                _flashCounter = FlashCount;
            }
            else {
                _flashCounter = parameters.Amount;
            }

            if (HasFocus(browser)) {
                return false;
            }

            _flashCounter = 0;

            if (_timerFlash.Enabled) {
                return true;
            }

            _timerFlash.Tag = browser;

            _timerFlash.Start();

            return true;
        }

        /// <summary>
        /// Each tick toggles the caption. Once the window gains focus, the flash is turned off and
        /// the timer stops. Otherwise the counter rises by one per tick and the timer stops after
        /// the counter passes FlashCount, so starting from zero the caption toggles 11 times.
        /// </summary>
        private void TimerFlash_Tick(object sender, EventArgs e) {
            var browser = (BrowserBase)_timerFlash.Tag;
            if (HasFocus(browser)) {
                FlashWindow(browser.Handle, false);
                _timerFlash.Tag = null;
                _timerFlash.Stop();
                return;
            }

            FlashWindow(browser.Handle, true);
            _flashCounter++;
            if (_flashCounter <= FlashCount) {
                return;
            }

            _timerFlash.Tag = null;
            _timerFlash.Stop();
        }

        /// <summary>
        /// Downloads the icon URL to a local PNG through MakeUrlLocal, converts it into the
        /// window's icon and then deletes the temp file. An empty URL or a failed download leaves
        /// the icon unchanged, and a conversion error is logged.
        /// </summary>
        public void UpdateWindow(BrowserBase browser, UpdateWindowParameters parameters) {
            if (string.IsNullOrEmpty(parameters.Icon)) {
                return;
            }

            browser.LogInformation("Updating icon to {icon}", parameters.Icon);
            var iconTempFile = GlobalBrowserInfo.MakeUrlLocal(browser, parameters.Icon, "png");
            if (string.IsNullOrEmpty(iconTempFile)) {
                Serilog.Log.Warning("Did not download {icon}", parameters.Icon);
                return;
            }

            try {
                using (var image = new Bitmap(iconTempFile)) {
                    // GetHicon creates a handle that the new Icon wraps. The Bitmap is disposed
                    // before File.Delete, which releases the hold GDI+ keeps on its source file.
                    browser.Icon = Icon.FromHandle(image.GetHicon());
                }
            }
            catch (Exception e) {
                Serilog.Log.Error(e, "Could not set {icon}, due to {error}", parameters.Icon, e);
            }

            File.Delete(iconTempFile);
        }

        /// <summary>
        /// Describes the calling window, or the window with WindowId, and returns null for an
        /// unknown id. Data and Settings are the window's own objects, not copies.
        /// </summary>
        public GetWindowInfoResult GetWindowInfo(BrowserBase parent, GetWindowInfoParameters parameters) {
            var window = string.IsNullOrEmpty(parameters?.WindowId) ? parent : GlobalBrowserInfo.GetWindowById(parameters.WindowId);
            if (window == null) {
                return null;
            }

            return new GetWindowInfoResult {
                                               WindowId  = window.GetWindowId(),
                                               Title     = window.Title,
                                               Data      = window.Data,
                                               Settings  = window.Settings,
                                               Maximized = window.WindowState == FormWindowState.Maximized,
                                               Minimized = window.WindowState == FormWindowState.Minimized,
                                               Width     = window.Width,
                                               Height    = window.Height,
                                           };
        }

        /// <summary>
        /// Restores each ancestor of the target window along Settings.Parent until there is none or
        /// the main form is reached, then restores the target itself. The main form itself is not
        /// restored here.
        /// </summary>
        public void SetFocus(BrowserBase browser, SetFocusParameters parameters) {
            var focus = GlobalBrowserInfo.GetWindowById(parameters.WindowId);
            var iter  = focus.Settings.Parent;
            while (iter != null && iter?.GetType() != typeof(FormMain)) {
                iter.RestoreWindowState();
                iter = iter.Settings.Parent;
            }

            focus.RestoreWindowState();
        }

        /// <summary>
        /// Fires after a fixed balloon timeout and hides the tip on the main form's tray icon.
        /// </summary>
        private void TimerBalloon_Tick(object sender, EventArgs e) {
            HideBalloonTip(GlobalBrowserInfo.MainForm);
        }

        /// <summary>
        /// Every balloon shows on the main form's tray icon, whichever window asks. A null or 0
        /// TimeOut means 5000 ms. A running hide timer is stopped first and is restarted with the
        /// new timeout only when FixedTimeOut is set; without it, hiding is left to the tray icon's
        /// own timeout.
        /// </summary>
        public void ShowBalloonTip(BrowserBase browser, ShowBalloonTipParameters parameters) {
            if (parameters.TimeOut == null || parameters.TimeOut == 0) {
                parameters.TimeOut = 5000;
            }

            if (TimerBalloon.Enabled) {
                TimerBalloon.Stop();
            }

            GlobalBrowserInfo.MainForm.NotifyIcon.ShowBalloonTip(parameters.TimeOut.Value, parameters.Header, parameters.Message, parameters.Icon);
            if (!parameters.FixedTimeOut) {
                return;
            }

            TimerBalloon.Interval = parameters.TimeOut.Value;
            TimerBalloon.Start();
        }

        /// <summary>
        /// Turning the tray icon off and on again removes a balloon that is still on screen. The
        /// hide timer is stopped as well.
        /// </summary>
        public void HideBalloonTip(BrowserBase browser) {
            GlobalBrowserInfo.MainForm.NotifyIcon.Visible = false;
            GlobalBrowserInfo.MainForm.NotifyIcon.Visible = true;
            TimerBalloon.Stop();
        }

        /// <summary>
        /// Refreshes the window's taskbar entry through GlobalBrowserInfo.
        /// </summary>
        public static void UpdateTitle(BrowserBase browser) {
            GlobalBrowserInfo.UpdateTaskBar(browser);
        }

        /// <summary>
        /// SetDefaultPrinter from winspool.drv changes the default printer for the current user and
        /// returns whether it succeeded.
        /// </summary>
        public static class MyPrinters {
            [DllImport("winspool.drv", CharSet = CharSet.Auto, SetLastError = true)]
            public static extern bool SetDefaultPrinter(string Name);
        }

        /// <summary>
        /// Binds DocumentPropertiesW by its exact Unicode name. OpenPrinterPropertiesDialog uses it
        /// to size a DEVMODE buffer and to show the driver dialog that fills it.
        /// </summary>
        [DllImport("winspool.Drv", EntryPoint = "DocumentPropertiesW", SetLastError = true, ExactSpelling = true, CallingConvention = CallingConvention.StdCall)]
        private static extern int DocumentProperties(IntPtr hwnd, IntPtr hPrinter, [MarshalAs(UnmanagedType.LPWStr)] string pDeviceName, IntPtr pDevModeOutput, ref IntPtr pDevModeInput, int fMode);

        /// <summary>
        /// GlobalLock, GlobalUnlock and GlobalFree manage the DEVMODE memory that
        /// PrinterSettings.GetHdevmode hands out.
        /// </summary>
        [DllImport("kernel32.dll")]
        private static extern IntPtr GlobalLock(IntPtr hMem);

        [DllImport("kernel32.dll")]
        private static extern bool GlobalUnlock(IntPtr hMem);

        [DllImport("kernel32.dll")]
        private static extern bool GlobalFree(IntPtr hMem);

        /// <summary>
        /// Used by HasFocus to compare the thread's active window with a browser handle.
        /// </summary>
        [DllImport("user32.dll")]
        private static extern IntPtr GetActiveWindow();

        /// <summary>
        /// With bInvert true, each call toggles the caption's flashed state once; false returns it
        /// to normal.
        /// </summary>
        [DllImport("user32.dll", EntryPoint = "FlashWindow")]
        private static extern bool FlashWindow(IntPtr hwnd, bool bInvert);
    }
}
