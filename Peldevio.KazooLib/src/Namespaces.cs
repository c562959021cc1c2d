// Namespaces this library imports that hold no types here or in the parts it uses (stubs/Devices
// holds the network stack's). An empty namespace exists only in the assembly that declares it.

namespace CyreTro.Av.KazooRemote.Model { }
namespace CyreTro.Av.Sc { }
namespace CyreTro.Av.Song { }
namespace CyreTro.Av.Topology2 { }
namespace CyreTro.Media { }
namespace CyreTro.Os.Av { }
namespace CyreTro.Os.Platform { }
namespace CyreTro.Os.Resource { }
namespace CyreTro.Os.Runner { }
namespace CyreTro.Os.Topology { }
namespace CyreTro.Registry { }
namespace ohOs.App.V1 { }
namespace Peldevio.KazooLib.Screens { }
namespace Peldevio.KazooLib.Tabs { }
namespace Peldevio.KazooLib.Website { }
namespace Peldevio.KazooLib.Views.PresetView { }
