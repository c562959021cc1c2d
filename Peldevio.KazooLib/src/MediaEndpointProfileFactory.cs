/*
 * Builds a media endpoint profile from an endpoint's capabilities and id. The profile holds two
 * lists of (localised label, tag) pairs, one for browsing and one for searching, plus a function
 * that prepares search text. Create is the only public entry point: it picks the search transform
 * by whether the endpoint is a streaming service, then asks GetListTags and GetMatchTags for the
 * pair lists and hands all three to MediaEndpointProfile. The tag manager and localisation given
 * to the constructor are only read, so one factory can serve many endpoints.
 */
using System;
using System.Collections.Generic;

using CyreTro.Os;
using CyreTro.Os.App;
using CyreTro.MediaEndpoint.Support;

namespace Peldevio.KazooLib
{
    public sealed class MediaEndpointProfileFactory
    {
        /// <summary>
        /// Endpoint ids that GetListTags compares with aMediaEndpoint.Id using string ==, which is
        /// exact and case-sensitive, so an id that differs only in case falls through to the
        /// default tabs.
        /// </summary>
        private static string kTidalEndpointId = "tidalhifi.com";
        private static string kPlaylistsEndpointId = "playlists";
        private static string kQobuzEndpointId = "qobuz.com";
        private static string kDeezerEndpointId = "deezer.com";

        private readonly ITagManager iTagManager;
        private readonly IMediaEndpointProfileLocalisation iLocalisation;

        public MediaEndpointProfileFactory(ITagManager aTagManager, IMediaEndpointProfileLocalisation aLocalisation)
        {
            iTagManager = aTagManager;
            iLocalisation = aLocalisation;
        }
        
        public IMediaEndpointProfile Create(IProxyMediaEndpoint aMediaEndpoint)
        {
            // Default search text gets a trailing * and is lowercased with the invariant culture,
            // so "Abba" becomes "abba*"; a null item formats as empty and gives just "*".
            Func<string, string> searchValueTransform = item => String.Format("{0}*", item).ToLowerInvariant();

            // Streaming services drop the trailing *, so "Abba" is sent as "abba"; only the
            // lowercasing remains.
            if (aMediaEndpoint is IStreamingServiceMediaEndpoint)
            {
                searchValueTransform = item => String.Format("{0}", item).ToLowerInvariant();
            }

            return new MediaEndpointProfile(this.GetListTags(aMediaEndpoint), this.GetMatchTags(aMediaEndpoint), searchValueTransform);
        }

        /// <summary>
        /// Returns an empty list when the endpoint does not support search. Branch order matters:
        /// the streaming check comes before SupportsList, so a streaming endpoint that can also
        /// list still gets the streaming labels and never the composer search.
        /// </summary>
        private IEnumerable<KeyValuePair<string, ITag>> GetMatchTags(IProxyMediaEndpoint aMediaEndpoint)
        {
            var matchTags = new List<KeyValuePair<string, ITag>>();

            if (aMediaEndpoint.SupportsSearch())
            {
                if (aMediaEndpoint is IStreamingServiceMediaEndpoint)
                {
                    // The endpoint whose Id equals TuneInService.kServiceId gets station, show and
                    // artist searches mapped onto the system Path, Folder and Root tags rather
                    // than onto audio tags.
                    if (aMediaEndpoint.Id == Peldevio.KazooLib.Services.TuneInService.kServiceId)
                    {
                        matchTags.Add(new KeyValuePair<string, ITag>(iLocalisation.TuneInStationSearch, iTagManager.System.Path));
                        matchTags.Add(new KeyValuePair<string, ITag>(iLocalisation.TuneInShowSearch, iTagManager.System.Folder));
                        matchTags.Add(new KeyValuePair<string, ITag>(iLocalisation.TuneInArtistSearch, iTagManager.System.Root));
                    }
                    else
                    {
                        matchTags.Add(new KeyValuePair<string, ITag>(iLocalisation.ArtistsTab, iTagManager.Audio.Artist));
                        matchTags.Add(new KeyValuePair<string, ITag>(iLocalisation.TracksTab,  iTagManager.Audio.Track));
                        matchTags.Add(new KeyValuePair<string, ITag>(iLocalisation.AlbumsTab,  iTagManager.Audio.Album));
                        matchTags.Add(new KeyValuePair<string, ITag>(iLocalisation.PlaylistsTab, iTagManager.Playlist.Playlist));
                    }
                }
                else if (aMediaEndpoint.SupportsList())
                {
                    matchTags.Add(new KeyValuePair<string, ITag>(iLocalisation.ArtistsTab, iTagManager.Audio.Artist));
                    matchTags.Add(new KeyValuePair<string, ITag>(iLocalisation.ClassicalTab, iTagManager.Audio.Composer));
                    matchTags.Add(new KeyValuePair<string, ITag>(iLocalisation.TracksTab,  iTagManager.Audio.Title));
                    matchTags.Add(new KeyValuePair<string, ITag>(iLocalisation.AlbumsTab,  iTagManager.Audio.AlbumTitle));
                }
                else
                {
                    matchTags.Add(new KeyValuePair<string, ITag>(iLocalisation.ArtistsTab, iTagManager.Audio.Artist));
                    matchTags.Add(new KeyValuePair<string, ITag>(iLocalisation.TracksTab,  iTagManager.Audio.Title));
                    matchTags.Add(new KeyValuePair<string, ITag>(iLocalisation.AlbumsTab,  iTagManager.Audio.AlbumTitle));
                }
            }

            return matchTags;
        }

