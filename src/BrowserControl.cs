using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace PeldeRen
{
    public class BrowserControl : UserControl
    {
        /// <summary>
        /// A reference to the form this control resides in
        /// </summary>
        private FormBrowser _form;

        /// <summary>
        /// Urlmon feature and flag values: the navigation-sounds feature, set for the whole process
        /// rather than for one thread.
        /// </summary>
        private const int FeatureDisableNavigationSounds = 21;
        private const int SetFeatureOnProcess = 0x00000002;

        [DllImport("urlmon.dll")]
        [PreserveSig]
        [return: MarshalAs(UnmanagedType.Error)]
        static extern int CoInternetSetFeatureEnabled(int featureEntry, [MarshalAs(UnmanagedType.U4)] int dwFlags, bool fEnable);
        /// <summary>
        /// Sets a value that is passed into a script (e.g. JavaScript or VBScript)
        /// </summary>
        public object Data;

        public readonly BrowserExternal External;

        private System.ComponentModel.IContainer components;
        public System.Windows.Forms.WebBrowser browser;

        public BrowserControl(FormBrowser form)
        {
            InitializeComponent();
            // Applies to every WebBrowser in the process, not only to this one.
            CoInternetSetFeatureEnabled(FeatureDisableNavigationSounds, SetFeatureOnProcess, true);

            _form = form;
            External = new BrowserExternal(this);

            browser.DocumentTitleChanged += OnDocumentTitleChanged;
            // A loaded page has a new title too; Mono never raises DocumentTitleChanged, and its
            // DocumentTitle stays empty until Document is read.
            browser.DocumentCompleted += (sender, e) => _form.Text = browser.Document?.Title;
            // Script error dialogs appear only while debugging is active.
            browser.ScriptErrorsSuppressed = !Debugging.DebugActive;
            // Page script reaches External as window.external; WebBrowser accepts it only because
            // BrowserExternal is marked ComVisible.
            browser.ObjectForScripting = External;
        }

        /// <summary>
        /// Gets or sets the desired URI in the browser
        /// </summary>
        public Uri Uri
        {
            set { browser.Url = value; }
        }

        /// <summary>
        /// Changes the properties of the form to the title on the webpage
        /// </summary>
        private void OnDocumentTitleChanged(object sender, EventArgs eventArgs)
        {
            // Keeps the window caption in step with the page title whenever the page changes it.
            _form.Text = browser.DocumentTitle;
        }

        /// <summary>
        /// Executes a function in the javascript environment of the current browser
        /// </summary>
        /// <param name="eventName">Name of the function (that contains the full namespace)</param>
        /// <param name="param">Parameters to be passed on to the javascript function in list form</param>
        /// <returns>The result of the evaluated javascript</returns>
        public object FireEvent(string eventName, List<object> param = null)
        {
            // A missing list becomes empty, so the script is called with no arguments.
            if(param == null)
                param = new List<object>();
            // Returns null when no document is loaded yet; otherwise it returns what the script
            // returns.
            return browser.Document != null ? browser.Document.InvokeScript(eventName, param.ToArray()) : null;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
                components.Dispose();
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.browser = new System.Windows.Forms.WebBrowser();
            this.SuspendLayout();
            // 
            // browser
            // 
            this.browser.Dock = System.Windows.Forms.DockStyle.Fill;
            this.browser.Location = new System.Drawing.Point(0, 0);
            this.browser.Name = "browser";
            this.browser.ObjectForScripting = null;
            this.browser.Size = new System.Drawing.Size(150, 150);
            this.browser.TabIndex = 0;
            // 
            // BrowserControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.browser);
            this.Name = "BrowserControl";
            this.ResumeLayout(false);

        }

        /// <summary>
        /// Sets scripting access to allow pul java script to access methods in the c#
        /// </summary>
        [ComVisible(true)]
        public class BrowserExternal
        {
            private readonly BrowserControl _control;
            /// <summary>
            /// Sets a data element that will be accessable from the javascript environment in the ActiveX
            /// </summary>
            public object Data;
            
            public BrowserExternal(BrowserControl browserControl)
            {
                _control = browserControl;
            }

            /// <summary>
            /// Sets the title of the form to that given in the web page.
            /// </summary>
            /// <param name="title"></param>
            public void SetTitle(string title)
            {
                _control._form.Text = title;
            }

            /// <summary>
            /// Closes the form and disposes it.
            /// </summary>
            public void Close()
            {
                // The flag is cleared before Close so that the close runs with it off. Once _form
                // is null, this control must not touch the form again.
                _control._form.CheckBeforeClose = false;
                _control._form.Close();
                _control._form.Dispose();
                _control._form = null;
            }
        }
    }
}
