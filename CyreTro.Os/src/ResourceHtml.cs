using System;
using System.Text;

using CyreTro.Os.App;

namespace CyreTro.Os
{
    /// <summary>
    /// A page made in memory. Its time is kept in UTC whole seconds, as Last-Modified carries it,
    /// so an If-Modified-Since of that time compares equal.
    /// </summary>
    public class ResourceHtml : IXappResource
    {
        private readonly byte[] iBytes;
        private readonly DateTime iLastModifiedTime;

        public ResourceHtml(string aHtml, DateTime aLastModified)
        {
            iBytes = Encoding.UTF8.GetBytes(aHtml);
            DateTime utc = aLastModified.ToUniversalTime();
            iLastModifiedTime = new DateTime(utc.Ticks - utc.Ticks % TimeSpan.TicksPerSecond, DateTimeKind.Utc);
        }

        public DateTime LastModifiedTime
        {
            get { return iLastModifiedTime; }
        }

        public byte[] Bytes
        {
            get { return iBytes; }
        }

        public string MimeType
        {
            get { return "text/html; charset=utf-8"; }
        }
    }

    /// <summary>
    /// Sends the browser from a bare /res/&lt;app&gt; to the app's index page.
    /// </summary>
    public class ResourceRedirectApp : ResourceHtml
    {
        public ResourceRedirectApp(string aAppId)
            : base(Redirect(string.Format("/res/{0}/index.html", Uri.EscapeDataString(aAppId))), DateTime.Now)
        {
        }

        internal static string Redirect(string aUri)
        {
            return string.Format("<!DOCTYPE html><html><head><script>window.location.replace('{0}');</script></head></html>", aUri);
        }
    }

    /// <summary>
    /// Sends a browser without a user to the system login page, which returns to the app.
    /// </summary>
    public class ResourceRedirectLogin : ResourceHtml
    {
        public ResourceRedirectLogin(string aAppId)
            : base(ResourceRedirectApp.Redirect(string.Format("/res/system/login.html?app={0}", Uri.EscapeDataString(aAppId))), DateTime.Now)
        {
        }
    }
}
