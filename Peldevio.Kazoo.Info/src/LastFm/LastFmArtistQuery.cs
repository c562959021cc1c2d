/*
 * Looks up one artist through last.fm's artist.getInfo call and publishes a biography and a
 * profile image through two watchables that start as in progress. The constructor sends the
 * request at once. When the parsed reply arrives, CheckResponse either fails both watchables
 * together or lets UpdateBiography and UpdateProfileImage settle each one on its own. Dispose
 * cancels the private token, so a reply arriving afterwards is dropped instead of updating
 * disposed watchables.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Text;
using System.Threading;
using ohLog;
using CyreTro.Os.App;

namespace Peldevio.Kazoo.Info.LastFm
{
    public class LastFmArtistQuery : BaseQuery<Xml.LastFmResponse>, IArtistBiography
    {
        private readonly Watchable<IQueryResult<IBiography>> iBiography;
        private readonly Watchable<IQueryResult<IImage>> iProfileImage;

        public IWatchable<IQueryResult<IBiography>> Biography { get { return iBiography; } }

        public IWatchable<IQueryResult<IImage>> ProfileImage { get { return iProfileImage; } }

        /// <summary>
        /// Own source rather than the base iTokenSource. Its token goes to the HTTP read and is
        /// checked again in the callback.
        /// </summary>
        private readonly CancellationTokenSource tokenSource = new CancellationTokenSource();

        public LastFmArtistQuery(ILog aLog, IWatchableThread aThread, string aArtistName, string aApiKey, string aBaseUrl)
            : base(aLog)
        {
            iBiography = new Watchable<IQueryResult<IBiography>>(aThread, "lastfm.bio",
                                                                 QueryResult<IBiography>.InProgress());
            iProfileImage = new Watchable<IQueryResult<IImage>>(aThread, "lastfm.profileimage",
                                                                QueryResult<IImage>.InProgress());

            DoQuery(aThread, aArtistName, aApiKey, aBaseUrl);
        }

        public void Dispose()
        {
            // Cancel comes first so an in-flight callback sees the token and returns. The source
            // is disposed last since that callback still reads its token.
            tokenSource.Cancel();

            iBiography.Dispose();
            iProfileImage.Dispose();

            tokenSource.Dispose();
        }

        private void DoQuery(IWatchableThread aThread, string aArtistName, string aApiKey, string aBaseUrl)
        {
            var uriBuilder = new StringBuilder(aBaseUrl);
            uriBuilder.Append("?api_key=").Append(aApiKey);
            uriBuilder.Append("&lang=en");
            // A null name becomes an empty artist parameter instead of an exception. An artist of
            // AC/DC is sent as artist=AC%2FDC.
            uriBuilder.Append("&artist=").Append(Uri.EscapeDataString(aArtistName ?? string.Empty));
            uriBuilder.Append("&autocorrect=1");
            uriBuilder.Append("&method=artist.getInfo");

            iLog.Write("Sending last.fm request for artist " + aArtistName + "\n");
            WebRequest pRequest = WebRequest.Create(uriBuilder.ToString());
            // Asks for a gzip body. The user agent is set only when the request is an
            // HttpWebRequest.
            pRequest.Headers["Accept-Encoding"] = "gzip";
            if (pRequest is HttpWebRequest) {
                var httpReq = pRequest as HttpWebRequest;
                httpReq.UserAgent = "KazooInfo";
            }

            var token = tokenSource.Token;
            DoQuery(aThread, token, pRequest, (response) =>
            {
                if (token.IsCancellationRequested)
                {
                    return;
                }

                // Once the reply passes, the two parts settle independently, so a missing
                // biography does not stop a profile image from completing.
                if (CheckResponse(iLog, response))
                {
                    UpdateBiography(iLog, response.Artist.Biography);
                    UpdateProfileImage(iLog, response.Artist.Images);
                }
            });
        }

        /// <summary>
        /// Fails both watchables and returns false on a null reply, on an error other than invalid
        /// parameters, or when there is no artist element. An invalid parameters error with an
        /// artist present passes. True means nothing has been updated yet.
        /// </summary>
        private bool CheckResponse(ILog aLog, Xml.LastFmResponse response)
        {
            if (response == null)
            {
                aLog.Write("last.fm request failed to complete\n");
                iBiography.Update(QueryResult<IBiography>.Failed());
                iProfileImage.Update(QueryResult<IImage>.Failed());
            }
            else if (response.Error != null && response.Error.Code != Xml.EErrorCode.eInvalidParameters)
            {
                aLog.Write("last.fm request failed: " + response.Error + "\n");
                iBiography.Update(QueryResult<IBiography>.Failed());
                iProfileImage.Update(QueryResult<IImage>.Failed());
            }
            else if (response.Artist == null)
            {
                aLog.Write("last.fm request failed, no artist found\n");
                iBiography.Update(QueryResult<IBiography>.Failed());
                iProfileImage.Update(QueryResult<IImage>.Failed());
            }
            else
            {
                return true;
            }

            return false;
        }

        private void UpdateBiography(ILog aLog, Xml.Bio bio)
        {
            // An empty summary counts as missing, so Complete always carries non-empty text.
            if (bio == null || string.IsNullOrEmpty(bio.Text))
            {
                aLog.Write("last.fm request failed to get biography\n");
                iBiography.Update(QueryResult<IBiography>.Failed());
                return;
            }

            iBiography.Update(QueryResult<IBiography>.Complete(bio));
        }

        private void UpdateProfileImage(ILog aLog, List<Xml.Image> profileImages)
        {
            if (profileImages == null || profileImages.Count == 0)
            {
                aLog.Write("last.fm request failed to get profile image\n");
                iProfileImage.Update(QueryResult<IImage>.Failed());
                return;
            }

            // use largest image which isn't empty
            int pMaxIndex = 0;
            // Stops once the current pick is Mega. An entry wins when its Url is set and its size
            // beats the entry just before it. For example, small, medium, large and extralarge
            // with all URLs set picks index 3. If extralarge's URL is empty, index 2 is picked.
            for (int pIndex = 1; pIndex < profileImages.Count
                && profileImages[pMaxIndex].Size < Xml.ImageSize.Mega; pIndex++)
            {
                if (!string.IsNullOrEmpty(profileImages[pIndex].Url)
                    && profileImages[pIndex].Size > profileImages[pIndex - 1].Size)
                {
                    pMaxIndex = pIndex;
                }
            }

            // Index 0 is chosen without a URL check, so, for example, a lone image with empty text
            // ends here as Failed.
            if (string.IsNullOrEmpty(profileImages[pMaxIndex].Url))
            {
                aLog.Write("last.fm request failed to get non-empty image\n");
                iProfileImage.Update(QueryResult<IImage>.Failed());
                return;
            }

            iProfileImage.Update(QueryResult<IImage>.Complete(profileImages[pMaxIndex]));
        }
    }
}
