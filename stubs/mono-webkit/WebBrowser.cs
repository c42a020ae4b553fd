// Stand-in for a web engine under Mono, whose WebBrowser control has none here: Mono's
// Mono.WebBrowser.Manager loads this assembly ("mono-webkit") when MONO_BROWSER_ENGINE=webkit
// and makes its Mono.WebKit.WebBrowser. It renders nothing and runs no script. A navigation
// raises LoadStarted, reads the page where this machine can (a file, or an http page that
// answers), then raises LoadCommited and LoadFinished on the thread that navigated; the document
// answers its address and its <title>. Document text is shown as about:blank. A reload shows the
// same document again. InvokeScript answers null. Members that no caller reaches do nothing.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using Mono.WebBrowser;
using Mono.WebBrowser.DOM;

namespace Mono.WebKit
{
    public class WebBrowser : IWebBrowser
    {
        private int _navigation;
        private string _url = "about:blank";
        private string _html = "";

        public WebBrowser()
        {
            Navigation = Dom.Create<INavigation>(new Dictionary<string, Func<object[], object>>
            {
                ["Go"] = args => args[0] is string url ? Go(url) : null,
                ["Reload"] = args => Reload(),
                ["get_HistoryCount"] = args => 0,
            });
        }

        public bool Initialized { get; private set; }
        public IWindow Window => null;
        public IDocument Document { get; private set; }
        public bool Offline { get; set; }
        public INavigation Navigation { get; }

        public bool Load(IntPtr handle, int width, int height)
        {
            Initialized = true;
            return true;
        }

        public void Shutdown() { }
        public void FocusIn(FocusOption focus) { }
        public void FocusOut() { }
        public void Activate() { }
        public void Deactivate() { }
        public void Resize(int width, int height) { }
        public void ExecuteScript(string script) { }

        public void Render(byte[] data)
        {
            Render(Encoding.UTF8.GetString(data));
        }

        public void Render(string html)
        {
            Render(html, "about:blank", "text/html");
        }

        public void Render(string html, string uri, string contentType)
        {
            LoadStarted?.Invoke(this, new LoadStartedEventArgs(uri, ""));
            Show(++_navigation, uri, html);
        }

        /// <summary>
        /// The page is read in the background; the load events come back on the navigating
        /// thread's context, as an engine's would.
        /// </summary>
        private object Go(string url)
        {
            var navigation = ++_navigation;
            LoadStarted?.Invoke(this, new LoadStartedEventArgs(url, ""));
            var context = SynchronizationContext.Current;
            if (context == null)
            {
                Show(navigation, url, Read(url));
                return null;
            }

            Task.Run(() => Read(url)).ContinueWith(read => context.Post(state => Show(navigation, url, read.Result), null));
            return null;
        }

        /// <summary>
        /// The current document again, as from a cache: no new navigation starts (WinForms under
        /// Mono reloads the page whenever the control is refreshed, for example when a dialog
        /// disables its window), the load finishes again.
        /// </summary>
        private object Reload()
        {
            if (Document != null)
            {
                LoadFinished?.Invoke(this, new LoadFinishedEventArgs(_url));
            }

            return null;
        }

        private static string Read(string url)
        {
            try
            {
                var uri = new Uri(url);
                if (uri.IsFile)
                {
                    return File.ReadAllText(uri.LocalPath);
                }

                if (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps)
                {
                    using (var client = new System.Net.WebClient { Encoding = Encoding.UTF8 })
                    {
                        return client.DownloadString(uri);
                    }
                }
            }
            catch (System.Exception e) when (e is IOException || e is WebException || e is UriFormatException || e is UnauthorizedAccessException)
            {
            }

            return "";
        }

        /// <summary>
        /// A later navigation wins over one still being read.
        /// </summary>
        private void Show(int navigation, string url, string html)
        {
            if (navigation != _navigation)
            {
                return;
            }

            _url = url;
            _html = html;
            var match = Regex.Match(html, "<title[^>]*>(.*?)</title>", RegexOptions.IgnoreCase | RegexOptions.Singleline);
            var title = match.Success ? WebUtility.HtmlDecode(match.Groups[1].Value).Trim() : "";
            var element = Dom.Create<IElement>(new Dictionary<string, Func<object[], object>>
            {
                ["get_OuterHTML"] = args => _html,
                ["set_OuterHTML"] = args =>
                {
                    Render((string)args[0], "about:blank", "text/html");
                    return null;
                },
            });
            Document = Dom.Create<IDocument>(new Dictionary<string, Func<object[], object>>
            {
                ["get_Url"] = args => url,
                ["get_Title"] = args => title,
                ["get_Body"] = args => element,
                ["get_DocumentElement"] = args => element,
            });
            LoadCommited?.Invoke(this, new LoadCommitedEventArgs(url));
            LoadFinished?.Invoke(this, new LoadFinishedEventArgs(url));
        }

        // The engine raises only the load events.
#pragma warning disable CS0067
        public event NodeEventHandler KeyDown;
        public event NodeEventHandler KeyPress;
        public event NodeEventHandler KeyUp;
        public event NodeEventHandler MouseClick;
        public event NodeEventHandler MouseDoubleClick;
        public event NodeEventHandler MouseDown;
        public event NodeEventHandler MouseEnter;
        public event NodeEventHandler MouseLeave;
        public event NodeEventHandler MouseMove;
        public event NodeEventHandler MouseUp;
        public event EventHandler Focus;
        public event CreateNewWindowEventHandler CreateNewWindow;
        public event AlertEventHandler Alert;
        public event LoadStartedEventHandler LoadStarted;
        public event LoadCommitedEventHandler LoadCommited;
        public event ProgressChangedEventHandler ProgressChanged;
        public event LoadFinishedEventHandler LoadFinished;
        public event StatusChangedEventHandler StatusChanged;
        public event SecurityChangedEventHandler SecurityChanged;
        public event ContextMenuEventHandler ContextMenuShown;
        public event NavigationRequestedEventHandler NavigationRequested;
#pragma warning restore CS0067
    }

    /// <summary>
    /// A DOM object of the given interface whose members are the given functions, by member name
    /// (get_X and set_X for properties); any other member does nothing and answers its type's
    /// default.
    /// </summary>
    internal class Dom : RealProxy
    {
        private readonly Dictionary<string, Func<object[], object>> _members;

        private Dom(Type type, Dictionary<string, Func<object[], object>> members) : base(type)
        {
            _members = members;
        }

        public static T Create<T>(Dictionary<string, Func<object[], object>> members)
        {
            return (T)new Dom(typeof(T), members).GetTransparentProxy();
        }

        public override IMessage Invoke(IMessage message)
        {
            var call = (IMethodCallMessage)message;
            var returnType = ((System.Reflection.MethodInfo)call.MethodBase).ReturnType;
            var result = _members.TryGetValue(call.MethodName, out var member) ? member(call.Args)
                : returnType.IsValueType && returnType != typeof(void) ? Activator.CreateInstance(returnType) : null;
            return new ReturnMessage(result, null, 0, call.LogicalCallContext, call);
        }
    }
}
