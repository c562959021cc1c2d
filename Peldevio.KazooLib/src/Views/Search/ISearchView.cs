using CyreTro.Os.App;

using Peldevio.KazooLib.Views.Browse;

namespace Peldevio.KazooLib.Views.Search
{
    /// <summary>
    /// A search screen that runs a query by text, optionally limited to one tag.
    /// </summary>
    public interface ISearchView : IBrowseView
    {
        void Search(string aText, ITag aTag);
    }
}
