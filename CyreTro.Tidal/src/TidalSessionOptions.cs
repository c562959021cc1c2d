/*
 * Settings for a session: three base URIs that start from the static defaults, plus the
 * application token and client unique key given to the constructor.
 */
using System;

namespace CyreTro.Tidal
{
    public class TidalSessionOptions
    {
        public TidalSessionOptions(string aApplicationToken, string aUniqueKey)
        {
            BaseUri = kDefaultBaseUri;
            ArtworkBaseUri = kDefaultArtworkBaseUri;
            ImageServiceBaseUri = kDefaultImageServiceBaseUri;

            ApplicationToken = aApplicationToken;
            ClientUniqueKey = aUniqueKey;
        }

        public String BaseUri { get; set; }

        public String ArtworkBaseUri { get; set; }

        public String ImageServiceBaseUri { get; set; }

        public String ApplicationToken { get; set; }

        public String ClientUniqueKey { get; set; }

        /// <summary>
        /// These defaults are public mutable statics, so changing one affects only options
        /// constructed afterwards.
        /// </summary>
        public static String kDefaultBaseUri = "https://api.tidalhifi.com/v1";

        public static String kDefaultArtworkBaseUri = "http://images.tidalhifi.com/im/im";

        public static String kDefaultImageServiceBaseUri = "http://resources.wimpmusic.com/images";
    }
}
