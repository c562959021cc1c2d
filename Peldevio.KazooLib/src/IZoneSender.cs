using CyreTro.Os.App;

namespace Peldevio.KazooLib
{
}
