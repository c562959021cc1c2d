/*
 * Presents an in-memory list as a snapshot. Total is the list's count, and Read synchronously
 * hands the callback one fragment holding the requested range; the token and the error and
 * modified callbacks take no part.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace CyreTro.MediaEndpoint.Support
{
    public class ListSnapshot<T> : ISnapshot<T>
    {
        private readonly IList<T> iList;
        private readonly string iETag;

        public ListSnapshot(IList<T> aList, string aETag = null)
        {
            iList = aList;
            iETag = aETag;
        }

        public string ETag
        {
            get { return iETag; }
        }

        public void Read(uint aIndex, uint aCount, CancellationToken aCancellationToken, Action<IFragment<T>> aCallback, Action<Exception> aErrorCallback, Action aModifiedCallback)
        {
            // Skip and Take stop at the end of the list, so a range past Count gives a shorter or
            // empty fragment.
            aCallback(new Fragment<T>(aIndex, iList.Skip((int)aIndex).Take((int)aCount)));
        }

        public uint Total
        {
            get { return (uint)iList.Count; }
        }
    }
}
