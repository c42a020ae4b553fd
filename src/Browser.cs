/*
 * Wraps a WebBrowserD control in a UserControl and sets process-wide urlmon options for it. The
 * constructor builds the child control and turns off navigation click sounds for the whole
 * process. It then saves the session user agent and replaces it with one built from
 * VersionInfo.VersionString. Title changes and completed documents go by reflection to public
 * methods named onDocumentTitleChanged and onLocationChanged on the object set as
 * ObjectForScripting, which is also handed to the page as its scripting object.
 */
using System;
using System.Reflection;
using System.Windows.Forms;

namespace PeldeRen {
    public class Browser : UserControl {
        /// <summary>
        /// Feature and flag values for CoInternetSetFeatureEnabled; only the navigation-sounds
        /// feature and the per-process flag are used below.
        /// </summary>
        private const int FEATURE_DISABLE_NAVIGATION_SOUNDS = 21;
        private const int SET_FEATURE_ON_THREAD = 0x00000001;
        private const int SET_FEATURE_ON_PROCESS = 0x00000002;
        private const int SET_FEATURE_IN_REGISTRY = 0x00000004;
        private const int SET_FEATURE_ON_THREAD_LOCALMACHINE = 0x00000008;
        private const int SET_FEATURE_ON_THREAD_INTRANET = 0x00000010;
        private const int SET_FEATURE_ON_THREAD_TRUSTED = 0x00000020;
        private const int SET_FEATURE_ON_THREAD_INTERNET = 0x00000040;
        private const int SET_FEATURE_ON_THREAD_RESTRICTED = 0x00000080;

        /// <summary>
        /// Session option id used with both UrlMkSetSessionOption and UrlMkGetSessionOption to
        /// write and read the user-agent string.
        /// </summary>
        private const int URLMON_OPTION_USERAGENT = 0x10000001;

        [System.Runtime.InteropServices.DllImport("urlmon.dll")]
        [System.Runtime.InteropServices.PreserveSig]
        [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Error)]
        static extern int CoInternetSetFeatureEnabled(int FeatureEntry,
                                                      [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U4)]
            int dwFlags, bool fEnable);

        [System.Runtime.InteropServices.DllImport("urlmon.dll", CharSet = System.Runtime.InteropServices.CharSet.Ansi)]
        static extern int UrlMkSetSessionOption(int dwOption, string pBuffer, int dwBufferLength, int dwReserved);

        [System.Runtime.InteropServices.DllImport("urlmon.dll", CharSet = System.Runtime.InteropServices.CharSet.Ansi)]
        static extern int UrlMkGetSessionOption(int dwOption, System.Text.StringBuilder pBuffer, int dwBufferLength, ref int pdwBufferLength, int dwReserved);

        /// <summary>
        /// The user agent as it was before the constructor replaced it; it is filled once and not
        /// changed here.
        /// </summary>
        public string OriginalUserAgent;

        private System.ComponentModel.IContainer components = null;
        public Browsers.Forms.WebBrowserD webBrowser;

        /// <summary>
        /// The string is marshalled as ANSI, and its character count is passed as the buffer
        /// length; the last zero is the reserved argument. The change applies to the urlmon session
        /// of the whole process, not to this control alone.
        /// </summary>
        public void ChangeUserAgent(string Agent) {
            UrlMkSetSessionOption(URLMON_OPTION_USERAGENT, Agent, Agent.Length, 0);
        }

        /// <summary>
        /// Reads into a 255-character buffer and returns whatever was written; neither the length
        /// returned in uiSize nor the call's result code is checked.
        /// </summary>
        private string GetUserAgent() {
            var sb = new System.Text.StringBuilder(255);
            int uiSize = 0;
            UrlMkGetSessionOption(URLMON_OPTION_USERAGENT, sb, sb.Capacity, ref uiSize, 0);
            return sb.ToString();
        }

        public Browser() {
            InitializeComponent();
            // Subscribing must follow InitializeComponent, since that is where webBrowser is
            // created; DocumentCompleted is wired inside InitializeComponent instead.
            webBrowser.DocumentTitleChanged += webBrowser_DocumentTitleChanged;
            CoInternetSetFeatureEnabled(FEATURE_DISABLE_NAVIGATION_SOUNDS, SET_FEATURE_ON_PROCESS, true);
            // Read before ChangeUserAgent so that OriginalUserAgent keeps the previous value, not
            // the new one.
            OriginalUserAgent = GetUserAgent();
            ChangeUserAgent("PeldeRen Browser v" + VersionInfo.VersionString);
        }

        private void webBrowser_DocumentTitleChanged(object sender, EventArgs e) {
            // With no scripting object set, title changes are dropped.
            if (ObjectForScripting == null)
                return;

            // The method is looked up by its exact public name on each change, and the event is
            // ignored if the object has no such method. The new title is the single argument.
            var methodInfo = ObjectForScripting.GetType().GetMethod("onDocumentTitleChanged");
            if (methodInfo != null) {
                object [] parameters = {webBrowser.DocumentTitle};
                methodInfo.Invoke(ObjectForScripting, parameters);
            }
        }

        private void webBrowser_DocumentCompleted(object sender, WebBrowserDocumentCompletedEventArgs e) {
            if (ObjectForScripting == null)
                return;

            var methodInfo = ObjectForScripting.GetType().GetMethod("onLocationChanged");
            if (methodInfo != null) {
                // onLocationChanged is called with no arguments, so the target method must take
                // none.
                object[] parameters = {};
                methodInfo.Invoke(ObjectForScripting, parameters);
            }
        }

        private object m_Invoker;
        /// <summary>
        /// Stored here as well as on the control, so the getter returns the same object the page
        /// sees and the two event handlers can reflect over it.
        /// </summary>
        public object ObjectForScripting {
            set {
                m_Invoker = value;
                webBrowser.ObjectForScripting = value;
            }
            get {
                return m_Invoker;
            }
        }

        public Uri Url {
            get { return webBrowser.Url; }
            set { webBrowser.Url = value; }
        }

        protected override void Dispose(bool disposing) {
            if (disposing && (components != null)) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Designer-style setup; WebBrowserShortcutsEnabled is set to false, so the control's
        /// built-in keyboard shortcuts are off.
        /// </summary>
        private void InitializeComponent() {
            this.webBrowser = new Browsers.Forms.WebBrowserD();
            this.SuspendLayout();
            // 
            // webBrowser
            // 
            this.webBrowser.Dock = DockStyle.Fill;
            this.webBrowser.Location = new System.Drawing.Point(0, 0);
            this.webBrowser.MinimumSize = new System.Drawing.Size(20, 20);
            this.webBrowser.Name = "webBrowser";
            this.webBrowser.Size = new System.Drawing.Size(456, 377);
            this.webBrowser.TabIndex = 0;
            this.webBrowser.WebBrowserShortcutsEnabled = false;
            this.webBrowser.DocumentCompleted += new WebBrowserDocumentCompletedEventHandler(this.webBrowser_DocumentCompleted);
            // 
            // Browser
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.Controls.Add(this.webBrowser);
            this.Name = "Browser";
            this.Size = new System.Drawing.Size(456, 377);
            this.ResumeLayout(false);
        }
    }
}
