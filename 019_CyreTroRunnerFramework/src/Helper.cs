namespace CyreTro.Runner.Framework
{
    public class Helper : IHelper
    {
        private readonly string iProduct;
        private readonly string iVersion;
        private readonly ISystemInfo iSystemInfo;
        private readonly IPlatformPaths iPlatformPaths;

        /// <summary>
        /// aVersion is "major.minor.build". The log is UserLog's.
        /// </summary>
        public Helper(string aProduct, string aVersion, ISystemInfo aSystemInfo, IPlatformPaths aPlatformPaths)
        {
            iProduct = aProduct;
            iVersion = aVersion;
            iSystemInfo = aSystemInfo;
            iPlatformPaths = aPlatformPaths;
        }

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
