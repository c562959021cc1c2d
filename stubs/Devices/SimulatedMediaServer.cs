// Stand-in for a media server on the LAN: a small music library that is browsed as a tree
// (albums, artists, genres, composers, all tracks), listed by field, matched and searched, and
// read a page at a time. A server marked with failures fails that many of its first requests, as
// one that is slow to wake does.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace CyreTro.Os.Support
{
    internal class SimulatedMediaServer : IInjectorDevice, IDeviceContentDirectory
    {
        private readonly DevicesConfiguration.Server iConfig;
        private readonly List<DeviceObject> iAlbums;
        private readonly List<DeviceObject> iTracks;
        private readonly Dictionary<DeviceObject, List<DeviceObject>> iAlbumTracks;
        private int iFailures;

        public SimulatedMediaServer(DevicesConfiguration.Server aConfig)
        {
            iConfig = aConfig;
            iAlbums = new List<DeviceObject>();
            iTracks = new List<DeviceObject>();
            iAlbumTracks = new Dictionary<DeviceObject, List<DeviceObject>>();
            iFailures = aConfig.Failures;
            for (int a = 0; a < aConfig.Albums.Count; a++)
            {
                var album = aConfig.Albums[a];
                var artwork = string.Format("{0}library/{1}/{2}/cover.jpg", DeviceImages.Base, aConfig.Udn, a);
                var albumObject = new DeviceObject("album/" + a, "album", new Dictionary<string, string>
                {
                    { DeviceMetadata.kTitle, album.Title }, { DeviceMetadata.kAlbum, album.Title }, { DeviceMetadata.kArtist, album.Artist },
                    { DeviceMetadata.kAlbumArtist, album.Artist }, { DeviceMetadata.kGenre, album.Genre }, { DeviceMetadata.kYear, album.Year },
                    { DeviceMetadata.kArtwork, artwork }
                });
                var lossless = album.Codec == "flac";
                // Every track here gets fixed stream figures: a sample rate of 44100, a bit depth
                // of 16 for flac and empty otherwise, and a bit rate set by the codec alone
                // (1411000 for flac, 320000 otherwise). A real media server reports the figures of
                // the file itself.
                var tracks = album.Tracks.Select((t, i) => new DeviceObject(string.Format("track/{0}/{1}", a, i), string.Empty, new Dictionary<string, string>
                {
                    { DeviceMetadata.kTitle, t.Title }, { DeviceMetadata.kArtist, album.Artist }, { DeviceMetadata.kAlbum, album.Title },
                    { DeviceMetadata.kAlbumArtist, album.Artist }, { DeviceMetadata.kGenre, album.Genre }, { DeviceMetadata.kComposer, t.Composer },
                    { DeviceMetadata.kArtwork, artwork }, { DeviceMetadata.kYear, album.Year }, { DeviceMetadata.kTrack, (i + 1).ToString() },
                    { DeviceMetadata.kDuration, t.Duration.ToString() }, { DeviceMetadata.kCodec, album.Codec },
                    { DeviceMetadata.kSampleRate, "44100" }, { DeviceMetadata.kBitDepth, lossless ? "16" : string.Empty }, { DeviceMetadata.kBitRate, lossless ? "1411000" : "320000" },
                    { DeviceMetadata.kUri, string.Format("{0}library/{1}/{2}/{3}.{4}", DeviceImages.Base, aConfig.Udn, a, i, album.Codec) }
                })).ToList();
                iAlbums.Add(albumObject);
                iTracks.AddRange(tracks);
                iAlbumTracks.Add(albumObject, tracks);
            }
        }

        public string Udn { get { return iConfig.Udn; } }
        public string Name { get { return iConfig.Name; } }
        public string ManufacturerName { get { return iConfig.Manufacturer; } }
        public bool CanList { get { return iConfig.List; } }
        public bool CanSearch { get { return iConfig.Search; } }

        public T Service<T>() where T : class
        {
            return this as T;
        }

        /// <summary>
        /// One container per distinct value of the field, in name order; browsing it gives what
        /// Browse says for its kind.
        /// </summary>
        private List<DeviceObject> Containers(string aKind)
        {
            return iTracks.Select(t => t.Metadata[aKind]).Distinct().OrderBy(v => v, StringComparer.OrdinalIgnoreCase)
                .Select(v => new DeviceObject(aKind + "/" + v, aKind, new Dictionary<string, string> { { DeviceMetadata.kTitle, v }, { aKind, v } })).ToList();
        }

        private static IEnumerable<DeviceObject> Folders()
        {
            return new[] { "Albums", "Artists", "Genres", "Composers", "Tracks" }
                .Select(f => new DeviceObject(f.ToLowerInvariant(), "folder", new Dictionary<string, string> { { DeviceMetadata.kTitle, f } }));
        }

        /// <summary>
        /// An artist or genre holds its albums, a composer the albums that hold tracks written by
        /// them, an album its tracks.
        /// </summary>
        public Task<IDeviceContent> Browse(string aId)
        {
            if (iFailures > 0)
            {
                return Failure();
            }
            IEnumerable<DeviceObject> result;
            var slash = aId.IndexOf('/');
            var kind = (slash < 0) ? aId : aId.Substring(0, slash);
            var value = (slash < 0) ? null : aId.Substring(slash + 1);
            switch (kind)
            {
                case "0": result = Folders(); break;
                case "albums": result = iAlbums; break;
                case "artists": result = Containers(DeviceMetadata.kArtist); break;
                case "genres": result = Containers(DeviceMetadata.kGenre); break;
                case "composers": result = Containers(DeviceMetadata.kComposer); break;
                case "tracks": result = iTracks; break;
                case "album": result = iAlbumTracks.First(p => p.Key.Id == aId).Value; break;
                case DeviceMetadata.kArtist: result = iAlbums.Where(a => a.Metadata[DeviceMetadata.kArtist] == value); break;
                case DeviceMetadata.kGenre: result = iAlbums.Where(a => a.Metadata[DeviceMetadata.kGenre] == value); break;
                case DeviceMetadata.kComposer: result = iAlbums.Where(a => iAlbumTracks[a].Any(t => t.Metadata[DeviceMetadata.kComposer] == value)); break;
                default: return Task.FromException<IDeviceContent>(new KeyNotFoundException("No object " + aId));
            }
            return Content(result);
        }

        /// <summary>
        /// Lists come in title order with their letter index.
        /// </summary>
        public Task<IDeviceContent> List(string aKey)
        {
            if (iFailures > 0)
            {
                return Failure();
            }
            var objects = List(aKey, null).OrderBy(o => o.Metadata[DeviceMetadata.kTitle], StringComparer.OrdinalIgnoreCase).ToList();
            var firsts = objects.Select(o => char.ToUpperInvariant(o.Metadata[DeviceMetadata.kTitle].FirstOrDefault())).ToList();
            var alpha = "#ABCDEFGHIJKLMNOPQRSTUVWXYZ+".Select(c => (uint)((c == '#') ? 0 : (c == '+') ? objects.Count
                : firsts.TakeWhile(f => !char.IsLetter(f) || f < c).Count())).ToList();
            return Task.FromResult<IDeviceContent>(new SimulatedContent(objects, alpha));
        }

        /// <summary>
        /// Albums and tracks are matched on their title, artists, genres and composers on their name.
        /// </summary>
        public Task<IDeviceContent> Match(string aKey, string aValue)
        {
            return Content(List(aKey, o => Matches(o.Metadata[DeviceMetadata.kTitle], aValue)));
        }

        /// <summary>
        /// The tracks any of whose fields hold the text.
        /// </summary>
        public Task<IDeviceContent> Search(string aValue)
        {
            var text = aValue.TrimEnd('*');
            var keys = new[] { DeviceMetadata.kTitle, DeviceMetadata.kArtist, DeviceMetadata.kAlbum, DeviceMetadata.kComposer, DeviceMetadata.kGenre };
            return Content(iTracks.Where(t => keys.Any(k => t.Metadata[k].IndexOf(text, StringComparison.OrdinalIgnoreCase) >= 0)));
        }

        /// <summary>
        /// One of the failures the server still has to give.
        /// </summary>
        private Task<IDeviceContent> Failure()
        {
            iFailures--;
            return Task.FromException<IDeviceContent>(new TimeoutException(iConfig.Name + " did not answer"));
        }

        private IEnumerable<DeviceObject> List(string aKey, Func<DeviceObject, bool> aFilter)
        {
            var filter = aFilter ?? (o => true);
            switch (aKey)
            {
                case DeviceMetadata.kAlbum: return iAlbums.Where(filter);
                case DeviceMetadata.kTitle: return iTracks.Where(filter);
                case DeviceMetadata.kArtist:
                case DeviceMetadata.kGenre:
                case DeviceMetadata.kComposer: return Containers(aKey).Where(filter);
                default: return new DeviceObject[0];
            }
        }

        /// <summary>
        /// A value ending in '*' matches from the start of any word on (so "mira holt*" matches
        /// "Mira Holt"), else the whole field; case is ignored.
        /// </summary>
        private static bool Matches(string aField, string aValue)
        {
            if (aValue.EndsWith("*"))
            {
                var prefix = aValue.TrimEnd('*');
                return (" " + aField).IndexOf(" " + prefix, StringComparison.OrdinalIgnoreCase) >= 0;
            }
            return string.Equals(aField, aValue, StringComparison.OrdinalIgnoreCase);
        }

        private static Task<IDeviceContent> Content(IEnumerable<DeviceObject> aObjects)
        {
            return Task.FromResult<IDeviceContent>(new SimulatedContent(aObjects.ToList()));
        }

        private class SimulatedContent : IDeviceContent
        {
            private readonly List<DeviceObject> iObjects;

            public SimulatedContent(List<DeviceObject> aObjects, IEnumerable<uint> aAlpha = null)
            {
                iObjects = aObjects;
                Alpha = aAlpha;
            }

            public IEnumerable<uint> Alpha { get; private set; }

            public uint Total
            {
                get { return (uint)iObjects.Count; }
            }

            public Task<IList<DeviceObject>> Read(uint aIndex, uint aCount)
            {
                return Task.FromResult<IList<DeviceObject>>(iObjects.Skip((int)aIndex).Take((int)aCount).ToList());
            }
        }
    }
}
