using System;
using System.Drawing;
using System.Windows.Forms;

namespace PeldeRen.Browsers
{
    /// <summary>
    /// A translucent cover over a window while its modal child is open; at start-up it covers the
    /// window fully. It follows the window's moves and size until it is closed.
    /// </summary>
    public class Plexiglass : Form
    {
        private readonly BrowserBase _browser;

        public Plexiglass(BrowserBase browser, bool startUp)
        {
            _browser = browser;
            FormBorderStyle = FormBorderStyle.None;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.Manual;
            BackColor = startUp ? browser.BackColor : Color.Gray;
            Opacity = startUp ? 1 : 0.4;
            Follow(browser, EventArgs.Empty);

            browser.LocationChanged += Follow;
            browser.SizeChanged += Follow;
            Show(browser);
        }

        private void Follow(object sender, EventArgs e)
        {
            Bounds = _browser.RectangleToScreen(_browser.ClientRectangle);
        }

        protected override void OnFormClosed(FormClosedEventArgs e)
        {
            _browser.LocationChanged -= Follow;
            _browser.SizeChanged -= Follow;
            base.OnFormClosed(e);
        }
    }
}
