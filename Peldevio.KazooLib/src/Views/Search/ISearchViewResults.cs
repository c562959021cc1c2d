/*
 * Describes one disposable set of search results with a name, a count and a way to show it.
 */
using System;

namespace Peldevio.KazooLib.Views.Search
{
    public interface ISearchViewResults : IDisposable
    {
        string Name { get; }

        uint Count { get; }

        void Show();
    }
}
