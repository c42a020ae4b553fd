/*
 * Script-facing object for one browser window. The page calls Execute with a method name and a
 * JSON argument string, and the call is dispatched by reflection to the matching method on the
 * shared SharedBrowserObjectMethods instance, with the window passed first. Results travel back as
 * JSON text.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using PeldeRen.Browsers.Global;
using Newtonsoft.Json;
using Serilog;

namespace PeldeRen.Browsers
{
    [ComVisible(true)]
    public class BrowserObject
    {
        private readonly BrowserBase _browser;

        /// <summary>
        /// Constructing it registers the window with GlobalBrowserInfo; BrowserBase does this in
        /// its own constructor.
        /// </summary>
        public BrowserObject(BrowserBase browser)
        {
            _browser = browser;
            GlobalBrowserInfo.OpenBrowser(browser);
        }
        
        public bool Browser { get; set; } = true;

        public object Execute(string name, string parameters)
        {
            return ExecuteBrowser(_browser, name, parameters);
        }

        public static object ExecuteBrowser(BrowserBase browser, string name, string parameters)
        {
            // An unknown method name throws EntryPointNotFoundException.
            if (!SharedBrowserObjectMethods.MethodsDictionary.TryGetValue(name, out var methodInfo))
            {
                throw new System.EntryPointNotFoundException();
            }

            var parameterInfos = methodInfo.GetParameters();
            object deserializedParameters = null;
            try
            {
                // A null parameters string passes null as the second argument rather than failing;
                // a method taking only the browser ignores the parameters.
                if (parameters != null && parameterInfos.Length == 2)
                {
                    // The JSON is bound to the declared type of the method's second parameter.
                    deserializedParameters = JsonConvert.DeserializeObject(parameters, parameterInfos[1].ParameterType);
                }
            }
            catch (Exception e)
            {
                browser.LogFatal($"Error in ExecuteBrowser: {name}: {parameters}. {e}");
                // Bad JSON is logged together with the method name and arguments, then rethrown as
                // an ArgumentException.
                throw new ArgumentException($"Error in ExecuteBrowser: {name}, see log for more information", e.ToString());
            }

            object[] methodParameters = parameterInfos.Length == 2
                    ? new object[] { browser, deserializedParameters } 
                    : new object[] { browser };
            var result = methodInfo.Invoke(GlobalBrowserInfo.SharedBrowserObjectMethods, methodParameters);

            // A null result stays null; anything else is serialized, so a bool true comes back as
            // the string "true".
            return result == null ? null : JsonConvert.SerializeObject(result);
        }

    }

}
