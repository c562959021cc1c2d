/*
 * Provides two plain implementations that describe a media endpoint. The first is a localisation
 * object holding display strings for browse tabs and station searches. The second is a profile
 * holding tag lists and a search formatter. The localisation strings start with English defaults
 * and stay settable, so callers can replace any of them. The profile cannot be changed after
 * construction and passes FormatSearch to the function it was given.
 */
using System;
using System.Collections.Generic;

using CyreTro.Os.App;

namespace Peldevio.KazooLib
{
    public class MediaEndpointProfileLocalisation : IMediaEndpointProfileLocalisation
    {
        public MediaEndpointProfileLocalisation()
        {
            ArtistsTab = "Artists";
            TracksTab = "Tracks";
            AlbumsTab = "Albums";
            PlaylistsTab = "Playlists";
            ClassicalTab = "Classical";
            NewTab = "New";
            DiscoverTab = "Discover";
            GenresTab = "Genres";
            PurchasedTab = "Purchased";
            PicksTab = "Picks";
            ChartsTab = "Charts";
            MixesTab = "Mixes";
            MyPlaylistsTab = "My Playlists";
            // This default is a composite format string with one argument slot, {0}, so it is
            // filled in with string.Format rather than shown as is.
            MyContentTab = "My {0}";
            TuneInStationSearch = "Stations";
            TuneInShowSearch = "Shows";
            TuneInArtistSearch = "Stations playing artist";
        }

        #region IMediaEndpointProfileLocalisation Members
        /// <summary>
        /// Each label is an auto-property with a public setter, so the defaults set above can be
        /// replaced one at a time.
        /// </summary>
        public string ArtistsTab
        {
            get;
            set;
        }
        public string TracksTab
        {
            get;
            set;
        }
        public string AlbumsTab
        {
            get;
            set;
        }
        public string PlaylistsTab
        {
            get;
            set;
        }
        public string ClassicalTab
        {
            get;
            set;
        }
        public string NewTab
        {
            get;
            set;
        }
        public string DiscoverTab
        {
            get;
            set;
        }
        public string GenresTab
        {
            get;
            set;
        }
        public string PurchasedTab
        {
            get;
            set;
        }
        public string PicksTab
        {
            get;
            set;
        }
        public string ChartsTab
        {
            get;
            set;
        }
        public string MixesTab
        {
            get;
            set;
        }
        public string MyPlaylistsTab
        {
            get;
            set;
        }
        public string MyContentTab
        {
            get;
            set;
        }
        public string TuneInStationSearch
        {
            get;
            set;
        }
        public string TuneInShowSearch
        {
            get;
            set;
        }
        public string TuneInArtistSearch
        {
            get;
            set;
        }
        #endregion
    }

    public sealed class MediaEndpointProfile : IMediaEndpointProfile
    {
        /// <summary>
        /// FormatSearch only invokes this delegate, so a null delegate fails when a search is
        /// formatted, not when the profile is built.
        /// </summary>
        private readonly Func<string, string> iFormatSearch;

        /// <summary>
        /// The tag sequences are stored as given, not copied, so later changes to a mutable source
        /// show through ListTags and MatchTags.
        /// </summary>
        public MediaEndpointProfile(IEnumerable<KeyValuePair<string, ITag>> aListTags, IEnumerable<KeyValuePair<string, ITag>> aMatchTags, Func<string, string> aFormatSearch)
        {
            iFormatSearch = aFormatSearch;
            ListTags = aListTags;
            MatchTags = aMatchTags;
        }

        #region IMediaEndpointProfile Members
        public IEnumerable<KeyValuePair<string, ITag>> ListTags
        {
            get;
            private set;
        }
        public IEnumerable<KeyValuePair<string, ITag>> MatchTags
        {
            get;
            private set;
        }
        public string FormatSearch(string aSearch)
        {
            return iFormatSearch.Invoke(aSearch);
        }
        #endregion
    }
}
