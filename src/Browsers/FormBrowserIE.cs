using System;
using System.Windows.Forms;
using PeldeRen.Browsers.Forms;

namespace PeldeRen.Browsers
{
    /// <summary>
    /// A child window opened by ShowDialog: the web control of the main window, on Settings.Url,
    /// with this window's BrowserObject as the page's scripting object.
    /// </summary>
    public class FormBrowserIE : BrowserBase
    {
        private Browser _browser;

        public FormBrowserIE(BrowserSettings settings) : base(settings)
        {
        }

        /// <summary>
        /// Once: Mono raises Load again when the window's handle is recreated, as when CloseCall
        /// changes ShowInTaskbar.
        /// </summary>
        public override Control CreateBrowser()
        {
            if (_browser != null)
            {
                return null;
            }

            _browser = new Browser { Dock = DockStyle.Fill };
            // A loaded page has a new title too.
            _browser.webBrowser.DocumentTitleChanged += (sender, e) => SetTitle(_browser.webBrowser.Document?.Title);
            _browser.webBrowser.DocumentCompleted += (sender, e) => SetTitle(_browser.webBrowser.Document?.Title);
            _browser.webBrowser.PreviewKeyDown += (sender, e) => GlobalKeyCode(this, e);
            _browser.ObjectForScripting = BrowserObject;
            _browser.Url = Settings.Url;

            if (Settings.ShowStatus)
            {
                StatusBar.Visible = true;
            }

            return _browser;
        }

        public override Uri GetUrl()
        {
            return _browser?.webBrowser.Document?.Url;
        }

        public override string FireEvent(string name, object value)
        {
            return IEMethods.FireEvent(_browser.webBrowser, name, value);
        }

        public override void FireEventBackground(string name, object value)
        {
            LogInformation(@"Fire background event: {event}", name);
            IEMethods.FireEvent(_browser.webBrowser, name, value);
        }

        public override void ExecCommand(string name)
        {
            _browser.webBrowser.Document?.ExecCommand(name, false, null);
        }

        public override void ReloadBrowser()
        {
            _browser.webBrowser.Refresh(WebBrowserRefreshOption.Completely);
        }

        public override void OnClose()
        {
        }

        /// <summary>
        /// This window stays disabled until the child's close enables it again.
        /// </summary>
        public override void SetModalChild(BrowserBase child)
        {
            ModalChild = child;
            DisableBrowser();
        }
    }
}
