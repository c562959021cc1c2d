/*
 * Builds and reads media datum ids shaped as endpoint URIs under one root. The path is a chain of
 * key/value pairs and the query holds the datum type. Each Create method appends its key and id to
 * the parent's path, so a child id carries every ancestor's pairs. Search, GetKeyId and
 * GetDatumType read those pairs back from an id made this way. An id is supported only if it
 * starts with the endpoint scheme and this root.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CyreTro.Os.App;

namespace CyreTro.MediaEndpoint.Support
{
    public class BrowseTreeSupport : IBrowseTreeSupport
    {
        private readonly string iRootId;
        private readonly ITagManager iTagManager;

        public BrowseTreeSupport(string aRootId, ITagManager aTagManager)
        {
            iRootId = aRootId;
            iTagManager = aTagManager;
        }

        public MediaDatum CreatePlaylist(IMediaDatum aParentContainer, string aId)
        {
            Do.Assert(aParentContainer == null || Supports(aParentContainer));
            return CreateDatum(aParentContainer, EDatumType.ePlaylist, IdKeyName(EDatumType.ePlaylist), aId, iTagManager.Playlist.Playlist);
        }

        public MediaDatum CreateAlbum(IMediaDatum aParentContainer, string aId)
        {
            Do.Assert(aParentContainer == null || Supports(aParentContainer));
            return CreateDatum(aParentContainer, EDatumType.eAlbum, IdKeyName(EDatumType.eAlbum), aId, iTagManager.Audio.Album);
        }

        public MediaDatum CreateArtist(IMediaDatum aParentContainer, string aId)
        {
            Do.Assert(aParentContainer == null || Supports(aParentContainer));
            return CreateDatum(aParentContainer, EDatumType.eArtist, IdKeyName(EDatumType.eArtist), aId, iTagManager.Audio.Artist);
        }

        public MediaDatum CreateTrack(IMediaDatum aParentContainer, string aId)
        {
            Do.Assert(aParentContainer == null || Supports(aParentContainer));
            // A track gets no type tags, so params passes an empty array.
            return CreateDatum(aParentContainer, EDatumType.eTrack, IdKeyName(EDatumType.eTrack), aId);
        }

        public MediaDatum CreateContainer(IMediaDatum aParentContainer, string aPathKey, string aPathValue, params ITag[] aType)
        {
            Do.Assert(aParentContainer == null || Supports(aParentContainer));
            // Here the caller chooses the path key, so a container's id has no "...Id" key that
            // GetKeyId could look up.
            return CreateDatum(aParentContainer, EDatumType.eContainer, aPathKey, aPathValue, aType);
        }

        public bool Supports(IMediaDatum aMediaDatum)
        {
            // A null Id counts as unsupported rather than raising an error.
            return aMediaDatum.Id != null && aMediaDatum.Id.StartsWith(string.Format("endpoint://{0}", iRootId));
        }

        public string Search(IMediaDatum aMediaDatum, string aPathKey)
        {
            Do.Assert(Supports(aMediaDatum));
            // The type lives in the query string, not the path; Substring(1) drops the leading
            // "?".
            if (aPathKey == "type")
            {
                var uri = new Uri(aMediaDatum.Id);
                var query = Lri.ParseQuery(uri.Query.Substring(1));
                return query["type"];
            }
            var parts = ParsePath(aMediaDatum.Id);
            // Finds the key and returns the segment after it; a missing key, or a key in the last
            // segment, gives null. Example: searching "eAlbumId" in path "eArtistId/7/eAlbumId/42"
            // gives "42".
            return parts.SkipWhile(s => s != aPathKey).Skip(1).FirstOrDefault();
        }

        public string GetKeyId(IMediaDatum aDatum)
        {
            Do.Assert(Supports(aDatum));
            EDatumType datumType = GetDatumType(aDatum);
            Do.Assert(datumType != EDatumType.eContainer);
            // The key name comes from the datum's own type, so for the album id above this returns
            // "42".
            return Search(aDatum, IdKeyName(datumType));
        }

        public EDatumType GetDatumType(IMediaDatum aDatum)
        {
            Do.Assert(Supports(aDatum));
            EDatumType type;
            Do.Assert(Enum.TryParse(Search(aDatum, "type"), out type));
            return type;
        }

        private string IdKeyName(EDatumType aDatumType)
        {
            // For example, EDatumType.eAlbum gives "eAlbumId".
            return aDatumType + "Id";
        }

        private MediaDatum CreateDatum(IMediaDatum aParentDatum, EDatumType aDatumType, string aPathKey, string aPathValue, params ITag[] aType)
        {
            Do.Assert(aParentDatum == null || Supports(aParentDatum));

            var uriBuilder = new UriBuilder("endpoint", iRootId);

            IList<string> parts = new List<string>();

            if (aParentDatum != null)
            {
                // The parent's key/value pairs are copied so that the child path extends them.
                parts = ParsePath(aParentDatum.Id);
            }

            // Each key may appear only once per path, because Search would find only its first
            // occurrence.
            Do.Assert(!parts.Contains(aPathKey));

            parts.Add(aPathKey);
            parts.Add(aPathValue);
            uriBuilder.Path = string.Join("/", parts.ToArray());
            // Only the new datum's type goes in the query; the parent's type is not kept.
            uriBuilder.Query = string.Format("type={0}", aDatumType);

            return new MediaDatum(uriBuilder.Uri.ToString(), aType);
        }

        private IList<string> ParsePath(string aUri)
        {
            var uri = new Uri(aUri);
            // Splitting on '?' removes the query so that only the path segments are parsed.
            var parts = Lri.ParsePath(uri.PathAndQuery.Split('?')[0]);
            return new List<string>(parts);
        }
    }
}
