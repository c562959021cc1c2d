/*
 * Converts TuneIn guide entries into media data for browsing: folders, stations and shows from
 * body and child items, plus schedule entries and topics. Every datum id is the TuneIn codec, a
 * slash and a key. The raw TuneIn values travel in image tags written by CreateDatum. Building a
 * station or show, or adding its details, also records its preset flag in the favourites manager,
 * so favourite state is learnt as a side effect of browsing.
 */
using System.Collections.Generic;
using CyreTro.Os.App;

namespace CyreTro.TuneIn.MediaEndpoint
{
    /// <summary>
    /// Builds the browse data for TuneIn items. The session reads TuneIn's own fields back from the
    /// image tags: Image.Codec lists how to browse ("Key", "ID", "Link"), Image.Width holds the key,
    /// Image.Height the link and Image.Type the guide id. Stations and episodes are playable (no type
    /// tag), shows browse like albums, everything else is a folder.
    /// </summary>
    internal class TuneInMediaDatumFactory
    {
        private readonly ITagManager iTagManager;
        private readonly TuneInFavouritesManager iFavouritesManager;

        public TuneInMediaDatumFactory(ITagManager aTagManager, TuneInFavouritesManager aFavouritesManager)
        {
            iTagManager = aTagManager;
            iFavouritesManager = aFavouritesManager;
        }

        public IMediaDatum CreateContainer(IMediaDatum aParent, IBody aItem)
        {
            // Body items pass their key. Child items, below, pass null, so their folders never
            // list "Key" in Image.Codec.
            return CreateFolder(aItem.Key, aItem.Id, aItem.Link, aItem.Text, aItem.Image);
        }

        public IMediaDatum CreateContainer(IMediaDatum aParent, IChild aItem)
        {
            return CreateFolder(null, aItem.Id, aItem.Link, aItem.Text, aItem.Image);
        }

        public IMediaDatum CreateRadio(IMediaDatum aParent, IBody aItem)
        {
            // The preset flag is recorded before the datum is built, so IsFavourited already
            // answers for this id once the datum is returned.
            iFavouritesManager.SetFavourited(aItem.Id, aItem.isPreset);
            // Body items describe a station or show by its current track; child items use their
            // subtext instead.
            return CreateStationOrShow(aItem.Id, aItem.Link, aItem.Text, aItem.Image, aItem.CurrentTrack);
        }

        public IMediaDatum CreateRadio(IMediaDatum aParent, IChild aItem)
        {
            iFavouritesManager.SetFavourited(aItem.Id, aItem.isPreset);
            return CreateStationOrShow(aItem.Id, aItem.Link, aItem.Text, aItem.Image, aItem.Subtext);
        }

        /// <summary>
        /// Search results that are neither stations nor shows are folders.
        /// </summary>
        public IMediaDatum CreateSearchResult(IMediaDatum aParent, IBody aItem)
        {
            // A result with no id is always a folder, because the station-or-show check is made
            // only when an id exists.
            if (aItem.Id != null && aItem.IsStationOrShow())
            {
                return CreateRadio(aParent, aItem);
            }
            return CreateContainer(aParent, aItem);
        }

        public IMediaDatum CreateSchedule(IMediaDatum aParent, ISchedule aItem)
        {
            // The key falls back to the title when there is no id. The codec lists only "Link",
            // and only when a link exists; no key is stored.
            var datum = CreateDatum(aItem.Id ?? aItem.Title, aItem.Link != null ? new[] { "Link" } : new string[0], null, aItem.Link, aItem.Id);
            datum.Add(iTagManager.Audio.Title, aItem.Convert());
            AddValue(datum, iTagManager.Audio.Artwork, aItem.Image);
            return datum;
        }

        public IMediaDatum CreateTopic(IMediaDatum aParent, ITopic aItem)
        {
            // An empty codec list means no Image.Codec tag is written, so a topic offers no
            // further browsing. Its link is stored both as Image.Height and as the playable
            // Audio.Uri.
            var datum = CreateDatum(aItem.Id ?? aItem.Title, new string[0], null, aItem.Link, aItem.Id);
            AddValue(datum, iTagManager.Audio.Title, aItem.Title);
            AddValue(datum, iTagManager.Audio.Description, aItem.SubText);
            AddValue(datum, iTagManager.Audio.Artwork, aItem.Image);
            AddValue(datum, iTagManager.Audio.Uri, aItem.Link);
            // Duration is always added, so a topic with no duration still gets its default value
            // as text.
            datum.Add(iTagManager.Audio.Duration, aItem.Duration.ToString());
            return datum;
        }

