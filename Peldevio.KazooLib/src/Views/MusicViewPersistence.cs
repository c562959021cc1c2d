/*
 * Routes every change to the music view settings through copy and replace. Each setter copies the
 * current settings into a new MusicViewSettings, changes one value and publishes the copy through
 * Update, so the current value is never changed in place. Readers watch the same settings through
 * WatchableSettings.
 */
using System;
using System.Collections.Generic;

using CyreTro.Os.App;

using Peldevio.KazooLib.Lib;

namespace Peldevio.KazooLib.Views
{
    public class MusicViewPersistence
    {
        public MusicViewPersistence(IWatchableJsonSettings<IMusicViewSettings> aWatchableSettings)
        {
            iWatchableSettings = aWatchableSettings;
        }

        /// <summary>
        /// Sets to zero every stored scroll position whose key begins with aKeyPrefix, and an empty
        /// prefix resets all of them. Keys are read from the current settings while the changes go
        /// to the copy, and an update is published even when no key matched.
        /// </summary>
        public void ClearScrollPositions(string aKeyPrefix)
        {
            var newSettings = new MusicViewSettings(iWatchableSettings.Settings.Value);

            foreach (var key in iWatchableSettings.Settings.Value.ScrollPositionKeys)
            {
                if (key.StartsWith(aKeyPrefix))
                {
                    newSettings.SetScrollPosition(key, 0);
                }
            }

            iWatchableSettings.Update(newSettings);
        }

        /// <summary>
        /// Tab names are stored as given, with no check that a tab of that name exists.
        /// </summary>
        public void SetSearchTab(string aName)
        {
            var newSettings = new MusicViewSettings(iWatchableSettings.Settings.Value);
            newSettings.SearchTabName = aName;

            iWatchableSettings.Update(newSettings);
        }

        public void SetBrowseTab(string aName)
        {
            var newSettings = new MusicViewSettings(iWatchableSettings.Settings.Value);
            newSettings.BrowseTabName = aName;

            iWatchableSettings.Update(newSettings);
        }

        public void SetBrowseSplitViewTab(string aName)
        {
            var newSettings = new MusicViewSettings(iWatchableSettings.Settings.Value);
            newSettings.BrowseSplitViewTabName = aName;

            iWatchableSettings.Update(newSettings);
        }

        /// <summary>
        /// Scroll positions and selected indexes are stored under string keys supplied by the
        /// caller.
        /// </summary>
        public void SetScrollPosition(string aKey, int aValue)
        {
            var newSettings = new MusicViewSettings(iWatchableSettings.Settings.Value);
            newSettings.SetScrollPosition(aKey, aValue);

            iWatchableSettings.Update(newSettings);
        }

        public void SetSelectedIndex(string aKey, int aValue)
        {
            var newSettings = new MusicViewSettings(iWatchableSettings.Settings.Value);
            newSettings.SetSelectedIndex(aKey, aValue);

            iWatchableSettings.Update(newSettings);
        }

        public void SetBrowserHistory(IEnumerable<IMediaView> aHistory)
        {
            var newSettings = new MusicViewSettings(iWatchableSettings.Settings.Value);
            newSettings.SetBrowserHistory(aHistory);

            iWatchableSettings.Update(newSettings);
        }

        public void SetIsTileView(bool aValue)
        {
            var newSettings = new MusicViewSettings(iWatchableSettings.Settings.Value);
            newSettings.IsTileView = aValue;

            iWatchableSettings.Update(newSettings);
        }

        public void SetMediaServer(string aMediaServer)
        {
            var newSettings = new MusicViewSettings(iWatchableSettings.Settings.Value);
            newSettings.MediaServer = aMediaServer;

            iWatchableSettings.Update(newSettings);
        }

        /// <summary>
        /// The read side: watch this to see the changes the setters publish.
        /// </summary>
        public IWatchable<IMusicViewSettings> WatchableSettings
        {
            get { return this.iWatchableSettings.Settings; }
        }

        /// <summary>
        /// Only its Settings value is read, and it is written only through Update.
        /// </summary>
        private readonly IWatchableJsonSettings<IMusicViewSettings> iWatchableSettings;
    }
}
