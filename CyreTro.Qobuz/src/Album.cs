/*
 * Holds one album record as mapped from a JSON response, with DeserializeAs attributes renaming
 * snake_case keys such as tracks_count and released_at onto the properties. Nested genre, image,
 * label, artist and composer objects are filled into the concrete Internal properties, and the
 * interface-typed properties only read those same objects back. Deserialize is called afterwards
 * to attach the client and ETag that came with the record.
 */
using System;
using RestSharp.Deserializers;
using CyreTro.MediaEndpoint.Support;

namespace CyreTro.Qobuz
{
    internal class Album : IAlbum, IDeserializable<QobuzClient>, IStreamable
    {
        public Album()
        {
        }

        [DeserializeAs(Name="tracks_count")]
        public uint NumberOfTracks { get; set; }
        public IGenre Genre { get { return GenreInternal; } }
        public IImagePack Image { get { return ImageInternal; } }
        [DeserializeAs(Name="media_count")]
        public uint MediaCount { get; set; }
        public IRecordLabel RecordLabel { get { return RecordLabelInternal; } }
        public string Id { get; set; }
        [DeserializeAs(Name="released_at")]
        public string ReleasedAt { get; set; }
        public uint Duration { get; set; }
        public string Title { get; set; }
        public string Description { get; set; }
        public IArtist Artist { get { return ArtistInternal; } }
        [DeserializeAs(Name="qobuz_id")]
        public string QobuzId { get; set; }
        public float Popularity { get; set; }
        public bool Purchasable { get; set; }
        public bool Previewable { get; set; }
        public bool Sampleable { get; set; }
        public bool Downloadable { get; set; }
        public bool Displayable { get; set; }
        public string PurchasableAt { get; set; }
        /// <summary>
        /// Yields an empty string instead of throwing when the response had no artist object.
        /// </summary>
        public string ArtistName { get { if (ArtistInternal == null) { return String.Empty; } return ArtistInternal.Name; } }
        public IArtist Composer { get { return ComposerInternal; } }
        public String Copyright { get; set; }
        [DeserializeAs(Name="product_url")]
        public string ProductUrl { get; set; }
        public string Url { get; set; }
        public string Slug { get; set; }
        [DeserializeAs(Name="relative_url")]
        public string RelativeUrl { get; set; }
        [DeserializeAs(Name="streamable")]
        public bool AllowStreaming { get; set; }
        [DeserializeAs(Name="streamable_at")]
        public int StreamStartDate { get; set; }

        public QobuzClient Client { get; set; }
        public string  ETag { get; set; }

        /// <summary>
        /// Does no parsing: it only records the client and ETag, so it runs after the JSON mapping
        /// has filled the properties, and until then Client and ETag are null.
        /// </summary>
        public void Deserialize(QobuzClient aClient, String aETag)
        {
            Client = aClient;
            ETag = aETag;
        }

        /// <summary>
        /// The deserializer fills these concrete properties, and Genre, Image, RecordLabel, Artist
        /// and Composer read through to them, returning null when the key was absent.
        /// </summary>
        [DeserializeAs(Name="genre")]
        public Genre GenreInternal { get; set; }
        [DeserializeAs(Name="image")]
        public ImagePack ImageInternal { get; set; }
        [DeserializeAs(Name="label")]
        public RecordLabel RecordLabelInternal { get; set; }
        [DeserializeAs(Name="artist")]
        public Artist ArtistInternal { get; set; }
        [DeserializeAs(Name="composer")]
        public Artist ComposerInternal { get; set; }
    }
}
