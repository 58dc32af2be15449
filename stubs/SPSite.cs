// Stand-in for SharePoint's sites, webs and request context (Microsoft.SharePoint). Sites live in memory
// for the process, one per site URL, created empty when first opened.
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Web;

namespace Microsoft.SharePoint
{
    public class SPSite
    {
        private static readonly Dictionary<string, SPWeb> s_RootWebs = new Dictionary<string, SPWeb>(StringComparer.OrdinalIgnoreCase);

        public SPSite(string requestUrl)
        {
            string url = new Uri(requestUrl).GetLeftPart(UriPartial.Authority);
            lock (s_RootWebs)
            {
                SPWeb web;
                if (!s_RootWebs.TryGetValue(url, out web))
                    s_RootWebs[url] = web = new SPWeb(url);
                RootWeb = web;
            }
        }

        public SPWeb RootWeb { get; private set; }
    }

    public class SPWeb
    {
        private readonly string url;

        internal SPWeb(string url)
        {
            this.url = url;
            Lists = new SPListCollection(this);
        }

        public SPListCollection Lists { get; private set; }

        public SPSite Site
        {
            get { return new SPSite(url); }
        }
    }

    /// <summary>
    /// The site of the request URL, its root web, and the list named in the path as Lists/&lt;name&gt;/.
    /// </summary>
    public class SPContext
    {
        public static SPContext Current
        {
            get { return HttpContext.Current == null ? null : GetContext(HttpContext.Current); }
        }

        public static SPContext GetContext(HttpContext context)
        {
            SPContext spContext = new SPContext();
            spContext.Site = new SPSite(context.Request.Url.ToString());
            spContext.Web = spContext.Site.RootWeb;
            Match match = Regex.Match(context.Request.Path, "/Lists/([^/]+)/", RegexOptions.IgnoreCase);
            if (match.Success)
                spContext.List = spContext.Web.Lists.Find(l => string.Equals(l.Title, match.Groups[1].Value, StringComparison.OrdinalIgnoreCase));
            return spContext;
        }

        public SPSite Site { get; private set; }
        public SPWeb Web { get; private set; }
        public SPList List { get; private set; }
    }
}
