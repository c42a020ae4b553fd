/*
 * Lets code in this assembly call the WebBrowser's protected Dispose(bool) directly.
 */
using System.Windows.Forms;

namespace PeldeRen.Browsers.Forms
{
    public class WebBrowserD : WebBrowser
    {
        internal void Dispose(bool disposing)
        {
            base.Dispose(disposing);
        }
    }

}
