/*
 * Asks the Echo Nest artist profile endpoint for an artist's images and publishes the outcome
 * through a watchable that starts as in progress. The constructor sends the request at once
 * through BaseQuery, and the callback turns the parsed reply into a single Complete or Failed
 * update. Dispose cancels the private token, so a callback arriving afterwards sees it and returns
 * without updating the disposed watchable.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading;
using ohLog;
using CyreTro.Os.App;

namespace Peldevio.Kazoo.Info.EchoNest
{
    class EchoNestArtistQuery : BaseQuery<Xml.EchoNestResponse>, IRelatedImages
    {
        private readonly Watchable<IQueryResult<IEnumerable<IImage>>> iRelatedImages;
        public IWatchable<IQueryResult<IEnumerable<IImage>>> RelatedImages { get { return iRelatedImages; } }

        /// <summary>
        /// This instance's own source, not the base iTokenSource. Its token goes to the HTTP read
        /// and is checked again in the callback.
        /// </summary>
        private readonly CancellationTokenSource tokenSource = new CancellationTokenSource();

        public EchoNestArtistQuery(ILog aLog, IWatchableThread aThread, string aArtistName, string aApiKey, string aBaseUrl)
            : base(aLog)
        {
            iRelatedImages = new Watchable<IQueryResult<IEnumerable<IImage>>>(aThread, "echonest.relatedimages",
                                                                              QueryResult<IEnumerable<IImage>>.InProgress());

            DoQuery(aThread, aArtistName, aApiKey, aBaseUrl);
        }

        public void Dispose()
        {
            // Cancel comes before disposing the watchable so a pending callback bails out instead
            // of updating it. The source is disposed last because that callback still reads its
            // token.
            tokenSource.Cancel();

            iRelatedImages.Dispose();

            tokenSource.Dispose();
        }

        private void DoQuery(IWatchableThread aThread, string aArtistName, string aApiKey, string aBaseUrl)
        {
            // The path is appended directly, so aBaseUrl must end with a slash. aArtistName must
            // not be null for EscapeDataString. For example, an artist of AC/DC is sent as
            // name=AC%2FDC.
            var uriBuilder = new StringBuilder(aBaseUrl);
            uriBuilder.Append("artist/profile?format=xml&api_key=").Append(aApiKey);
            uriBuilder.Append("&name=").Append(Uri.EscapeDataString(aArtistName));
            uriBuilder.Append("&bucket=images");

            iLog.Write("Sending Echo Nest request for artist " + aArtistName + "\n");

            var token = tokenSource.Token;
            DoQuery(aThread, token, uriBuilder.ToString(), (response) =>
            {
                // True once Dispose has run. The watchable may already be disposed, so nothing is
                // published.
                if (token.IsCancellationRequested)
                {
                    return;
                }

                if (response == null)
                {
                    iLog.Write("Echo nest request failed to complete\n");
                    iRelatedImages.Update(QueryResult<IEnumerable<IImage>>.Failed());
                    return;
                }

                // Code 5, invalid parameter, is logged as artist not found. Every other
                // non-success code falls through to the general check below.
                if (response.Status.Code == Xml.EStatusCode.eInvalidParameter)
                {
                    iLog.Write("Echo nest request failed, artist not found\n");
                    iRelatedImages.Update(QueryResult<IEnumerable<IImage>>.Failed());
                    return;
                }

                if (response.Status.Code != Xml.EStatusCode.eSuccess)
                {
                    iLog.Write("Echo nest request failed: " + response.Status + "\n");
                    iRelatedImages.Update(QueryResult<IEnumerable<IImage>>.Failed());
                    return;
                }

                // A success status with a missing or empty image list still fails, so Complete
                // always carries at least one image.
                if (response.Artist.Images == null || response.Artist.Images.Count == 0)
                {
                    iLog.Write("Echo nest request failed to return related images\n");
                    iRelatedImages.Update(QueryResult<IEnumerable<IImage>>.Failed());
                    return;
                }

                iRelatedImages.Update(QueryResult<IEnumerable<IImage>>.Complete(response.Artist.Images));
            });
        }
    }
}
