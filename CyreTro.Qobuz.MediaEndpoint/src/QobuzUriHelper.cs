/*
 * Recognises media data whose Uri tag holds a Qobuz track URI, and extracts the track id from it.
 */
using System;
using CyreTro.Os.App;

namespace CyreTro.Qobuz.MediaEndpoint
{
    internal class QobuzUriHelper
    {
        private readonly ITagManager iTagManager;

        public QobuzUriHelper(ITagManager aTagManager)
        {            
            iTagManager = aTagManager;
        }

        public bool IsTrack(IMediaDatum aMediaDatum)
        {
            return aMediaDatum[iTagManager.Audio.Uri] != null && aMediaDatum[iTagManager.Audio.Uri].Value.StartsWith("qobuz://track?");
        }

        public string GetTrackId(IMediaDatum aMediaDatum)
        {
            Do.Assert(IsTrack(aMediaDatum));

            string uri = aMediaDatum[iTagManager.Audio.Uri].Value;

            const string lrisPrefix = "qobuz://track?";

            var lri = Lri.ParseQuery(uri.Substring(lrisPrefix.Length));

            return lri["trackId"];
        }
    }
}
