/*
 * Creates a JIndexMap from a list of unsigned values and destroys a map once the caller is done
 * with it.
 */
using System.Collections.Generic;

using CyreTro.Org;

namespace Peldevio.KazooLib.Views.MediaView.ContentView
{
    public interface IIndexMapFactory
    {
        JIndexMap createMap(List<uint> aAlpha);

        void destroyMap(JIndexMap aMap);
    }
}
