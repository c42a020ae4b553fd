/*
 * Hosts a browser control that fills the form and navigates to the given URL. The form's
 * activation, deactivation and closing are passed to the page as named events through FireEvent.
 * Data reads and writes the control's External.Data, so callers can exchange an object with the
 * page.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace PeldeRen
{
    public class FormBrowser : Form
    {
        #region Properties
        readonly BrowserControl _browserControl;
        private System.ComponentModel.IContainer components;
        /// <summary>
        /// Public field that callers can set to false before closing, which skips sending
        /// "_OnBeforeClose" to the page.
        /// </summary>
        public bool CheckBeforeClose = true;
        #endregion

        public FormBrowser(string url)
        {
            InitializeComponent();

            // The control receives this form as its constructor argument. Uri is assigned only
            // after the control is docked and added to Controls.
            _browserControl = new BrowserControl(this)
            {
                Dock = DockStyle.Fill
            };

            Controls.Add(_browserControl);

            _browserControl.Uri = new Uri(url);
        }

        public object Data
        {
            get { return _browserControl.External.Data; }
            set { _browserControl.External.Data = value; }
        }

        public object External => _browserControl.External;

        /// <summary>
        /// FireEvent gets no argument and e.Cancel is never set, so nothing in this handler can
        /// stop the close.
        /// </summary>
        private void OnFormClosing(object sender, FormClosingEventArgs e)
        {
            if (CheckBeforeClose)
            {
                _browserControl.FireEvent("_OnBeforeClose", null);
            }
        }

        private void FormBrowser_Activated(object sender, EventArgs e)
        {
            _browserControl.FireEvent("_OnFocus", null);
        }

        private void FormBrowser_Deactivate(object sender, EventArgs e)
        {
            _browserControl.FireEvent("_OnBlur", null);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }

            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            var resources = new System.ComponentModel.ComponentResourceManager(typeof(FormBrowser));

            SuspendLayout();

            AutoScaleDimensions = new SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            ClientSize = new Size(284, 261);
            Icon = (Icon)resources.GetObject("$this.Icon");
            Name = "FormBrowser";
            Text = "Browser";
            Activated += new EventHandler(FormBrowser_Activated);
            Deactivate += new EventHandler(FormBrowser_Deactivate);
            FormClosing += new FormClosingEventHandler(OnFormClosing);

            ResumeLayout(false);
        }
    }
}
