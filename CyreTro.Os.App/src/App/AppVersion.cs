/*
 * An immutable three-part version number for IAppVersion; major, minor and build are fixed at
 * construction and read back unchanged through the properties.
 */
namespace CyreTro.Os.App
{
    public class AppVersion : IAppVersion
    {
        private readonly uint iMajor;
        private readonly uint iMinor;
        private readonly uint iBuild;

        public AppVersion(uint aMajor, uint aMinor, uint aBuild)
        {
            iMajor = aMajor;
            iMinor = aMinor;
            iBuild = aBuild;
        }

        public uint Major
        {
            get { return iMajor; }
        }

        public uint Minor
        {
            get { return iMinor; }
        }

        public uint Build
        {
            get { return iBuild; }
        }
    }
}
