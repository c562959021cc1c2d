using System;
using System.Collections.Generic;

namespace Peldevio.KazooLib.Providers
{
    /// <summary>
    /// Tells how a row in a draggable list is drawn: a track, the last track of a group, a group
    /// header, or a track alone.
    /// </summary>
    public enum DraggableListItemType
    {
        TRACK,
        LASTTRACK,
        HEADER,
        SINGLETRACK
    }

    /// <summary>
    /// A row in a draggable list; ValueGroup holds the values a header row stands for.
    /// </summary>
    public interface IDraggableListItem<T> : IDisposable
    {
        T Value { get; }

        IEnumerable<T> ValueGroup { get; }

        DraggableListItemType MediaPresetDisplayType { get; set; }

        string Subtitle { get; set; }

        int Index { get; }

        int YPosition { get; set; }

        /// <summary>
        /// Where the row ends vertically, from YPosition and ItemHeight.
        /// </summary>
        int YEndPosition { get; }

        int ItemHeight { get; }

        // index of the header for tracks
        int GroupIndex { get; set; }

        // the index of its position in the list
        int ListIndex { get; set; }

        // show sort indicator
        bool IsSorting { get; set; }

        bool Selected { get; set; }

        void ItemClicked();
    }
}
