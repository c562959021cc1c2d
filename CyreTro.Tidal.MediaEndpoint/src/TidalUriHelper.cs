using System;

using CyreTro.Os.App;

namespace CyreTro.Tidal.MediaEndpoint
{
    /// <summary>
    /// This class assists with parsing URIs, as there are two URI sources.
    /// Sometimes a track will be at the root of MediaDatum because it was loaded
    /// via a push onto the playlist.  This class provides a method for parsing out
    /// the track id from the resulting URI.
    /// </summary>
    class TidalUriHelper
    {
        public TidalUriHelper(ITagManager aTagManager)
        {
            iTagManager = aTagManager;
        }

        public bool IsTrack(IMediaDatum aMediaDatum)
        {
            return aMediaDatum[iTagManager.Audio.Uri] != null && aMediaDatum[iTagManager.Audio.Uri].Value.StartsWith(kScheme + "://track?");
        }

        public uint GetTrackId(IMediaDatum aMediaDatum)
        {
            Do.Assert(IsTrack(aMediaDatum));

            var lUri = aMediaDatum[iTagManager.Audio.Uri].Value;
            var lQuery = Lri.ParseQuery(lUri.Substring((kScheme + "://track?").Length));
            // This throws if trackId is absent or is not a valid unsigned 32-bit number.
            return UInt32.Parse(lQuery["trackId"]);
        }

        private readonly ITagManager iTagManager;
        private const string kScheme = "tidal";
    }
}
