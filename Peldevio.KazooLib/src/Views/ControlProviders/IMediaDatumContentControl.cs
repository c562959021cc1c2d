/*
 * Describes a disposable control whose content is set from one media item.
 */
using System;

using CyreTro.Os.App;

namespace Peldevio.KazooLib.Views.ControlProviders
{
    interface IMediaDatumContentControl : IControl, IDisposable
    {
        void SetContent(IMediaDatum aContent);
    }
}
