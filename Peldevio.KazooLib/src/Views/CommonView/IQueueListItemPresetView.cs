/*
 * Describes a disposable row view for a draggable list item, with containers for the row and its
 * tracks, and switches for sorting, spinners, edit mode, selection and deletion.
 */
using System;

using CyreTro.Os.App;
using CyreTro.Org;
using Peldevio.KazooLib.Providers;

namespace Peldevio.KazooLib.Views.CommonView
{
    public interface IQueueListItemPresetView<T> : IControl, IDisposable
    {
        void SetItem(IDraggableListItem<T> aMediaPresetWrapper);

        void DisableSort();

        /// <summary>
        /// Takes three flags: whether to show the spinner, whether it is for a delete, and whether
        /// the header spinner shows as well.
        /// </summary>
        void ShowSpinner(bool aShow, bool aDeleting, bool aShowHeaderSpinner);

        void SetEditMode(bool aEditMode);

        JDraggableContainer Container { get; }

        JContainer TrackContainer { get; }

        IDraggableListItem<T> MediaPresetWrapper { get; }

        bool Selected { set; }

        bool DeleteInProgress { get; set; }
    }
}
