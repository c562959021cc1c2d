// Stand-in for the devices on the LAN: the description of the simulated players and media servers,
// read from devices.json beside this assembly.
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace CyreTro.Os.Support
{
    internal class DevicesConfiguration
    {
        /// <summary>
        /// The address devices.json gives the devices' own files, which are served from DeviceImages.
        /// </summary>
        private const string kDeviceBase = "http://127.0.0.1/";

        public List<Player> Players { get; set; }
        public List<Server> Servers { get; set; }

        public static DevicesConfiguration Load()
        {
            var path = Path.Combine(Path.GetDirectoryName(typeof(DevicesConfiguration).Assembly.Location), "devices.json");
            var options = new JsonSerializerOptions { PropertyNameCaseInsensitive = true };
            return JsonSerializer.Deserialize<DevicesConfiguration>(File.ReadAllText(path).Replace(kDeviceBase, DeviceImages.Base), options);
        }

        internal class Player
        {
            public string Udn { get; set; }
            public string Room { get; set; }
            public string Name { get; set; }
            public string Manufacturer { get; set; }
            public string Model { get; set; }
            public string Serial { get; set; }
            public string Image { get; set; }
            public uint Volume { get; set; }
            public uint VolumeLimit { get; set; }
            public bool Sender { get; set; }
            public string ProtocolInfo { get; set; }
            public List<Source> Sources { get; set; }
            public List<Preset> Presets { get; set; }
            public List<Account> Credentials { get; set; }
            public List<Dictionary<string, string>> Queue { get; set; }
        }

        internal class Source
        {
            public string Name { get; set; }
            public string Type { get; set; }
            public bool Visible { get; set; }
        }

        internal class Preset
        {
            public string Title { get; set; }
            public string Uri { get; set; }
            public string Artwork { get; set; }
        }

        internal class Account
        {
            public string Id { get; set; }
            public string Data { get; set; }
            public bool PasswordRequired { get; set; } = true;
            public bool Enabled { get; set; } = true;
        }

        internal class Server
        {
            public string Udn { get; set; }
            public string Name { get; set; }
            public string Manufacturer { get; set; }
            public bool List { get; set; } = true;
            public bool Search { get; set; } = true;
            public int Failures { get; set; }
            public List<Album> Albums { get; set; }
        }

        internal class Album
        {
            public string Title { get; set; }
            public string Artist { get; set; }
            public string Genre { get; set; }
            public string Year { get; set; }
            public string Codec { get; set; }
            public List<Track> Tracks { get; set; }
        }

        internal class Track
        {
            public string Title { get; set; }
            public string Composer { get; set; }
            public uint Duration { get; set; }
        }
    }
}
