/*
 * Builds the app's KazooInfo and turns watchable query results into plain callbacks. GetInstance
 * wires one data source for artist biographies and another for related images, each logging to the
 * console. CreateBinding turns query-state changes into a single value-or-default callback.
 */
using System;

using Peldevio.Kazoo.Info;
using Peldevio.Kazoo.Info.EchoNest;
using Peldevio.Kazoo.Info.LastFm;


using CyreTro.Os.App;

namespace Peldevio.KazooLib.Lib
{
    public static class KazooInfoFactory
    {
        public static KazooInfo GetInstance(IWatchableThread aThread)
        {
            var echoNest = new EchoNestDataSource(aThread, new ohLog.Log(new ohLog.LogConsoleAppender()), "YOUR_ECHONEST_API_KEY");
            var lastFm = new LastFmDataSource(aThread, new ohLog.Log(new ohLog.LogConsoleAppender()), "YOUR_LASTFM_API_KEY");
            return new KazooInfo(new KazooInfoOptions { ArtistBiographySource = lastFm, RelatedImagesSource = echoNest });
        }

        public static Binding<IQueryResult<T>> CreateBinding<T>(this IWatchable<IQueryResult<T>> aWatchable, Action<T> aCallback)
        {
            return new Binding<IQueryResult<T>>(aWatchable, result =>
                {
                    // Progress updates are dropped, so the callback fires only on a final state; a
                    // failure reports default(T), which is null for reference types, so callers
                    // cannot tell failure from a null result.
                    switch (result.State)
                    {
                        case EQueryState.eInProgress:
                            break;
                        case EQueryState.eFailed:
                            aCallback(default(T));
                            break;
                        case EQueryState.eComplete:
                            aCallback(result.Result);
                            break;
                    }
                });
        }
    }
}
