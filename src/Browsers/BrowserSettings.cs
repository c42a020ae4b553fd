/*
 * Options for opening one browser window: its URL, size, flags and related windows. Parent and
 * Opener are skipped in JSON, so serialized settings name the parent only through ParentBrowserId.
 */
using System.Drawing;
using Newtonsoft.Json;

namespace PeldeRen.Browsers
{
    public class BrowserSettings
    {
        [JsonIgnore]
        public BrowserBase Parent { get; set; }

        public string ParentBrowserId => Parent?.GetWindowId();
        public System.Uri Url { get; set; }
        public bool Modal { get; set; }
        public int Width { get; set; }
        public int Height { get; set; }
        public bool Maximized { get; set; }
        public bool ShowStatus { get; set; }
        public string WindowArguments { get; set; }
        [JsonIgnore]
        public BrowserBase Opener { get; set; }

        public Rectangle Dimensions { get; set; }
        /// <summary>
        /// Both default to true; HandlePosition and UpdateCloseButton read them.
        /// </summary>
        public bool Resizable { get; set; } = true;
        public bool Closable { get; set; } = true;
    }
}
