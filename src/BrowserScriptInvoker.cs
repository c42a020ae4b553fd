using System.Runtime.InteropServices;
using System.Windows.Forms;
using PeldeRen.Browsers;

namespace PeldeRen
{
    /// <summary>
    /// The scripting object of the main window: the legacy calls of ScriptInvoker, and through
    /// Execute the page API of the main window's BrowserObject.
    /// </summary>
    [ComVisible(true)]
    public class BrowserScriptInvoker : ScriptInvoker
    {
        public string applicationName = "PeldeRen";

        public string UserAgent { get; set; }

        public FormMain FormMain { get; set; }

        public object Execute(string name, string parameters)
        {
            return FormMain.BrowserObject.Execute(name, parameters);
        }

        /// <summary>
        /// Tells the page that the window gained or lost the focus, as Framework_onfocus or
        /// Framework_onblur.
        /// </summary>
        public void OnFocusChanged(Form form, bool focused)
        {
            fireEvent(focused ? "onfocus" : "onblur");
        }

        /// <summary>
        /// Found by name by Browser when the page title changes.
        /// </summary>
        public void onDocumentTitleChanged(string title)
        {
            updateTitle();
        }

        /// <summary>
        /// Found by name by Browser when a page has loaded, which gives it a new title too.
        /// </summary>
        public void onLocationChanged()
        {
            updateTitle();
        }

        /// <summary>
        /// The window shows "page title (applicationName)", or only applicationName while the
        /// page has no title.
        /// </summary>
        public void updateTitle()
        {
            var title = Browser.webBrowser.Document?.Title;
            if (string.IsNullOrEmpty(title))
            {
                FormMain.Text = applicationName;
                return;
            }

            FormMain.SetTitle(title);
        }
    }
}
