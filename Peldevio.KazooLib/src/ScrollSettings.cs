/*
 * Plain scroll settings; only code in this assembly can set the scroller position.
 */
using CyreTro.Os.App;
using Peldevio.KazooLib.Lib;
using CyreTro.Av;
using CyreTro.Os;

namespace Peldevio.KazooLib
{
    public class ScrollSettings : IScrollSettings
    {
        public int ScrollerPosition { get; internal set; }
    }
}
