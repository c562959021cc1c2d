/*
 * Holds the browsing and search state of the music view: the media server, tab names, tile or list
 * mode, search text, tag and tab, a scroll position and a selected index per string key, and an
 * ordered history of views. The copy constructor first runs the default constructor, so empty
 * collections and defaults exist. It then copies the scalar values and rebuilds its own
 * dictionaries and history list from the source's key lists and getters. Setters are internal, so
 * code outside the assembly can only read the settings.
 */
using System.Collections.Generic;

using CyreTro.Os;
using CyreTro.Os.App;

using Peldevio.KazooLib.Lib;

namespace Peldevio.KazooLib.Views
{
    class MusicViewSettings : IMusicViewSettings, ISerialisableSettings
    {
        /// <summary>
        /// Keys are whatever strings callers pass. A key that was never set reads as 0 through
        /// GetScrollPosition.
        /// </summary>
        private IDictionary<string, int> iScrollPositions;
        private IDictionary<string, int> iSelectedIndexes;
        /// <summary>
        /// Kept in insertion order. It is only exposed through a read-only wrapper and replaced
        /// wholesale by SetBrowserHistory.
        /// </summary>
        private List<IMediaView> iBrowserHistory;

        /// <summary>
        /// Text values start as empty strings rather than null, tile view starts on, and there is
        /// no search tag.
        /// </summary>
        public MusicViewSettings()
        {
            MediaServer = string.Empty;
            BrowseTabName = string.Empty;
            BrowseSplitViewTabName = string.Empty;
            iScrollPositions = new Dictionary<string, int>();
            iSelectedIndexes = new Dictionary<string, int>();
            iBrowserHistory = new List<IMediaView>();
            IsTileView = true;
            SearchText = string.Empty;
            SearchTag = null;
            SearchTabName = string.Empty;
        }

        public MusicViewSettings(IMusicViewSettings aSettings)
            : this()
        {
            MediaServer = aSettings.MediaServer;
            BrowseTabName = aSettings.BrowseTabName;
            BrowseSplitViewTabName = aSettings.BrowseSplitViewTabName;
            IsTileView = aSettings.IsTileView;
            SearchText = aSettings.SearchText;
            SearchTag = aSettings.SearchTag;
            SearchTabName = aSettings.SearchTabName;
            foreach (string scrollPositionKey in aSettings.ScrollPositionKeys)
            {
                // Indexer assignment, not Add, so a key repeated in the source overwrites instead
                // of throwing.
                iScrollPositions[scrollPositionKey] = aSettings.GetScrollPosition(scrollPositionKey);
            }
            foreach (string selectedIndexKey in aSettings.SelectedIndexKeys)
            {
                iSelectedIndexes[selectedIndexKey] = aSettings.GetSelectedIndex(selectedIndexKey);
            }
            foreach (IMediaView browserHistory in aSettings.BrowserHistory)
            {
                iBrowserHistory.Add(browserHistory);
            }

        }

        public string MediaServer { get; internal set; }
        public string BrowseTabName { get; internal set; }
        public string BrowseSplitViewTabName { get; internal set; }
        public bool IsTileView { get; internal set; }
        public string SearchText { get; internal set; }
        public ITag SearchTag { get; internal set; }
        public string SearchTabName { get; internal set; }

        /// <summary>
        /// An unknown key returns 0, which cannot be told apart from a stored 0. A null key makes
        /// ContainsKey throw ArgumentNullException.
        /// </summary>
        public int GetScrollPosition(string aKey)
        {
            if (iScrollPositions.ContainsKey(aKey))
            {
                return iScrollPositions[aKey];
            }
            return 0;
        }

        public int GetSelectedIndex(string aKey)
        {
            if (iSelectedIndexes.ContainsKey(aKey))
            {
                return iSelectedIndexes[aKey];
            }
            return 0;
        }
        public IEnumerable<string> ScrollPositionKeys
        {
            get
            {
                // Returns the dictionary's live key collection. Enumerating it while
                // SetScrollPosition adds a new key throws InvalidOperationException.
                return iScrollPositions.Keys;
            }
        }
        public IEnumerable<string> SelectedIndexKeys
        {
            get
            {
                return iSelectedIndexes.Keys;
            }
        }
        public IEnumerable<IMediaView> BrowserHistory
        {
            get
            {
                // The wrapper stays tied to iBrowserHistory, so later SetBrowserHistory calls show
                // through it, but callers cannot modify the list.
                return iBrowserHistory.AsReadOnly();
            }
        }

        internal void SetScrollPosition(string aKey, int aValue)
        {
            iScrollPositions[aKey] = aValue;
        }

        internal void SetSelectedIndex(string aKey, int aValue)
        {
            iSelectedIndexes[aKey] = aValue;
        }

        /// <summary>
        /// Clears the list first, so the result holds exactly the items of aHistory in their order.
        /// An empty sequence leaves no history.
        /// </summary>
        internal void SetBrowserHistory(IEnumerable<IMediaView> aHistory)
        {
            iBrowserHistory.Clear();
            foreach (IMediaView browserHistoryItem in aHistory)
            {
                iBrowserHistory.Add(browserHistoryItem);
            }
        }
    }
}
