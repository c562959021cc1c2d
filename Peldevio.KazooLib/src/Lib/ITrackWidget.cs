/*
 * Describes a selectable track control that is filled from a media item and exposes its container.
 */
using CyreTro.Os.App;
using Peldevio.KazooLib.Views.ContentItemView;

namespace Peldevio.KazooLib.Lib
{
    public interface ITrackWidget : IControl, ISelectableListItem
    {
        void SetValue(IMediaDatum aMediaDatum);

        CyreTro.Org.JContainer Container { get; }
    }
}
