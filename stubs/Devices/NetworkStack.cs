// Stand-in for the UPnP network stack, which is not part of this project: the names of it that the
// program's files import. A namespace holds a marker type only so that its import resolves.
using System;

namespace CyreTro.Xen
{
    public static class Environment
    {
        /// <summary>
        /// The folder the program runs from.
        /// </summary>
        public static string AppPath
        {
            get { return AppContext.BaseDirectory; }
        }
    }
}

namespace CyreTro.Xen.Net { internal static class Marker { } }
namespace CyreTro.Xen.Cp { internal static class Marker { } }
namespace CyreTro.Xen.Ohm { internal static class Marker { } }
namespace CyreTro.Xen.Diagnostics { internal static class Marker { } }
namespace CyreTro.Widget.Nodes.Dlna { internal static class Marker { } }
namespace CyreTro.MediaServer { internal static class Marker { } }
namespace CyreTro.MediaServer.Search { internal static class Marker { } }
namespace CyreTro.MediaServer.Browse { internal static class Marker { } }
namespace CyreTro.MediaPlayer { internal static class Marker { } }
namespace CyreTro.MediaPlayer.MediaServer { internal static class Marker { } }
namespace CyreTro.MediaPlayer.MediaServer.Net { internal static class Marker { } }
