/*
 * Holds one artist record mapped from JSON, with its album counts renamed from snake_case keys and
 * the nested image object stored in ImageInternal, which Image exposes through the interface.
 * Deserialize afterwards attaches the client and ETag.
 */
using System;
using RestSharp.Deserializers;
using CyreTro.MediaEndpoint.Support;

namespace CyreTro.Qobuz
{
    internal class Artist : IArtist, IDeserializable<QobuzClient>
    {
        public Artist()
        {
        }

        public string Id { get; set; }
        [DeserializeAs(Name="albums_count")]
        public uint AlbumsCount { get; set; }
        public string Slug { get; set; }
        public string Name { get; set; }
        public IImagePack Image { get { return ImageInternal; } }
        [DeserializeAs(Name="albums_as_primary_composer_count")]

        public uint AlbumsAsPrimaryComposerCount { get; set; }

        [DeserializeAs(Name="albums_as_primary_artist_count")]
        public uint AlbumsAsPrimaryArtistCount { get; set; }
        [DeserializeAs(Name="image")]

        public ImagePack ImageInternal { get; set; }

        public QobuzClient Client { get; set; }
        public string ETag { get; set; }

        public void Deserialize(QobuzClient aClient, String aETag)
        {
            Client = aClient;
            ETag = aETag;
        }

        /// <summary>
        /// Gives a readable label for logs and debugging; a null Name prints as Artist ().
        /// </summary>
        public override string ToString()
        {
            return string.Format("Artist ({0})", Name);
        }

    }
}
