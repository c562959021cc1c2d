/*
 * Serialisable settings holding one saved scroller position.
 */
using CyreTro.Os.App;
using Peldevio.KazooLib.Lib;

namespace Peldevio.KazooLib
{
    public interface IScrollSettings : ISerialisableSettings
    {
        int ScrollerPosition { get; }
    }
}
