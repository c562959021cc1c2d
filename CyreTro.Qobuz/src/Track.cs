/*
 * Implements ITrack as a RestSharp deserialization target. DeserializeAs attributes map snake_case
 * response fields, and the nested composer, album and performer objects are stored in concrete
 * Artist and Album properties that the interface getters return. Deserialize records the owning
 * client and ETag, and AlbumName and ArtistName are recomputed from the nested objects on each
 * read.
 */
using CyreTro.MediaEndpoint.Support;
using RestSharp.Deserializers;

namespace CyreTro.Qobuz
{
    internal class Track : ITrack, IDeserializable<QobuzClient>
    {
        public Track()
        {
        }

        public string Id { get; set; }

        /// <summary>
        /// Returns ComposerInternal as an IArtist, so it stays null until that property is set.
        /// </summary>
        public IArtist Composer
        {
            get { return ComposerInternal; }
        }

        public string Performers { get; set; }

        public IAlbum Album
        {
            get { return AlbumInternal; }
        }

        public IArtist Performer
        {
            get { return PerformerInternal; }
        }

        public uint Duration { get; set; }

        public string Title { get; set; }

        public string Copyright { get; set; }

        [DeserializeAs(Name = "media_number")]
        public uint MediaNumber { get; set; }

        [DeserializeAs(Name = "track_number")]
        public uint TrackNumber { get; set; }

        public string Version { get; set; }

        public bool Purchasable { get; set; }

        public bool Previewable { get; set; }

        public bool Sampleable { get; set; }

        public bool Downloadable { get; set; }

        public bool Displayable { get; set; }

        public int PurchasableAt { get; set; }

        public string AlbumName
        {
            // Falls back to an empty string rather than null, so a track with no album object
            // yields "".
            get { return (Album != null) ? Album.Title : string.Empty; }
        }

        public string ArtistName
        {
            get { return (Performer != null) ? Performer.Name : string.Empty ; }
        }

        [DeserializeAs(Name = "streamable")]
        public bool AllowStreaming { get; set; }

        [DeserializeAs(Name ="streamable_at")]
        public int StreamStartDate { get; set; }

        /// <summary>
        /// These are public with concrete types so the deserializer can fill them, and the ITrack
        /// getters expose them through interfaces.
        /// </summary>
        [DeserializeAs(Name = "composer")]
        public Artist ComposerInternal { get; set; }

        [DeserializeAs(Name= "album")]
        public Album AlbumInternal { get; set; }

        [DeserializeAs(Name="performer")]
        public Artist PerformerInternal { get; set; }        

        public QobuzClient Client { get; set; }

        public string ETag { get; set; }

        #region IDeserializable

        /// <summary>
        /// Stores only the client and ETag passed in and leaves every data property as it is.
        /// </summary>
        public void Deserialize (QobuzClient aClient, string aETag)
        {
            Client = aClient;
            ETag = aETag;
        }

        #endregion

        public override string ToString ()
        {
            // A null Title formats as "Track ()".
            return string.Format ("Track ({0})", Title);
        }

    }
}
