/*
 * Serialisable settings for the music view: the media server, the tab names, browse history, tile
 * or list mode, the last search text, tag and tab, and per-key scroll positions and selected
 * indices.
 */
using System.Collections.Generic;

using CyreTro.Os.App;
using Peldevio.KazooLib.Lib;

namespace Peldevio.KazooLib.Views
{
    public interface IMusicViewSettings : ISerialisableSettings
    {
        string MediaServer { get; }

        string BrowseTabName { get; }

        string BrowseSplitViewTabName { get; }

        IEnumerable<IMediaView> BrowserHistory { get; }

        /// <summary>
        /// Lists the keys for GetScrollPosition, as SelectedIndexKeys does for GetSelectedIndex.
        /// </summary>
        IEnumerable<string> ScrollPositionKeys { get; }

        IEnumerable<string> SelectedIndexKeys { get; }

        int GetScrollPosition(string aKey);

        int GetSelectedIndex(string aKey);

        bool IsTileView { get; }

        string SearchText { get; }

        ITag SearchTag { get; }

        string SearchTabName { get; }
    }
}
