/*
 * Bundles the product name, the version string and the platform services given at construction,
 * and hands them back unchanged through read-only properties. Nothing is computed or checked, so
 * callers get exactly what they passed in.
 */
namespace CyreTro.Runner.Framework
{
    public class Helper : IHelper
    {
        private readonly string iProduct;
        private readonly string iVersion;
        private readonly ISystemInfo iSystemInfo;
        private readonly IPlatformPaths iPlatformPaths;
        /// <summary>
        /// Stays null when the four-argument constructor is used, so NetworkInfo then returns null.
        /// </summary>
        private readonly INetworkInfo iNetworkInfo;

        /// <summary>
        /// aVersion is "major.minor.build". The log is UserLog's.
        /// </summary>
        public Helper(string aProduct, string aVersion, ISystemInfo aSystemInfo, IPlatformPaths aPlatformPaths)
            : this(aProduct, aVersion, aSystemInfo, null, aPlatformPaths)
        {
        }

        /// <summary>
        /// aNetworkInfo is the platform's; the platform gives it this helper's log.
        /// </summary>
        public Helper(string aProduct, string aVersion, ISystemInfo aSystemInfo, INetworkInfo aNetworkInfo, IPlatformPaths aPlatformPaths)
        {
            iProduct = aProduct;
            iVersion = aVersion;
            iSystemInfo = aSystemInfo;
            iNetworkInfo = aNetworkInfo;
            iPlatformPaths = aPlatformPaths;
        }

        public INetworkInfo NetworkInfo
        {
            get { return iNetworkInfo; }
        }

        /// <summary>
        /// No field holds the log: each read returns UserLog.Instance rather than any log passed to
        /// the constructor.
        /// </summary>
        public ohLog.ILog Log
        {
            get { return UserLog.Instance; }
        }

        public IPlatformPaths PlatformPaths
        {
            get { return iPlatformPaths; }
        }

        public string Product
        {
            get { return iProduct; }
        }

        /// <summary>
        /// Returned as given; the constructor never checks that it has the major.minor.build form.
        /// </summary>
        public string Version
        {
            get { return iVersion; }
        }

        public ISystemInfo SystemInfo
        {
            get { return iSystemInfo; }
        }
    }
}
