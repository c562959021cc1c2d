/*
 * Wraps a ResourceFolder rooted at one path, giving it a fixed table from file extension to MIME
 * type, and forwards every lookup to it.
 */
using System.Collections.Generic;

using CyreTro.Os.App;

namespace CyreTro.Os
{
    /// <summary>
    /// The framework's own files, served under /res/system.
    /// </summary>
    public class SystemResourceFolder
    {
        private readonly ResourceFolder iFolder;

        public SystemResourceFolder(string aPath)
        {
            // Keys include the leading dot, as in ".png", and only these eight extensions are
            // listed.
            var mimeTypes = new Dictionary<string, string>
            {
                { ".html", "text/html" },
                { ".css", "text/css" },
                { ".js", "text/javascript" },
                { ".png", "image/png" },
                { ".jpg", "image/jpeg" },
                { ".gif", "image/gif" },
                { ".svg", "image/svg+xml" },
                { ".ico", "image/x-icon" }
            };
            iFolder = new ResourceFolder(mimeTypes, new[] { aPath });
        }

        public IXappResource GetResource(ILri aLri)
        {
            return iFolder.GetResource(aLri);
        }
    }
}
