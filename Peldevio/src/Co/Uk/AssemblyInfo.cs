using System;

namespace Peldevio.Co.Uk
{
    /// <summary>
    /// The program's version, product name (which also sets the build quality) and the id that
    /// names its user data folder.
    /// </summary>
    static class AssemblyInfo
    {
        public static readonly Version Version = new Version(1, 0, 0);
        public const string Product = "Kazoo";
        public const string Title = "Kazoo";
    }
}
