/*
 * Holds the API key, base URL, log and thread for last.fm lookups and builds a new
 * LastFmArtistQuery per artist. The three-argument constructor supplies the default 2.0 service
 * root.
 */
using ohLog;
using CyreTro.Os.App;

namespace Peldevio.Kazoo.Info.LastFm
{
    public class LastFmDataSource : IArtistBiographySource
    {
        private const string kDefaultBaseUrl = "http://ws.audioscrobbler.com/2.0/";

        private readonly string iBaseUrl;
        private readonly string iApiKey;
        private readonly ILog iLog;
        private readonly IWatchableThread iThread;

        public LastFmDataSource(IWatchableThread aThread, ILog aLog, string aApiKey) : this(aThread, aLog, aApiKey, kDefaultBaseUrl)
        {
        }

        public LastFmDataSource(IWatchableThread aThread, ILog aLog, string aApiKey, string aBaseUrl)
        {
            iThread = aThread;
            iLog = aLog;
            iApiKey = aApiKey;
            iBaseUrl = aBaseUrl;
        }

        /// <summary>
        /// The query sends its request at once. The caller owns it and disposes it to cancel the
        /// request.
        /// </summary>
        public IArtistBiography GetArtistBiography(string aArtistName)
        {
            return new LastFmArtistQuery(iLog, iThread, aArtistName, iApiKey, iBaseUrl);
        }
    }
}
