/*
 * Models an album from the service's REST responses. RestSharp fills its properties, and then
 * Deserialize binds it to a TidalClient. Deserialize stores the client and ETag and passes them to
 * the nested artist and record label, so every object in the graph can call back into the same
 * client. Fetching the artist or the tracks, and building an artwork URI, all delegate to that
 * stored client with the client's own cancellation token. Until Deserialize has run, Client is
 * null, so these methods depend on binding having happened first.
 */
using System;
using System.Threading.Tasks;

using RestSharp.Deserializers;

using CyreTro.MediaEndpoint.Support;

namespace CyreTro.Tidal
{
    class Album : IAlbum, IDeserializable<TidalClient>
    {
        public Album()
        {
        }

        public uint Id { get; set; }

        public string Title { get; set; }

        public uint Duration { get; set; }

        /// <summary>
        /// Maps the JSON key "artist" here. The object stays the concrete Artist so Deserialize can
        /// bind it, while callers read it through ArtistName and ArtistId.
        /// </summary>
        [DeserializeAsAttribute(Name = "artist")]
        public Artist ArtistInternal { get; set; }

        public string ArtistName
        {
            get
            {
                // A missing artist yields an empty string rather than a null dereference.
                if (ArtistInternal == null)
                {
                    return string.Empty;
                }

                return ArtistInternal.Name;
            }
        }

        public uint ArtistId
        {
            get
            {
                // Returns 0 when no artist was deserialized, so a caller cannot tell this apart
                // from an artist whose Id is 0.
                if (ArtistInternal == null)
                {
                    return 0;
                }

                return ArtistInternal.Id;
            }
        }

        [DeserializeAsAttribute(Name = "recordLabel")]
        public RecordLabel RecordLabelInternal { get; set; }

        public IRecordLabel RecordLabel
        {
            get
            {
                return RecordLabelInternal;
            }
        }

        public uint NumberOfTracks { get; set; }

        public uint NumberOfVolumes { get; set; }

        public DateTime ReleaseDate { get; set; }

        public string Copyright { get; set; }

        public string Type { get; set; }

        public string Url { get; set; }

        public string SalesStartDate { get; set; }

        public bool SalesReady { get; set; }

        public bool AlbumOnly { get; set; }

        public bool TrackOnly { get; set; }

        public string PriceCode { get; set; }

        public string ReleaseYear { get; set; }

        public string Cover { get; set; }

        public string AlbumCover { get; set; }

        public Task<IArtist> GetArtist()
        {
            return Client.GetArtist(ArtistInternal.Id, Client.CancellationToken);
        }

        public string ArtworkUri(uint aWidth, uint aHeight)
        {
            return Client.GetAlbumArtworkUri(Id, aWidth, aHeight);
        }

        public uint PartialNumberOfTracks { get; set; }

        public Task<ISnapshot<ITrack>> GetTracks()
        {
            return Client.GetAlbumTracks(Id, null, Client.CancellationToken);
        }

        public string Genre { get; set; }

        public bool StreamReady { get; set; }

        public string StreamStartDate { get; set; }

        public bool AllowStreaming { get; set; }

        public bool PremiumStreamingOnly { get; set; }

        #region IDeserializable<TidalClient> Members

        public TidalClient Client { get; set; }

        public string ETag { get; set; }

        /// <summary>
        /// The client and ETag are copied down to the artist and label only when the response
        /// included them.
        /// </summary>
        public void Deserialize(TidalClient aClient, string aETag)
        {
            Client = aClient;
            ETag = aETag;

            if (ArtistInternal != null)
            {
                ArtistInternal.Deserialize(aClient, aETag);
            }

            if (RecordLabelInternal != null)
            {
                RecordLabelInternal.Deserialize(aClient, aETag);
            }
        }

        #endregion
        #region object overrides

        public override string ToString()
        {
            return string.Format("Album ({0})", Title);
        }

        #endregion
    }
}
