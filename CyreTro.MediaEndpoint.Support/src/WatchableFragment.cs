/*
 * Adapts a run of items of type T into media data. The constructor converts every item through the
 * supplied function and stores the results in a list, so each read of Data returns the same
 * converted objects. The conversion function is not kept after construction.
 */
using System;
using System.Collections.Generic;
using CyreTro.Os.App;

namespace CyreTro.MediaEndpoint.Support
{
    internal class WatchableFragment<T> : IWatchableFragment<IMediaDatum>
    {
        private readonly IList<IMediaDatum> iMediaData;
        private readonly uint iIndex;

        public WatchableFragment(uint aIndex, IEnumerable<T> aData, Func<T, IMediaDatum> aCreateMediaDatum)
        {
            iIndex = aIndex;

            iMediaData = new List<IMediaDatum>();
            
            foreach (var datum in aData)
            {
                iMediaData.Add(aCreateMediaDatum.Invoke(datum));
            }
        }

        public uint Index
        {
            get { return iIndex; }
        }
        public IEnumerable<IMediaDatum> Data
        {
            get { return iMediaData; }
        }
    }
}