        /// <summary>
        /// Returns an empty list when the endpoint cannot list. Otherwise the id picks a fixed set
        /// of tabs, each a label paired with the tag it browses, returned in the order they are
        /// added.
        /// </summary>
        private IEnumerable<KeyValuePair<string, ITag>> GetListTags(IProxyMediaEndpoint aMediaEndpoint)
        {
            var listTags = new List<KeyValuePair<string, ITag>>();

            if (aMediaEndpoint.SupportsList())
            {
                if (aMediaEndpoint.Id == kTidalEndpointId)
                {
                    listTags.Add(new KeyValuePair<string, ITag>(iLocalisation.NewTab,          iTagManager.System.Realm));
                    listTags.Add(new KeyValuePair<string, ITag>(iLocalisation.GenresTab,       iTagManager.Audio.Genre));
                    listTags.Add(new KeyValuePair<string, ITag>(iLocalisation.PlaylistsTab,    iTagManager.Playlist.Playlist));
                    // MyContentTab is a format template, and the literal service name fills its
                    // {0} placeholder. A template with no placeholder comes back unchanged,
                    // because string.Format ignores unused arguments.
                    listTags.Add(new KeyValuePair<string, ITag>(string.Format(iLocalisation.MyContentTab, "Tidal"),  iTagManager.System.Path));

                }
                else if (aMediaEndpoint.Id == kQobuzEndpointId)
                {
                    listTags.Add(new KeyValuePair<string, ITag>(iLocalisation.DiscoverTab,   iTagManager.System.Realm));
                    listTags.Add(new KeyValuePair<string, ITag>(iLocalisation.PurchasedTab,  iTagManager.System.Root));
                    listTags.Add(new KeyValuePair<string, ITag>(string.Format(iLocalisation.MyContentTab, "Qobuz"),    iTagManager.System.Path));
                }
                else if (aMediaEndpoint.Id == kDeezerEndpointId)
                {
                    listTags.Add(new KeyValuePair<string, ITag>(iLocalisation.PicksTab,        iTagManager.System.Realm));
                    listTags.Add(new KeyValuePair<string, ITag>(iLocalisation.ChartsTab,       iTagManager.System.Root));
                    listTags.Add(new KeyValuePair<string, ITag>(iLocalisation.MixesTab,        iTagManager.System.Folder));
                    listTags.Add(new KeyValuePair<string, ITag>(string.Format(iLocalisation.MyContentTab, "Deezer"), iTagManager.System.Path));
                }
                else if (aMediaEndpoint.Id == kPlaylistsEndpointId)
                {
                    listTags.Add(new KeyValuePair<string, ITag>(iLocalisation.MyPlaylistsTab, iTagManager.Playlist.Playlist));
                }
                else
                {
                    // Any listable endpoint whose id matches none of the constants gets album,
                    // artist, genre and composer tabs.
                    listTags.Add(new KeyValuePair<string, ITag>(iLocalisation.AlbumsTab,       iTagManager.Audio.Album));
                    listTags.Add(new KeyValuePair<string, ITag>(iLocalisation.ArtistsTab,      iTagManager.Audio.Artist));
                    listTags.Add(new KeyValuePair<string, ITag>(iLocalisation.GenresTab,       iTagManager.Audio.Genre));
                    listTags.Add(new KeyValuePair<string, ITag>(iLocalisation.ClassicalTab,    iTagManager.Audio.Composer));
                }
            }

            return listTags;
        }
    }
}
