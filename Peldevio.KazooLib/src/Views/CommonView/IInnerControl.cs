/*
 * Describes a disposable control that displays one draggable list item and can be switched into
 * edit mode.
 */
using System;

using CyreTro.Os.App;
using Peldevio.KazooLib.Providers;

namespace Peldevio.KazooLib.Views.CommonView
{
    public interface IInnerControl<T> : IControl, IDisposable
    {
        void SetValue(IDraggableListItem<T> aItem);

        bool EditMode { set; }
    }
}
