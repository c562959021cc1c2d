/*
 * Holds the API key, base URL, log and thread for Echo Nest lookups, and starts a new
 * EchoNestArtistQuery for each artist asked for. The three-argument constructor fills in the
 * default v4 API base URL.
 */
using ohLog;
using CyreTro.Os.App;

namespace Peldevio.Kazoo.Info.EchoNest
{
    public class EchoNestDataSource : IRelatedImagesSource
    {
        private const string kDefaultBaseUrl = "http://developer.echonest.com/api/v4/";

        private readonly string iBaseUrl;
        private readonly string iApiKey;
        private readonly ILog iLog;
        private readonly IWatchableThread iThread;

        public EchoNestDataSource(IWatchableThread aThread, ILog aLog, string aApiKey) : this(aThread, aLog, aApiKey, kDefaultBaseUrl)
        {
        }

        public EchoNestDataSource(IWatchableThread aThread, ILog aLog, string aApiKey, string aBaseUrl)
        {
            iThread = aThread;
            iLog = aLog;
            iApiKey = aApiKey;
            iBaseUrl = aBaseUrl;
        }

        /// <summary>
        /// Each call sends a fresh request. The caller owns the returned query and disposes it to
        /// cancel the request and release the watchable.
        /// </summary>
        public IRelatedImages GetRelatedImages(string aArtistName)
        {
            return new EchoNestArtistQuery(iLog, iThread, aArtistName, iApiKey, iBaseUrl);
        }
    }
}
