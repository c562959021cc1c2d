/*
 * Provides the fragment type, which carries a start index and its items, and two snapshot types
 * built on it. Snapshot forwards every Read to a supplied function and only stores its total and
 * ETag. ListSnapshot converts the items of an in-memory list to the destination type as a range is
 * read. Alpha returns null on both, so neither offers an alphabetical index.
 */
using System.Collections.Generic;
using System.Linq;
using System;
using System.Threading;

namespace CyreTro.MediaEndpoint.Support
{
    public class Fragment<T> : IFragment<T>
    {
        private readonly uint iIndex;
        private readonly IEnumerable<T> iData;

        public Fragment(uint aIndex, IEnumerable<T> aData)
        {
            iIndex = aIndex;
            iData = aData;
        }

        public IEnumerable<T> Data
        {
            get
            {
                return iData;
            }
        }

        public uint Index
        {
            get
            {
                return iIndex;
            }
        }
    }

    public class Snapshot<TSource, TDest> : ISnapshot<TDest>
    {
        private readonly uint iTotal;
        private readonly string iETag;
        /// <summary>
        /// Receives Read's arguments unchanged, so this function alone decides whether the data,
        /// error or modified callback runs.
        /// </summary>
        private Action<uint, uint, CancellationToken, Action<IFragment<TDest>>, Action<Exception>, Action> iReadFunction;
        public Snapshot(uint aTotal, string aETag, Action<uint, uint, CancellationToken, Action<IFragment<TDest>>, Action<Exception>, Action> aReadFunction)
        {
            iTotal = aTotal;
            iETag = aETag;
            iReadFunction = aReadFunction;
        }

        public string ETag
        {
            get
            {
                return iETag;
            }
        }

        public IEnumerable<uint> Alpha
        {
            get
            {
                return null;
            }
        }

        public void Read(uint aIndex, uint aCount, CancellationToken aCancellationToken, Action<IFragment<TDest>> aCallback, Action<Exception> aErrorCallback, Action aModifiedCallback)
        {
            iReadFunction(aIndex, aCount, aCancellationToken, aCallback, aErrorCallback, aModifiedCallback);
        }

        public uint Total
        {
            get
            {
                return iTotal;
            }
        }
    }

    public class ListSnapshot<TSource, TDest> : ISnapshot<TDest>
    {
        private readonly IList<TSource> iList;
        private readonly Func<TSource, TDest> iCastFn;
        private readonly string iETag;

        public ListSnapshot(IList<TSource> aList, Func<TSource, TDest> aCastFn, string aETag)
        {
            iList = aList;
            iCastFn = aCastFn;
            iETag = aETag;
        }

        public string ETag
        {
            get
            {
                return iETag;
            }
        }

        public IEnumerable<uint> Alpha
        {
            get
            {
                return null;
            }
        }

        public void Read(uint aIndex, uint aCount, CancellationToken aCancellationToken, Action<IFragment<TDest>> aCallback, Action<Exception> aErrorCallback, Action aModifiedCallback)
        {
            // Skip, Take and Select are deferred, so iCastFn runs only when the fragment's Data is
            // enumerated, and again on each enumeration. Example: a list of 10 read at index 8
            // with count 5 gives a fragment at index 8 with two converted items.
            aCallback(new Fragment<TDest>(aIndex, iList.Skip((int)aIndex).Take((int)aCount).Select(item => iCastFn(item))));
        }

        public uint Total
        {
            get
            {
                // Counts the list when asked, not when the snapshot was made.
                return (uint)iList.Count;
            }
        }
    }
}
