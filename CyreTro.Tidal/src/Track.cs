/*
 * Models a track from the service with its nested artist, album and record label, all bound to the
 * same TidalClient and ETag by Deserialize. The name properties fall back to an empty string when
 * a nested object is missing. ArtworkUri picks the album image first, then the artist image.
 * GetAlbum and GetArtist fetch the full objects through the client, using the ids of the nested
 * objects.
 */
using System;
using System.Threading.Tasks;

using RestSharp.Deserializers;

using CyreTro.MediaEndpoint.Support;

namespace CyreTro.Tidal
{
    class Track : ITrack, IDeserializable<TidalClient>
    {
        public Track()
        {
        }

        public uint Id { get; set; }

        public string Title { get; set; }

        public uint Duration { get; set; }

        public uint TrackNumber { get; set; }

        public uint VolumeNumber { get; set; }

        public string Version { get; set; }
        
        public uint Popularity { get; set; }

        [DeserializeAsAttribute(Name = "artist")]
        public Artist ArtistInternal {get;set;}

        public string ArtistName
        {
            get
            {
                if (ArtistInternal == null)
                {
                    return string.Empty;
                }
            
                return ArtistInternal.Name;
            }
        }

        [DeserializeAsAttribute(Name="album")]
        public Album AlbumInternal {get;set;}

        public string AlbumName
        {
            get
            {
                // Returns the nested album's Title, or an empty string if no "album" object was
                // present.
                if (AlbumInternal == null)
                {
                    return string.Empty;
                }
                
                return AlbumInternal.Title;
            }
        }

        [DeserializeAsAttribute(Name="recordLabel")]
        public RecordLabel RecordLabelInternal {get;set;}

        public IRecordLabel RecordLabel
        {
            get
            {
                return RecordLabelInternal;
            }
        }

        public string Copyright { get; set; }

        public string Description { get; set; }

        public string Url { get; set; }

        public string SalesStartDate { get; set; }

        public bool SalesReady { get; set; }

        public bool AlbumOnly { get; set; }

        public string PriceCode { get; set; }

        public bool StreamReady { get; set; }

        public string StreamStartDate { get; set; }

        public bool AllowStreaming { get; set; }

        public bool PremiumStreamingOnly { get; set; }

        public Task<IAlbum> GetAlbum()
        {
            // Takes only the Id from the nested album and has the client fetch the full album, so
            // it depends on "album" having been present.
            return Client.GetAlbum(AlbumInternal.Id, Client.CancellationToken);
        }

        public Task<IArtist> GetArtist()
        {
            return Client.GetArtist(ArtistInternal.Id, Client.CancellationToken);
        }

        public string ArtworkUri(uint aWidth, uint aHeight)
        {
            // Album artwork wins when both exist: a track with album 12 and artist 7 asks the
            // client for album 12's image. An artist alone gives the artist's image, and neither
            // gives an empty string.
            if (AlbumInternal != null)
            {
                return Client.GetAlbumArtworkUri(AlbumInternal.Id, aWidth, aHeight);
            }

            if (ArtistInternal != null)
            {
                return Client.GetArtistArtworkUri(ArtistInternal.Id, aWidth, aHeight);
            }

            return string.Empty;
        }

        #region IDeserializable<TidalClient> Members

        public TidalClient Client { get; set; }

        public string ETag { get; set; }

        public void Deserialize(TidalClient aClient, string aETag)
        {
            Client = aClient;
            ETag = aETag;

            if (ArtistInternal != null)
            {
                ArtistInternal.Deserialize(aClient, aETag);
            }

            if (AlbumInternal != null)
            {
                // Binding the album also binds that album's own artist and label, so the whole
                // graph shares one client and ETag.
                AlbumInternal.Deserialize(aClient, aETag);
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
            return string.Format("Track ({0})", Title);
        }

        #endregion
    }
}
