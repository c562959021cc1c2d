/*
 * Carries the base address and application token for a session; BaseUri starts from
 * kDefaultBaseUri but can be set per instance.
 */
using System;

namespace CyreTro.Qobuz
{
    public class QobuzSessionOptions
    {
        /// <summary>
        /// Static and writable, so changing it affects only options created afterwards.
        /// </summary>
        public static String kDefaultBaseUri = "https://www.qobuz.com/api.json/0.2"; 

        public QobuzSessionOptions(String aApplicationToken)
        {
            BaseUri = kDefaultBaseUri;
            ApplicationToken = aApplicationToken;
        }

        public String BaseUri { get; set; }
        public String ApplicationToken { get; set; }

    }
}
