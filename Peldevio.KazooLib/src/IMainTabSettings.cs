/*
 * Serialisable main tab settings: the now playing view flag and the current source type.
 */
using CyreTro.Av;
using CyreTro.Os.App;
using Peldevio.KazooLib.Lib;

namespace Peldevio.KazooLib
{
    public interface IMainTabSettings : ISerialisableSettings
    {
        bool NowPlayingView { get; }
        SourceType CurrentSourceType { get; }
    }
}
