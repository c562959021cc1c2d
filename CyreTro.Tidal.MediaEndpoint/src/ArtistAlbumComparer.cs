/*
 * Compares albums by type rank, then by release year in descending order, then by title ignoring
 * case. Every tag is read as text, and a missing value counts as an empty string.
 */
using System;
using System.Collections.Generic;
using CyreTro.Os.App;

namespace CyreTro.Tidal.MediaEndpoint
{
    /// <summary>
    /// Orders an artist's albums: albums, then EPs, then singles, then the rest (compilations);
    /// within each, newest first, then by title.
    /// </summary>
    internal class ArtistAlbumComparer : IComparer<IMediaDatum>
    {
        private static readonly string[] kTypeOrder = { "ALBUM", "EP", "SINGLE" };
        private readonly ITagManager iTagManager;

        public ArtistAlbumComparer(ITagManager aTagManager)
        {
            iTagManager = aTagManager;
        }

        public int Compare(IMediaDatum aX, IMediaDatum aY)
        {
            int result = TypeRank(aX).CompareTo(TypeRank(aY));
            if (result == 0)
            {
                // The arguments are swapped to put the newest first. For years "2021" and "2019"
                // this compares "2019" with "2021" and gets a negative result, so the 2021 album
                // sorts first. An album with no year sorts after dated ones.
                result = string.CompareOrdinal(Value(aY, iTagManager.Audio.AlbumYear), Value(aX, iTagManager.Audio.AlbumYear));
            }
            if (result == 0)
            {
                result = string.Compare(Value(aX, iTagManager.Container.Title), Value(aY, iTagManager.Container.Title), StringComparison.OrdinalIgnoreCase);
            }
            return result;
        }

        private int TypeRank(IMediaDatum aDatum)
        {
            int rank = Array.IndexOf(kTypeOrder, Value(aDatum, iTagManager.Audio.Type));
            // Array.IndexOf matches case-sensitively, so "ALBUM" ranks 0, "EP" 1 and "SINGLE" 2.
            // Anything else, including "COMPILATION" or a missing type, ranks 3.
            return rank < 0 ? kTypeOrder.Length : rank;
        }

        private static string Value(IMediaDatum aDatum, ITag aTag)
        {
            return aDatum[aTag] != null ? aDatum[aTag].Value ?? string.Empty : string.Empty;
        }
    }
}
