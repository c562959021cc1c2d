/*
 * Contracts for a media endpoint profile and its localised labels. A profile gives string-keyed
 * tags used for listing and for matching, and rewrites a search string into the endpoint's own
 * form. The localisation interface supplies display text for each browse tab and for TuneIn
 * station, show and artist searches.
 */
using System.Collections.Generic;
using CyreTro.Os.App;

namespace Peldevio.KazooLib
{
    public interface IMediaEndpointProfile
    {
        IEnumerable<KeyValuePair<string, ITag>> ListTags { get; }
        IEnumerable<KeyValuePair<string, ITag>> MatchTags { get; }
        string FormatSearch( string aSearch );
    }

    public interface IMediaEndpointProfileLocalisation
    {
        string ArtistsTab { get; }
        string TracksTab { get; }
        string AlbumsTab { get; }
        string PlaylistsTab { get; }
        string ClassicalTab { get; }
        string GenresTab { get; }
        string NewTab { get; }
        string DiscoverTab { get; }
        string PurchasedTab { get; }
        string PicksTab { get; }
        string ChartsTab { get; }
        string MixesTab { get; }
        string MyPlaylistsTab { get; }
        string MyContentTab { get; }
        string TuneInStationSearch { get; }
        string TuneInShowSearch { get; }
        string TuneInArtistSearch { get; }
    }
}
