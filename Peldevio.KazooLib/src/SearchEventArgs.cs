/*
 * Event data carrying a search term that starts as an empty string rather than null.
 */
using System;

namespace Peldevio.KazooLib
{
    public class SearchEventArgs : EventArgs
    {
        public SearchEventArgs()
        {
            SearchTerm = string.Empty;
        }

        public string SearchTerm
        {
            get;
            set;
        }
    }
}
