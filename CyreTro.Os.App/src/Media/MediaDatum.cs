/*
 * A media item with a string id, a set of type tags and its own metadata; the second constructor
 * copies pairs from existing metadata, and Metadata returns this object itself, not a separate
 * copy.
 */
using System.Collections.Generic;

namespace CyreTro.Os.App
{
    public class MediaDatum : MediaMetadata, IMediaDatum
    {
        private readonly string iId;
        private readonly ITag[] iType;

        public MediaDatum(string aId, params ITag[] aType)
        {
            iId = aId;
            // Passing null explicitly gives a null params array, which becomes empty so Type never
            // returns null.
            iType = aType ?? new ITag[0];
        }

        public MediaDatum(IMediaMetadata aMetadata, string aId, params ITag[] aType)
            : base(aMetadata)
        {
            iId = aId;
            iType = aType ?? new ITag[0];
        }

        public string Id
        {
            get { return iId; }
        }

        public IEnumerable<ITag> Type
        {
            get { return iType; }
        }

        public IMediaMetadata Metadata
        {
            get { return this; }
        }
    }
}
