/*
 * Adapters that let playlist presets and media data be shown in a grouped, draggable list. The two
 * IGroupableListItem classes use the album tag's value as a group header and the artist tag's
 * value as a subtitle, and fall back to an empty string. PlaylistViewItem wraps one preset: it
 * creates a preset state, binds that state's playing, selected and buffering values into cached
 * fields and optional callbacks, reports a row height from its display type, and releases the
 * bindings and the state in Dispose. PresetValueProvider serves pages of a prepared list of items
 * to a dynamic list and answers each request with a task that is already completed.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using CyreTro.Os.App;
using CyreTro.Org;
using Peldevio.KazooLib.Lib;

namespace Peldevio.KazooLib.Providers
{
    public class MediaPresetGroupableListItem : IGroupableListItem<IMediaPreset>
    {
        private ITagManager iTagManager;

        public MediaPresetGroupableListItem(ITagManager aTagManager)
        {
            iTagManager = aTagManager;
        }

        /// <summary>
        /// Returns the album tag's value, or empty when the preset has no metadata or no album tag.
        /// The tag is looked up twice: once to test for null and once to read its value.
        /// </summary>
        public string GetGroupHeader(IMediaPreset aMediaPreset)
        {
            var t = aMediaPreset.Metadata;
            string header = string.Empty;
            if (t != null && t[iTagManager.Audio.Album] != null)
            {
                header = t[iTagManager.Audio.Album].Value;
            }
            return header;
        }

        public string GetSubtitle(IMediaPreset aMediaPreset)
        {
            var t = aMediaPreset.Metadata;
            string subtitle = string.Empty;
            if (t != null && t[iTagManager.Audio.Artist] != null)
            {
                subtitle = t[iTagManager.Audio.Artist].Value;
            }
            return subtitle;
        }
    }

    /// <summary>
    /// Follows the same album and artist rule as MediaPresetGroupableListItem, but indexes the
    /// datum itself by tag, and a null datum also yields an empty string.
    /// </summary>
    public class MediaDatumGroupableListItem : IGroupableListItem<IMediaDatum>
    {
        private ITagManager iTagManager;

        public MediaDatumGroupableListItem(ITagManager aTagManager)
        {
            iTagManager = aTagManager;
        }

        public string GetGroupHeader(IMediaDatum aMediaDatum)
        {
            string header = string.Empty;
            if (aMediaDatum != null && aMediaDatum[iTagManager.Audio.Album] != null)
            {
                header = aMediaDatum[iTagManager.Audio.Album].Value;
            }
            return header;
        }

        public string GetSubtitle(IMediaDatum aMediaDatum)
        {
            string subtitle = string.Empty;
            if (aMediaDatum != null && aMediaDatum[iTagManager.Audio.Artist] != null)
            {
                subtitle = aMediaDatum[iTagManager.Audio.Artist].Value;
            }
            return subtitle;
        }
    }

    /// <summary>
    /// Each item creates and owns one preset state. Dispose must be called exactly once, because a
    /// second call throws ObjectDisposedException.
    /// </summary>
    public class PlaylistViewItem : IPlaylistView<IMediaPreset>
    {
        private bool iDisposed;
        private IMediaPreset iMediaPreset;
        private IMediaPresetState iMediaPresetState;
        private DraggableListItemType iMediaPresetDisplayType;
        private int iYPosition;
        private int iGroupIndex;
        private int iListIndex;
        private Binding<bool> iPlayingBinding;
        private Binding<bool> iSelectedBinding;
        private Binding<bool> iBufferingBinding;
        private Action<bool> iPlayingAction;
        private Action<bool> iSelectedAction;
        private Action<bool> iBufferingAction;
        private string iSubtitle;
        private bool iIsSort;
        /// <summary>
        /// Latest values received from the preset state bindings. A caller that sets an action
        /// later can still read them through PresetPlaying, PresetSelected and PresetBuffering.
        /// </summary>
        private bool iPresetPlaying;
        private bool iPresetSelected;
        private bool iPresetBuffering;
        /// <summary>
        /// Set only from outside through Selected, and kept separate from iPresetSelected, which
        /// follows the preset state.
        /// </summary>
        private bool iSelected;
        private IPlaylistSizes iPlaylistSizes;
        private IEnumerable<IMediaPreset> iValueGroup;

        public PlaylistViewItem(IMediaPreset aMediaPreset, IPlaylistSizes aPlaylistSizes, IEnumerable<IMediaPreset> aValueGroup)
        {
            iDisposed = false;
            iValueGroup = aValueGroup;
            iMediaPreset = aMediaPreset;
            iMediaPresetState = aMediaPreset.CreateState();
            iPlaylistSizes = aPlaylistSizes;
            // New items start as TRACK, so ItemHeight returns the track height until
            // MediaPresetDisplayType is changed.
            iMediaPresetDisplayType = DraggableListItemType.TRACK;
            this.Bind();
        }

        public IEnumerable<IMediaPreset> ValueGroup
        {
            get { return iValueGroup; }
        }

        /// <summary>
        /// Each binding's callback first caches the value, then forwards it to the matching action
        /// if one is set. Assigning an action later does not replay values already received.
        /// </summary>
        public void Bind()
        {
            if (iMediaPreset != null)
            {
                iPlayingBinding = new Binding<bool>(iMediaPresetState.Playing, playing =>
                {
                    iPresetPlaying = playing;
                    if (iPlayingAction != null)
                    {
                        iPlayingAction(playing);
                    }
                });

                iSelectedBinding = new Binding<bool>(iMediaPresetState.Selected, selected =>
                {
                    iPresetSelected = selected;
                    if (iSelectedAction != null)
                    {
                        iSelectedAction(selected);
                    }
                });

                iBufferingBinding = new Binding<bool>(iMediaPresetState.Buffering, buffering =>
                {
                    iPresetBuffering = buffering;
                    if (iBufferingAction != null)
                    {
                        iBufferingAction(buffering);
                    }
                });
            }
        }

        public bool PresetPlaying
        {
            get { return iPresetPlaying; }
        }

        public bool PresetBuffering
        {
            get { return iPresetBuffering; }
        }

        public bool PresetSelected
        {
            get { return iPresetSelected; }
        }

        public bool Selected
        {
            get { return iSelected; }
            set { iSelected = value; }
        }

        public Action<bool> PlayingAction
        {
            set { iPlayingAction = value; }
        }

        public Action<bool> BufferingAction
        {
            set { iBufferingAction = value; }
        }

        public Action<bool> SelectedAction
        {
            set { iSelectedAction = value; }
        }

        public IMediaPreset Value
        {
            get { return iMediaPreset; }
        }

        public int YPosition
        {
            get { return iYPosition; }
            set { iYPosition = value; }
        }

        public string Subtitle
        {
            get { return iSubtitle; }
            set { iSubtitle = value; }
        }

        /// <summary>
        /// Read from the preset itself, unlike ListIndex and GroupIndex, which are stored here and
        /// set by callers.
        /// </summary>
        public int Index
        {
            get { return (int)iMediaPreset.Index; }
        }

        /// <summary>
        /// Bottom edge of the row. With YPosition 120 and a track height of 60, YEndPosition is
        /// 180. It changes when the display type changes, because ItemHeight follows the display
        /// type.
        /// </summary>
        public int YEndPosition
        {
            get { return iYPosition + this.ItemHeight; }
        }

        public int GroupIndex
        {
            get { return iGroupIndex; }
            set { iGroupIndex = value; }
        }

        public bool IsSorting
        {
            get { return iIsSort; }
            set { iIsSort = value; }
        }

        public int ListIndex
        {
            get { return iListIndex; }
            set { iListIndex = value; }
        }

        public virtual int ItemHeight
        {
            get
            {
                // Headers and single tracks use the album row height, middle and last tracks use
                // the track height, and any other display type gets a height of 0.
                switch (iMediaPresetDisplayType)
                {
                    case DraggableListItemType.HEADER:
                        return iPlaylistSizes.PlaylistAlbumHeight;
                    case DraggableListItemType.SINGLETRACK:
                        return iPlaylistSizes.PlaylistAlbumHeight;
                    case DraggableListItemType.TRACK:
                        return iPlaylistSizes.PlaylistTrackHeight;
                    case DraggableListItemType.LASTTRACK:
                        return iPlaylistSizes.PlaylistTrackHeight;
                        default:
                            return 0;
                }
            }
        }

        public DraggableListItemType MediaPresetDisplayType
        {
            get { return iMediaPresetDisplayType; }
            set { iMediaPresetDisplayType = value; }
        }

        /// <summary>
        /// Disposes each binding that was created, then the preset state that the constructor
        /// created.
        /// </summary>
        public void Dispose()
        {
            if (iDisposed)
                throw new ObjectDisposedException("Double dispose of MediaPresetWrapper");

            iDisposed = true;

            if (iPlayingBinding != null)
            {
                iPlayingBinding.Dispose();
            }

            if (iSelectedBinding != null)
            {
                iSelectedBinding.Dispose();
            }

            if (iBufferingBinding != null)
            {
                iBufferingBinding.Dispose();
            }

            iMediaPresetState.Dispose();
        }

        /// <summary>
        /// Clicking a row plays its preset directly.
        /// </summary>
        public void ItemClicked()
        {
            iMediaPreset.Play();
        }
    }

    /// <summary>
    /// Serves slices of Snapshot. Replacing Snapshot affects only later LoadRange calls.
    /// </summary>
    public class PresetValueProvider<T> : IDynamicListValueProvider<IDraggableListItem<T>>
    {
        private List<IDraggableListItem<T>> iSnapshot;
        private bool iIsDisposed;

        public PresetValueProvider(List<IDraggableListItem<T>> aSnapshot, ohLog.ILog aLog, ITopologyNetwork aNetwork) : this(aLog)
        {
            iSnapshot = aSnapshot;
        }

        public PresetValueProvider(ohLog.ILog aLog)
        {
            iIsDisposed = false;
        }

        public List<IDraggableListItem<T>> Snapshot
        {
            get { return iSnapshot; }
            set { iSnapshot = value; }
        }

        #region IDynamicListValueProvider Members
        public System.Threading.Tasks.Task<LoadedRange<IDraggableListItem<T>>> LoadRange(IndexRange aRange, System.Threading.CancellationToken aCancelToken)
        {
            var tcs = new System.Threading.Tasks.TaskCompletionSource<LoadedRange<IDraggableListItem<T>>>();

            if (!iIsDisposed && !aCancelToken.IsCancellationRequested)
            {
                // Skip and Take clamp to the list. Over 10 items, a range that begins at 8 with
                // length 5 returns items 8 and 9, and a range past the end returns none.
                var presets = iSnapshot.Skip(aRange.Begin).Take(aRange.Length).ToList();

                // An empty page completes with no values too, as an unavailable range would be
                // asked for again at once.
                tcs.SetResult(LoadedRange.Create(aRange, presets));
            }
            else
            {
                // When disposed or cancelled the task is cancelled.
                tcs.SetCanceled();
            }

            // The task is already completed or cancelled when it is returned, so awaiting it never
            // waits.
            return tcs.Task;
        }
        #endregion
    }
}
