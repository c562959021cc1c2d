/*
 * Describes a playlist whose title and description can be changed and then saved. Asynchronous
 * calls delete it, read its tracks, or insert one or several tracks at a position, and each change
 * call reports its outcome as a bool.
 */
using System;
using System.Threading.Tasks;

using CyreTro.MediaEndpoint.Support;
using System.Collections.Generic;

namespace CyreTro.Tidal
{
    public interface IPlaylist
    {
        uint Id { get; }
        string Uuid { get; }
        string Title { get; set; }
        uint NumberOfTracks { get; }
        uint CreatorId { get; }
        string Description { get; set; }
        uint Duration { get; }
        DateTime LastUpdated { get; }
        DateTime Created { get; }
        string Type { get; }
        bool IsPublicPlaylist { get; }
        string Url { get; }

        string ArtworkUri(uint aWidth, uint aHeight);

        string ETag { get; }
        Task<bool> Delete();

        Task<bool> Save();

        Task<ISnapshot<ITrack>> GetTracks();

        Task<bool> AddTrack(ITrack aTrack, uint aPosition);


        Task<bool> AddTracks(IList<ITrack> aTracks, uint aPosition);
    }
}
