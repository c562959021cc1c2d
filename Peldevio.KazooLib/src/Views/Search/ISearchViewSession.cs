/*
 * A browse view that runs a search, returns a list of result sets and takes a callback that
 * receives result sets.
 */
using System;
using System.Collections.Generic;

using Peldevio.KazooLib.Views.Browse;

namespace Peldevio.KazooLib.Views.Search
{
    public interface ISearchViewSession : IBrowseView
    {
        IList<ISearchViewResults> Search(string aSearchText, Action<ISearchViewResults> aCallbackResults);
    }
}
