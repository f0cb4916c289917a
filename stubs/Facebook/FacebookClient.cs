/*
 * Replacement for the Facebook SDK's client, which the package registry does not serve. It holds
 * only the members that FB_Auth calls: it builds the OAuth dialog and sign-out URLs and makes real
 * Graph API GET requests, to https://graph.facebook.com/ or to FACEBOOK_GRAPH_URL when that is set.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;

namespace Facebook
{
    public class FacebookClient
    {
        public string AppId { get; set; }
        public string AppSecret { get; set; }
        public string AccessToken { get; set; }

        public Uri GetLoginUrl(IDictionary<string, object> parameters)
        {
            return WithQuery("https://www.facebook.com/dialog/oauth", parameters);
        }

        public Uri GetLogoutUrl(IDictionary<string, object> parameters)
        {
            return WithQuery("https://www.facebook.com/logout.php", parameters);
        }

        /// <summary>
        /// Returns the response's JSON text; an error status throws a WebException.
        /// </summary>
        public object Get(string path)
        {
            string graph = Environment.GetEnvironmentVariable("FACEBOOK_GRAPH_URL") ?? "https://graph.facebook.com/";
            using (var web = new WebClient())
                return web.DownloadString(graph + path + "?access_token=" + Uri.EscapeDataString(AccessToken));
        }

        private static Uri WithQuery(string address, IDictionary<string, object> parameters)
        {
            return new Uri(address + "?" + string.Join("&", parameters.Select(p =>
                Uri.EscapeDataString(p.Key) + "=" + Uri.EscapeDataString(Convert.ToString(p.Value)))));
        }
    }
}
