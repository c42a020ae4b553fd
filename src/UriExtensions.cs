using System;
using System.Web;

namespace PeldeRen
{
    public static class UriExtensions
    {
        /// <summary>
        /// The decoded value of the query parameter of that name, ignoring case, or null when the
        /// query does not have it.
        /// </summary>
        public static string GetQueryStringValue(this Uri uri, string name)
        {
            return HttpUtility.ParseQueryString(uri.Query)[name];
        }
    }
}
