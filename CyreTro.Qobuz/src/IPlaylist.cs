/*
 * Describes a playlist with three separate settable string lists for images, next to its numeric
 * id, counts, duration, int UpdatedAt and public flag.
 */
using System.Collections.Generic;

namespace CyreTro.Qobuz
{
    public interface IPlaylist
    {
        uint NumberOfTracks { get; set; }
        List<string> Images { get; set; }
        List<string> Images150 { get; set; }
        List<string> Images300 { get; set; }
        uint UsersCount { get; set; }
        uint Id { get; set; }
        uint Duration { get; set; }
        int UpdatedAt { get; set; }
        bool IsPublic { get; set; }
        string Description { get; set; }
        string Name { get; set; }
    }
}
