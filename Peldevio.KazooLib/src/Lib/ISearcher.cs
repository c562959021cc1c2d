/*
 * Lets a caller run a text search scoped by a tag and be told through an event when a search
 * starts.
 */
using System;

using CyreTro.Os.App;

namespace Peldevio.KazooLib.Lib
{
    public interface ISearcher
    {
        void Search(string aText, ITag aTag);

        event EventHandler SearchStarted;
    }
}
