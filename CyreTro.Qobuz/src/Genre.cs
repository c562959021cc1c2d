/*
 * Plain data holder for a genre as mapped from JSON; it has no Deserialize step and keeps no
 * client.
 */
using RestSharp.Deserializers;
using CyreTro.MediaEndpoint.Support;

namespace CyreTro.Qobuz
{
    internal class Genre : IGenre
    {
        public Genre()
        {
        }

        public uint Id { get; set; }
        public string Color { get; set; }
        public string Name { get; set; }
        public string Slug { get; set; }
    }
}
