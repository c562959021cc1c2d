/*
 * Creates a search view session inside a given container, using the supplied
 * CreateSessionActionWidget.
 */
using CyreTro.Os.App;
using Peldevio.KazooLib.Widgets;

namespace Peldevio.KazooLib.Views.Search
{
    public interface ISearchViewSessionFactory
    {
        ISearchViewSession CreateSession(IContainerControl aContainer, CreateSessionActionWidget aCreateSessionActionWidget);
    }
}
