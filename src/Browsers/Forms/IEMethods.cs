/*
 * Calls a named script function in a WebBrowser document and returns its result as JSON text.
 * FireEvent runs the call on the control's UI thread through Invoke and waits for it. Both methods
 * log errors and return null instead of throwing.
 */
using System;
using System.Windows.Forms;
using Newtonsoft.Json;
using Serilog;

namespace PeldeRen.Browsers.Forms
{
    public static class IEMethods
    {
        private static string FireEventInvoke(WebBrowser browser, string name, object value)
        {
            if (value != null)
            {
                var t = value.GetType();

                // Strings and decimals go to the script unchanged; anything else is sent as JSON
                // text, so an int 5 arrives as the string "5".
                if (t != typeof(string) && t != typeof(decimal))
                {
                    value = JsonConvert.SerializeObject(value);
                }
            }

            try
            {
                if (browser?.Document == null)
                {
                    // Without a loaded document there is no script to call, so the result is null.
                    return null;
                }

                var invokeResult = browser.Document.InvokeScript(name, new[] { value });

                return invokeResult == null ? null : JsonConvert.SerializeObject(invokeResult);
            }
            catch (Exception e)
            {

                Log.Error(e, "FireEventInvoke exception", e.Message);
                return null;
            }
        }

        public static string FireEvent(WebBrowser browser, string name, object value)
        {
            try
            {
                string result = null;
                Action<WebBrowser> action = c =>
               {
                   result = FireEventInvoke(browser, name, value);
               };
                browser.Invoke(action, browser);

                return result;
            }
            catch (Exception e)
            {
                Log.Error(e, "FireEvent exception", e.Message);
                return null;
            }
        }
    }
}
