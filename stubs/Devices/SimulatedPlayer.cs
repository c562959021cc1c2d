// Stand-in for a networked music player on the LAN: a room with sources, volume, a queue, radio
// presets, a multi-room receiver and streaming-service accounts. Its state changes as a player's
// does: the queue is edited by id, the transport runs a clock while playing, volume stays within
// its limit, a source plays only while it is current.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace CyreTro.Os.Support
{
    internal class SimulatedPlayer : IInjectorDevice, IDisposable
    {
        private const string kPlaying = "Playing";
        private const string kPaused = "Paused";
        private const string kStopped = "Stopped";

        private readonly object iLock;
        private readonly DevicesConfiguration.Player iConfig;
        private readonly List<DeviceSource> iSources;
        private readonly Random iRandom;
        private readonly List<PlayerService> iServices;
        private readonly Timer iTimer;

        private bool iStandby;
        private uint iSourceIndex;
        private uint iVolume;
        private bool iMute;
        private readonly List<DeviceTrack> iTracks;
        private uint iNextId;
        private uint iTrackId;
        private string iPlaylistState;
        private bool iShuffle;
        private bool iRepeat;
        private readonly List<DeviceTrack> iPresets;
        private uint iRadioId;
        private string iRadioUri;
        private IDictionary<string, string> iRadioMetadata;
        private string iRadioState;
        private string iReceiverUri;
        private string iReceiverState;
        private uint iSeconds;
        private readonly Dictionary<string, Account> iAccounts;

        public SimulatedPlayer(DevicesConfiguration.Player aConfig)
        {
            iLock = new object();
            iConfig = aConfig;
            iSources = aConfig.Sources.Select(s => new DeviceSource(s.Name, s.Type, s.Visible)).ToList();
            iRandom = new Random();
            iVolume = aConfig.Volume;
            iTracks = (aConfig.Queue ?? new List<Dictionary<string, string>>()).Select((m, i) => new DeviceTrack((uint)i + 1, m)).ToList();
            iNextId = (uint)iTracks.Count + 1;
            iPlaylistState = kStopped;
            iPresets = aConfig.Presets.Select((p, i) => new DeviceTrack((uint)i + 1, new Dictionary<string, string>
            {
                { DeviceMetadata.kTitle, p.Title }, { DeviceMetadata.kUri, p.Uri }, { DeviceMetadata.kArtwork, p.Artwork }
            })).ToList();
            iRadioUri = string.Empty;
            iRadioState = kStopped;
            iReceiverUri = string.Empty;
            iReceiverState = kStopped;
            iAccounts = aConfig.Credentials.ToDictionary(c => c.Id, c => new Account(c.Data, c.PasswordRequired) { Enabled = c.Enabled });
            iServices = new List<PlayerService> { new ProductService(this), new VolumeService(this), new InfoService(this), new TimeService(this) };
            if (HasSource("Playlist"))
            {
                iServices.Add(new PlaylistService(this));
            }
            if (HasSource("Radio"))
            {
                iServices.Add(new RadioService(this));
            }
            if (HasSource("Receiver"))
            {
                iServices.Add(new ReceiverService(this));
            }
            if (iAccounts.Count > 0)
            {
                iServices.Add(new CredentialsService(this));
            }
            // The play position here comes from this one-second timer, not from audio actually
            // played. Tick adds a second only while the current source's state is Playing and the
            // player is out of standby. A real player reports how far its own playback has
            // reached.
            iTimer = new Timer(Tick, null, 1000, 1000);
        }

        public string Udn
        {
            get { return iConfig.Udn; }
        }

        public T Service<T>() where T : class
        {
            return iServices.OfType<T>().FirstOrDefault();
        }

        public void Dispose()
        {
            iTimer.Dispose();
        }

        #region State

        private bool HasSource(string aType)
        {
            return iSources.Any(s => s.Type == aType);
        }

        private string CurrentType
        {
            get { return iSources[(int)iSourceIndex].Type; }
        }

        /// <summary>
        /// Runs the change under the lock, then tells every service.
        /// </summary>
        private void Change(Action aChange)
        {
            lock (iLock)
            {
                aChange();
            }
            foreach (var service in iServices)
            {
                service.Raise();
            }
        }

        private T Read<T>(Func<T> aRead)
        {
            lock (iLock)
            {
                return aRead();
            }
        }

        /// <summary>
        /// Makes the source current, leaves standby and stops the sources that are not current; a
        /// new source starts its time at zero.
        /// </summary>
        private void Select(uint aIndex)
        {
            if (aIndex >= iSources.Count)
            {
                return;
            }
            if (aIndex != iSourceIndex)
            {
                iSeconds = 0;
            }
            iSourceIndex = aIndex;
            iStandby = false;
            var type = CurrentType;
            if (type != "Playlist")
            {
                iPlaylistState = kStopped;
            }
            if (type != "Radio")
            {
                iRadioState = kStopped;
            }
            if (type != "Receiver")
            {
                iReceiverState = kStopped;
            }
        }

        private void SelectType(string aType)
        {
            if (CurrentType != aType)
            {
                Select((uint)iSources.FindIndex(s => s.Type == aType));
            }
            iStandby = false;
        }

        private int IndexOf(uint aId)
        {
            return iTracks.FindIndex(t => t.Id == aId);
        }

        private uint Duration
        {
            get
            {
                var index = IndexOf(iTrackId);
                string duration;
                uint seconds;
                if (CurrentType == "Playlist" && index >= 0 && iTracks[index].Metadata.TryGetValue(DeviceMetadata.kDuration, out duration) && uint.TryParse(duration, out seconds))
                {
                    return seconds;
                }
                return 0;
            }
        }

        /// <summary>
        /// Moves to the next track: a random other one in shuffle, the first after the last in
        /// repeat, else nowhere: then the queue stops.
        /// </summary>
        private void Advance()
        {
            var index = IndexOf(iTrackId);
            iSeconds = 0;
            if (iTracks.Count == 0)
            {
                return;
            }
            if (iShuffle && iTracks.Count > 1)
            {
                var other = iTracks.Where(t => t.Id != iTrackId).ToList();
                iTrackId = other[iRandom.Next(other.Count)].Id;
            }
            else if (index + 1 < iTracks.Count)
            {
                iTrackId = iTracks[index + 1].Id;
            }
            else if (iRepeat)
            {
                iTrackId = iTracks[0].Id;
            }
            else
            {
                iPlaylistState = kStopped;
            }
        }

        private void Tick(object aState)
        {
            bool trackEnded = false;
            bool ticked = false;
            lock (iLock)
            {
                if (iStandby)
                {
                    return;
                }
                var type = CurrentType;
                var playing = (type == "Playlist" && iPlaylistState == kPlaying) || (type == "Radio" && iRadioState == kPlaying) || (type == "Receiver" && iReceiverState == kPlaying);
                if (playing)
                {
                    ticked = true;
                    iSeconds++;
                    var duration = Duration;
                    if (type == "Playlist" && duration > 0 && iSeconds >= duration)
                    {
                        trackEnded = true;
                        Advance();
                    }
                }
            }
            foreach (var service in iServices)
            {
                if (trackEnded || (ticked && service is TimeService))
                {
                    service.Raise();
                }
            }
        }

        #endregion

        #region Services

        private abstract class PlayerService : IDeviceService
        {
            protected readonly SimulatedPlayer iPlayer;

            protected PlayerService(SimulatedPlayer aPlayer)
            {
                iPlayer = aPlayer;
            }

            public event Action Changed;

            public void Raise()
            {
                var changed = Changed;
                if (changed != null)
                {
                    changed();
                }
            }
        }

        private class ProductService : PlayerService, IDeviceProduct
        {
            public ProductService(SimulatedPlayer aPlayer) : base(aPlayer)
            {
            }

            public string Room { get { return iPlayer.iConfig.Room; } }
            public string Name { get { return iPlayer.iConfig.Name; } }
            public string ManufacturerName { get { return iPlayer.iConfig.Manufacturer; } }
            public string ModelName { get { return iPlayer.iConfig.Model; } }
            public string ProductImageUri { get { return iPlayer.iConfig.Image; } }
            public string ProductId { get { return iPlayer.iConfig.Serial; } }
            public bool Standby { get { return iPlayer.Read(() => iPlayer.iStandby); } }
            public IList<DeviceSource> Sources { get { return iPlayer.iSources.ToArray(); } }
            public uint SourceIndex { get { return iPlayer.Read(() => iPlayer.iSourceIndex); } }

            /// <summary>
            /// Going to standby stops whatever plays.
            /// </summary>
            public void SetStandby(bool aValue)
            {
                iPlayer.Change(() =>
                {
                    if (aValue)
                    {
                        iPlayer.iPlaylistState = kStopped;
                        iPlayer.iRadioState = kStopped;
                        iPlayer.iReceiverState = kStopped;
                    }
                    iPlayer.iStandby = aValue;
                });
            }

            public void SetSourceIndex(uint aIndex)
            {
                iPlayer.Change(() => iPlayer.Select(aIndex));
            }
        }

        private class VolumeService : PlayerService, IDeviceVolume
        {
            public VolumeService(SimulatedPlayer aPlayer) : base(aPlayer)
            {
            }

            public uint Volume { get { return iPlayer.Read(() => iPlayer.iVolume); } }
            public uint VolumeLimit { get { return iPlayer.iConfig.VolumeLimit; } }
            public bool Mute { get { return iPlayer.Read(() => iPlayer.iMute); } }

            public void VolumeInc()
            {
                iPlayer.Change(() => iPlayer.iVolume = Math.Min(iPlayer.iVolume + 1, VolumeLimit));
            }

            public void VolumeDec()
            {
                iPlayer.Change(() => iPlayer.iVolume = (iPlayer.iVolume == 0) ? 0 : iPlayer.iVolume - 1);
            }

            public void SetMute(bool aValue)
            {
                iPlayer.Change(() => iPlayer.iMute = aValue);
            }
        }

        /// <summary>
        /// The current track of the queue, or the radio channel; inputs and the receiver give none.
        /// </summary>
        private class InfoService : PlayerService, IDeviceInfo
        {
            public InfoService(SimulatedPlayer aPlayer) : base(aPlayer)
            {
            }

            public IDictionary<string, string> Metadata
            {
                get
                {
                    return iPlayer.Read(() =>
                    {
                        var type = iPlayer.CurrentType;
                        var index = iPlayer.IndexOf(iPlayer.iTrackId);
                        if (type == "Playlist" && index >= 0)
                        {
                            return iPlayer.iTracks[index].Metadata;
                        }
                        return (type == "Radio") ? iPlayer.iRadioMetadata : null;
                    });
                }
            }

            public IDictionary<string, string> Metatext
            {
                get { return null; }
            }

            public uint SampleRate { get { return Number(DeviceMetadata.kSampleRate); } }
            public uint BitDepth { get { return Number(DeviceMetadata.kBitDepth); } }
            public uint BitRate { get { return Number(DeviceMetadata.kBitRate); } }
            public string CodecName { get { return Field(DeviceMetadata.kCodec) ?? string.Empty; } }
            public bool Lossless { get { return CodecName == "flac" || CodecName == "wav"; } }

            private string Field(string aKey)
            {
                var metadata = Metadata;
                string value = null;
                if (metadata != null)
                {
                    metadata.TryGetValue(aKey, out value);
                }
                return value;
            }

            private uint Number(string aKey)
            {
                uint value;
                uint.TryParse(Field(aKey), out value);
                return value;
            }
        }

        private class TimeService : PlayerService, IDeviceTime
        {
            public TimeService(SimulatedPlayer aPlayer) : base(aPlayer)
            {
            }

            public uint Seconds { get { return iPlayer.Read(() => iPlayer.iSeconds); } }
            public uint Duration { get { return iPlayer.Read(() => iPlayer.Duration); } }
        }

        private class PlaylistService : PlayerService, IDevicePlaylist
        {
            public PlaylistService(SimulatedPlayer aPlayer) : base(aPlayer)
            {
            }

            public IList<DeviceTrack> Tracks { get { return iPlayer.Read(() => iPlayer.iTracks.ToArray()); } }
            public uint Id { get { return iPlayer.Read(() => iPlayer.iTrackId); } }
            public bool Shuffle { get { return iPlayer.Read(() => iPlayer.iShuffle); } }
            public bool Repeat { get { return iPlayer.Read(() => iPlayer.iRepeat); } }
            public string ProtocolInfo { get { return iPlayer.iConfig.ProtocolInfo; } }
            public string TransportState { get { return iPlayer.Read(() => iPlayer.iPlaylistState); } }

            public void Play()
            {
                iPlayer.Change(() =>
                {
                    if (iPlayer.iTracks.Count > 0)
                    {
                        if (iPlayer.IndexOf(iPlayer.iTrackId) < 0)
                        {
                            iPlayer.iTrackId = iPlayer.iTracks[0].Id;
                        }
                        iPlayer.SelectType("Playlist");
                        iPlayer.iPlaylistState = kPlaying;
                    }
                });
            }

            public void Pause()
            {
                iPlayer.Change(() =>
                {
                    if (iPlayer.iPlaylistState == kPlaying)
                    {
                        iPlayer.iPlaylistState = kPaused;
                    }
                });
            }

            public void Stop()
            {
                iPlayer.Change(() =>
                {
                    iPlayer.iPlaylistState = kStopped;
                    iPlayer.iSeconds = 0;
                });
            }

            public void Next()
            {
                iPlayer.Change(() => iPlayer.Advance());
            }

            public void Previous()
            {
                iPlayer.Change(() =>
                {
                    var index = iPlayer.IndexOf(iPlayer.iTrackId);
                    if (index > 0)
                    {
                        iPlayer.iTrackId = iPlayer.iTracks[index - 1].Id;
                    }
                    else if (index == 0 && iPlayer.iRepeat)
                    {
                        iPlayer.iTrackId = iPlayer.iTracks.Last().Id;
                    }
                    iPlayer.iSeconds = 0;
                });
            }

            public void SeekSecondAbsolute(uint aSeconds)
            {
                iPlayer.Change(() =>
                {
                    if (aSeconds <= iPlayer.Duration)
                    {
                        iPlayer.iSeconds = aSeconds;
                    }
                });
            }

            public void SeekId(uint aId)
            {
                iPlayer.Change(() =>
                {
                    if (iPlayer.IndexOf(aId) >= 0)
                    {
                        iPlayer.iTrackId = aId;
                        iPlayer.iSeconds = 0;
                        iPlayer.SelectType("Playlist");
                        iPlayer.iPlaylistState = kPlaying;
                    }
                });
            }

            /// <summary>
            /// Fails for an after-id that is not in the queue.
            /// </summary>
            public Task<uint> Insert(uint aAfterId, string aUri, IDictionary<string, string> aMetadata)
            {
                uint id = 0;
                try
                {
                    iPlayer.Change(() =>
                    {
                        var index = (aAfterId == 0) ? -1 : iPlayer.IndexOf(aAfterId);
                        if (aAfterId != 0 && index < 0)
                        {
                            throw new ArgumentException("No track " + aAfterId);
                        }
                        id = iPlayer.iNextId++;
                        var metadata = new Dictionary<string, string>(aMetadata);
                        metadata[DeviceMetadata.kUri] = aUri;
                        iPlayer.iTracks.Insert(index + 1, new DeviceTrack(id, metadata));
                    });
                }
                catch (ArgumentException e)
                {
                    return Task.FromException<uint>(e);
                }
                return Task.FromResult(id);
            }

            /// <summary>
            /// Deleting the current track moves on to the one after it, or stops.
            /// </summary>
            public void DeleteId(uint aId)
            {
                iPlayer.Change(() =>
                {
                    var index = iPlayer.IndexOf(aId);
                    if (index < 0)
                    {
                        return;
                    }
                    iPlayer.iTracks.RemoveAt(index);
                    if (aId == iPlayer.iTrackId)
                    {
                        iPlayer.iSeconds = 0;
                        iPlayer.iTrackId = (index < iPlayer.iTracks.Count) ? iPlayer.iTracks[index].Id : 0;
                        if (iPlayer.iTrackId == 0)
                        {
                            iPlayer.iPlaylistState = kStopped;
                        }
                    }
                });
            }

            public void DeleteAll()
            {
                iPlayer.Change(() =>
                {
                    iPlayer.iTracks.Clear();
                    iPlayer.iTrackId = 0;
                    iPlayer.iSeconds = 0;
                    iPlayer.iPlaylistState = kStopped;
                });
            }

            public void MoveId(uint aId, uint aAfterId)
            {
                iPlayer.Change(() =>
                {
                    var index = iPlayer.IndexOf(aId);
                    if (index < 0 || aId == aAfterId || (aAfterId != 0 && iPlayer.IndexOf(aAfterId) < 0))
                    {
                        return;
                    }
                    var track = iPlayer.iTracks[index];
                    iPlayer.iTracks.RemoveAt(index);
                    iPlayer.iTracks.Insert((aAfterId == 0) ? 0 : iPlayer.IndexOf(aAfterId) + 1, track);
                });
            }

            public void SetShuffle(bool aValue)
            {
                iPlayer.Change(() => iPlayer.iShuffle = aValue);
            }

            public void SetRepeat(bool aValue)
            {
                iPlayer.Change(() => iPlayer.iRepeat = aValue);
            }
        }

        private class RadioService : PlayerService, IDeviceRadio
        {
            public RadioService(SimulatedPlayer aPlayer) : base(aPlayer)
            {
            }

            public IList<DeviceTrack> Presets { get { return iPlayer.iPresets.ToArray(); } }
            public uint Id { get { return iPlayer.Read(() => iPlayer.iRadioId); } }
            public string TransportState { get { return iPlayer.Read(() => iPlayer.iRadioState); } }

            public void SetId(uint aId, string aUri)
            {
                iPlayer.Change(() =>
                {
                    var preset = iPlayer.iPresets.FirstOrDefault(p => p.Id == aId);
                    if (preset != null)
                    {
                        iPlayer.iRadioId = aId;
                        iPlayer.iRadioUri = aUri;
                        iPlayer.iRadioMetadata = preset.Metadata;
                        iPlayer.iSeconds = 0;
                    }
                });
            }

            public void SetChannel(string aUri, IDictionary<string, string> aMetadata)
            {
                iPlayer.Change(() =>
                {
                    iPlayer.iRadioId = 0;
                    iPlayer.iRadioUri = aUri;
                    iPlayer.iRadioMetadata = aMetadata;
                    iPlayer.iSeconds = 0;
                });
            }

            public void Play()
            {
                iPlayer.Change(() =>
                {
                    if (iPlayer.iRadioUri.Length > 0)
                    {
                        iPlayer.SelectType("Radio");
                        iPlayer.iRadioState = kPlaying;
                    }
                });
            }

            public void Pause()
            {
                iPlayer.Change(() =>
                {
                    if (iPlayer.iRadioState == kPlaying)
                    {
                        iPlayer.iRadioState = kPaused;
                    }
                });
            }

            public void Stop()
            {
                iPlayer.Change(() =>
                {
                    iPlayer.iRadioState = kStopped;
                    iPlayer.iSeconds = 0;
                });
            }
        }

        private class ReceiverService : PlayerService, IDeviceReceiver
        {
            public ReceiverService(SimulatedPlayer aPlayer) : base(aPlayer)
            {
            }

            public string Uri { get { return iPlayer.Read(() => iPlayer.iReceiverUri); } }
            public string TransportState { get { return iPlayer.Read(() => iPlayer.iReceiverState); } }

            public void SetSender(string aUri)
            {
                iPlayer.Change(() => iPlayer.iReceiverUri = aUri);
            }

            public void Play()
            {
                iPlayer.Change(() =>
                {
                    if (iPlayer.iReceiverUri.Length > 0)
                    {
                        iPlayer.SelectType("Receiver");
                        iPlayer.iReceiverState = kPlaying;
                    }
                });
            }

            public void Pause()
            {
                Stop();
            }

            public void Stop()
            {
                iPlayer.Change(() =>
                {
                    iPlayer.iReceiverState = kStopped;
                    iPlayer.iSeconds = 0;
                });
            }
        }

        /// <summary>
        /// Any non-empty user with a password (or without, for a service that needs none) signs
        /// in, unless the password starts with "expired", which the service refuses as a wrong one;
        /// a login then gives a new token.
        /// </summary>
        private class CredentialsService : PlayerService, IDeviceCredentials
        {
            private const string kInvalid = "{\"status\":\"401\",\"message\":\"Invalid username or password\"}";

            public CredentialsService(SimulatedPlayer aPlayer) : base(aPlayer)
            {
            }

            public IEnumerable<string> Ids
            {
                get { return iPlayer.iAccounts.Keys.ToArray(); }
            }

            public DeviceCredentials Get(string aId)
            {
                return iPlayer.Read(() =>
                {
                    Account account;
                    if (!iPlayer.iAccounts.TryGetValue(aId, out account))
                    {
                        return null;
                    }
                    return new DeviceCredentials(account.Username, account.Password, account.Enabled, account.Status, account.SignedIn ? account.Data : string.Empty);
                });
            }

            public void Set(string aId, string aUsername, string aPassword)
            {
                iPlayer.Change(() =>
                {
                    var account = iPlayer.iAccounts[aId];
                    account.Username = aUsername ?? string.Empty;
                    account.Password = !string.IsNullOrEmpty(aPassword);
                    account.Refused = account.Password && aPassword.StartsWith("expired", StringComparison.OrdinalIgnoreCase);
                    account.Status = account.SignedIn ? string.Empty : kInvalid;
                });
            }

            public void Clear(string aId)
            {
                iPlayer.Change(() =>
                {
                    var account = iPlayer.iAccounts[aId];
                    account.Username = string.Empty;
                    account.Password = false;
                    account.Refused = false;
                    account.Status = string.Empty;
                });
            }

            public void SetEnabled(string aId, bool aValue)
            {
                iPlayer.Change(() => iPlayer.iAccounts[aId].Enabled = aValue);
            }

            public Task<string> Login(string aId)
            {
                return iPlayer.Read(() =>
                {
                    var account = iPlayer.iAccounts[aId];
                    if (!account.SignedIn || !account.Enabled)
                    {
                        return Task.FromException<string>(new InvalidOperationException("Not signed in to " + aId));
                    }
                    return Task.FromResult("token-" + Guid.NewGuid().ToString("N"));
                });
            }

            public Task<string> ReLogin(string aId)
            {
                return Login(aId);
            }
        }

        private class Account
        {
            public Account(string aData, bool aPasswordRequired)
            {
                Data = aData;
                PasswordRequired = aPasswordRequired;
                Username = string.Empty;
                Status = string.Empty;
                Enabled = true;
            }

            public string Data { get; private set; }
            public bool PasswordRequired { get; private set; }
            public string Username { get; set; }
            public bool Password { get; set; }
            public bool Refused { get; set; }
            public bool Enabled { get; set; }
            public string Status { get; set; }

            public bool SignedIn
            {
                get { return Username.Length > 0 && (Password || !PasswordRequired) && !Refused; }
            }
        }

        #endregion
    }
}
