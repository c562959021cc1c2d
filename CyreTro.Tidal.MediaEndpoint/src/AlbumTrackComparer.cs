/*
 * Compares two tracks by their Disc tag and, on a tie, by their Track tag, reading each as an
 * unsigned number.
 */
using System.Collections.Generic;
using CyreTro.Os.App;

namespace CyreTro.Tidal.MediaEndpoint
{
    /// <summary>
    /// Orders an album's tracks by disc, then by track number.
    /// </summary>
    internal class AlbumTrackComparer : IComparer<IMediaDatum>
    {
        private readonly ITagManager iTagManager;

        public AlbumTrackComparer(ITagManager aTagManager)
        {
            iTagManager = aTagManager;
        }

        public int Compare(IMediaDatum aX, IMediaDatum aY)
        {
            int result = Number(aX, iTagManager.Audio.Disc).CompareTo(Number(aY, iTagManager.Audio.Disc));
            if (result == 0)
            {
                result = Number(aX, iTagManager.Audio.Track).CompareTo(Number(aY, iTagManager.Audio.Track));
            }
            return result;
        }

        /// <summary>
        /// A missing tag, or text that is not an unsigned integer, gives 0 because TryParse sets
        /// the out value to 0 on failure. Such a track therefore sorts before disc or track 1; a
        /// track with no Disc tag precedes one on disc 1.
        /// </summary>
        private static uint Number(IMediaDatum aDatum, ITag aTag)
        {
            uint value = 0;
            if (aDatum[aTag] != null)
            {
                uint.TryParse(aDatum[aTag].Value, out value);
            }
            return value;
        }
    }
}
