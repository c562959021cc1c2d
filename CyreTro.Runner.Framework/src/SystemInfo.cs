/*
 * Detects the platform once, in the constructor, and returns that stored value afterwards.
 */
using System;

namespace CyreTro.Runner.Framework
{
    /// <summary>
    /// The operating system the runner is on.
    /// </summary>
    public class SystemInfo : ISystemInfo
    {
        private readonly EPlatformId iPlatform;

        public SystemInfo()
        {
            if (OperatingSystem.IsWindows())
            {
                iPlatform = EPlatformId.EWindows;
            }
            else if (OperatingSystem.IsMacOS())
            {
                iPlatform = EPlatformId.EMacOs;
            }
            else
            {
                // Any platform that is neither Windows nor macOS is reported as Linux, with no
                // further check.
                iPlatform = EPlatformId.ELinux;
            }
        }

        public EPlatformId Platform
        {
            get { return iPlatform; }
        }
    }
}
