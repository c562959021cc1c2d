using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace CyreTro.Os.App
{
    /// <summary>
    /// Serves the files under one folder whose extensions have a mime type; aPath holds the
    /// segments of that folder, combined in order.
    /// </summary>
    public class ResourceFolder
    {
        private readonly Dictionary<string, string> iMimeTypesByExtension;
        private readonly string iRoot;

        public ResourceFolder(Dictionary<string, string> aMimeTypesByExtension, string[] aPath)
        {
            iMimeTypesByExtension = aMimeTypesByExtension;
            iRoot = Path.Combine(aPath);
        }

        /// <summary>
        /// Null when the file is missing, its extension unknown or the path climbs out of the
        /// folder. The time is whole seconds in UTC, as the Last-Modified header carries it.
        /// </summary>
        public IXappResource GetResource(ILri aLri)
        {
            if (!aLri.Any() || aLri.Contains(".."))
            {
                return null;
            }
            string path = Path.Combine(new string[] { iRoot }.Concat(aLri).ToArray());
            string mimeType;
            if (!iMimeTypesByExtension.TryGetValue(Path.GetExtension(path).ToLowerInvariant(), out mimeType) || !File.Exists(path))
            {
                return null;
            }
            DateTime modified = File.GetLastWriteTimeUtc(path);
            modified = new DateTime(modified.Ticks - modified.Ticks % TimeSpan.TicksPerSecond, DateTimeKind.Utc);
            return new XappResource(File.ReadAllBytes(path), mimeType, modified);
        }
    }
}