        /// <summary>
        /// Adds what describing a station tells, to the station being browsed.
        /// </summary>
        public void AddToRadio(IMediaDatum aDatum, IRadio aRadio)
        {
            iFavouritesManager.SetFavourited(aRadio.Id, aRadio.isPreset);
            // SetValue, unlike AddValue, wraps the text in a MediaValue. Both skip null or empty
            // text, so a missing slogan adds nothing and leaves any earlier description in place.
            SetValue((MediaDatum)aDatum, iTagManager.Audio.Description, aRadio.Slogan);
        }

        /// <summary>
        /// Adds what describing a show tells to the show being browsed; Playlist.PlaylistType says
        /// whether it has episodes to play.
        /// </summary>
        public void AddToProgram(IMediaDatum aDatum, IProgram aProgram)
        {
            iFavouritesManager.SetFavourited(aProgram.Id, aProgram.isPreset);
            SetValue((MediaDatum)aDatum, iTagManager.Audio.Description, aProgram.Description);
            // bool.ToString gives "True" or "False", and that text is stored as PlaylistType.
            SetValue((MediaDatum)aDatum, iTagManager.Playlist.PlaylistType, aProgram.hasTopics.ToString());
        }

        private IMediaDatum CreateFolder(string aKey, string aId, string aLink, string aText, string aImage)
        {
            // For example, a key and a link give the codec list Key then Link. An item with only a
            // link gives Link alone, and one with neither gives an empty list and no Codec tag.
            var codec = new List<string>();
            if (aKey != null)
            {
                codec.Add("Key");
            }
            if (aLink != null)
            {
                codec.Add("Link");
            }
            // The key is the first non-null of key, id, link and text; with no key and an id of
            // abc, the datum id is the codec, a slash and abc. The Folder type tag marks the datum
            // as a folder.
            var datum = CreateDatum(aKey ?? aId ?? aLink ?? aText, codec, aKey, aLink, aId, iTagManager.System.Folder);
            AddValue(datum, iTagManager.Container.Title, aText);
            AddValue(datum, iTagManager.Container.Artwork, aImage);
            return datum;
        }

        private IMediaDatum CreateStationOrShow(string aId, string aLink, string aText, string aImage, string aDescription)
        {
            // Shows get the Album type tag and a Container title, so they browse as albums do;
            // every other id here is treated as a station.
            if (aId.IsShow())
            {
                var show = CreateDatum(aId, new[] { "ID" }, null, aLink, aId, iTagManager.Audio.Album);
                AddValue(show, iTagManager.Container.Title, aText);
                AddValue(show, iTagManager.Container.Artwork, aImage);
                AddValue(show, iTagManager.Audio.Description, aDescription);
                return show;
            }
            // No type tag is passed, which leaves the station playable. Its title and artwork go
            // under Audio tags, and its link becomes Audio.Uri.
            var station = CreateDatum(aId, new[] { "ID" }, null, aLink, aId);
            // Its details are a station's, though it plays as a track does.
            AddValue(station, iTagManager.System.Realm, "Station Info");
            AddValue(station, iTagManager.Audio.Title, aText);
            AddValue(station, iTagManager.Audio.Artwork, aImage);
            AddValue(station, iTagManager.Audio.Description, aDescription);
            AddValue(station, iTagManager.Audio.Uri, aLink);
            return station;
        }

        private MediaDatum CreateDatum(string aKey, IEnumerable<string> aCodec, string aWidth, string aHeight, string aType, params ITag[] aTypeTags)
        {
            var datum = new MediaDatum(string.Format("{0}/{1}", TuneInClient.kTuneInCodec, aKey), aTypeTags);
            // The codec sequence is copied into a list so its count is known; an empty sequence
            // writes no Image.Codec tag.
            var codec = new List<string>(aCodec);
            if (codec.Count > 0)
            {
                datum.Add(iTagManager.Image.Codec, new MediaValue(codec));
            }
            // Image.Width, Height and Type carry the key, the link and the guide id. AddValue
            // drops null or empty ones, so an absent tag means the value was not known.
            AddValue(datum, iTagManager.Image.Width, aWidth);
            AddValue(datum, iTagManager.Image.Height, aHeight);
            AddValue(datum, iTagManager.Image.Type, aType);
            return datum;
        }

        private static void AddValue(MediaDatum aDatum, ITag aTag, string aValue)
        {
            if (!string.IsNullOrEmpty(aValue))
            {
                aDatum.Add(aTag, aValue);
            }
        }

        private static void SetValue(MediaDatum aDatum, ITag aTag, string aValue)
        {
            if (!string.IsNullOrEmpty(aValue))
            {
                aDatum.Add(aTag, new MediaValue(aValue));
            }
        }
    }
}
