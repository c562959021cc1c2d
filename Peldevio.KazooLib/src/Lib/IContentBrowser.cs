/*
 * Disposable content navigator that exposes watchable back, view change, home and title state, and
 * moves to a media item or back.
 */
using System;
using CyreTro.Os.App;

namespace Peldevio.KazooLib.Lib
{
    public interface IContentBrowser : IDisposable
    {
        IWatchable<bool> BackAvailable { get; }
        IWatchable<bool> ViewChangeAvailable { get; }
        IWatchable<bool> IsHome { get; }
        IWatchable<string> Title { get; }

        void NavigateToMedia( IMediaDatum aMediaDatum, ITag aParentTag, int aScrollPosition );
        void NavigateBack();
    }
}
