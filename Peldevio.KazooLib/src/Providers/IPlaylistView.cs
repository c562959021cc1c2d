/*
 * Adds playing, selected and buffering state to a draggable list item, each with a readable flag
 * and a write-only callback setter.
 */
using System;

namespace Peldevio.KazooLib.Providers
{
    public interface IPlaylistView<T> : IDraggableListItem<T>
    {
        bool PresetPlaying { get; }

        bool PresetSelected { get; }

        bool PresetBuffering { get; }

        Action<bool> PlayingAction { set; }

        Action<bool> SelectedAction { set; }

        Action<bool> BufferingAction { set; }
    }
}
