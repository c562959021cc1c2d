/*
 * Describes a selectable control with a container and a settable title, which raises Clicked with
 * IndexedMediaDatumEventArgs.
 */
using System;

using CyreTro.Os.App;
using Peldevio.KazooLib.Views.ContentItemView;

namespace Peldevio.KazooLib.Lib
{
    public interface IViewControl : IControl, ISelectableListItem
    {
        IContainerControl Container { get; }

        string Title { get; set; }

        event EventHandler<IndexedMediaDatumEventArgs> Clicked;
    }
}
