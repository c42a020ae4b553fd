/*
 * Extends the framework WebClient with a 30-minute timeout on each request and a proxy chosen from
 * global settings when the client is built.
 */
using System;
using System.Net;

namespace PeldeRen
{
    public class WebClient : System.Net.WebClient
    {
        protected override WebRequest GetWebRequest(Uri address)
        {
            var request = base.GetWebRequest(address);
            request.Timeout = (int)TimeSpan.FromMinutes(30).TotalMilliseconds;  // 30 mins
            return request;
        }

        public WebClient()
        {
            // When the proxy setting is off, or a manual host is left empty, the base client's
            // default proxy is kept.
            if (!PeldeRen.Settings.Global.UseProxy)
            {
                return;
            }

            if (PeldeRen.Settings.Global.UseSystemProxy)
            {
                var SystemProxy = WebRequest.DefaultWebProxy;
                // Both proxy kinds send the current Windows user's default credentials.
                SystemProxy.Credentials = CredentialCache.DefaultCredentials;
                this.Proxy = SystemProxy;
            }
            else
            {
                if (PeldeRen.Settings.Global.ProxyHost == "")
                {
                    return;
                }
                var ManualProxy = new WebProxy(PeldeRen.Settings.Global.ProxyHost,
                    PeldeRen.Settings.Global.ProxyPort);
                ManualProxy.Credentials = CredentialCache.DefaultCredentials;
                this.Proxy = ManualProxy;
            }
        }
    }
}
