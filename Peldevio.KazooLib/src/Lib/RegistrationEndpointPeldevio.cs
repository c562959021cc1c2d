/*
 * Sends product-registration traffic to a fixed web service over HTTP POST, and identifies each
 * request with a user agent built once from product, version and platform. Post sends a JSON query
 * and hands back the parsed JSON reply as a task, so the network work happens off the calling
 * thread. RemindMeLater is synchronous instead: it posts a form-encoded deferral to the service's
 * "register" path and reports success as a bool. Each call builds its own request, so the only
 * state the two methods share is the user agent and the constant URLs and media types.
 */
using System.Net;
using System.Runtime.Serialization.Json;
using System.Text;
using CyreTro.Os.App;
using System.Threading.Tasks;
using System.IO;
using System.Xml.Serialization;
using CyreTro.Runner.Framework;
using System.Collections.Generic;
using System.Linq;

namespace Peldevio.KazooLib.Lib
{
    public class RegistrationEndpointPeldevio : IRegistrationEndpoint
    {
        private static readonly string kServiceEndpoint = @"https://www.registrations.example/api/product-registrations/";
        private static readonly string kServiceContentType = @"application/vnd.peldevio.api.product-registration-query+json; version=1";
        private static readonly string kFormContentType = @"application/x-www-form-urlencoded";
        /// <summary>
        /// Two result media types are offered, and the service may answer with either one.
        /// </summary>
        private static readonly string kServiceAccept = @"application/vnd.peldevio.product-registration-result+json; version=1, application/vnd.peldevio.api.product-registration-result+json";
        private static readonly string kFormAccept = @"text/html";
        private readonly string iUserAgent;

        public RegistrationEndpointPeldevio(string aProduct, string aVersion, string aPlatform)
        {
            // For example, product "Name", version "1.0" and platform "Android" give "Name/1.0
            // (Android)".
            iUserAgent = string.Format("{0}/{1} ({2})", aProduct, aVersion, aPlatform);
        }

        /// <summary>
        /// Headers are set on the calling thread before the task starts. Writing the UTF-8 body,
        /// waiting for the reply and parsing it all happen inside the task, so network, HTTP and
        /// parse errors fault the returned task instead of being thrown here.
        /// </summary>
        public Task<JsonValue> Post(JsonValue aValue)
        {
            HttpWebRequest request = WebRequest.Create(kServiceEndpoint) as HttpWebRequest;
            request.Method = "POST";
            request.UserAgent = iUserAgent;
            request.Accept = kServiceAccept;
            request.ContentType = kServiceContentType;

            // Factory.StartNew runs the blocking request on a thread-pool thread. The task's
            // result is whatever JsonParser.Parse returns for the whole response body.
            Task<JsonValue> task = System.Threading.Tasks.Task<JsonValue>.Factory.StartNew(() =>
            {
                byte[] data = Encoding.UTF8.GetBytes(aValue.Serialise());
                Stream requestStream = request.GetRequestStream();
                requestStream.Write(data, 0, data.Length);
                requestStream.Close();
                requestStream.Dispose();

                // An HTTP error status makes GetResponse throw WebException, which faults the
                // task. Callers must therefore inspect the task's exception and not assume they
                // get a result.
                HttpWebResponse response = request.GetResponse() as HttpWebResponse;
                Stream receiveStream = response.GetResponseStream();
                StreamReader readStream = new StreamReader(receiveStream);

                JsonValue jv = JsonParser.Parse(readStream.ReadToEnd());
                receiveStream.Close();
                receiveStream.Dispose();
                readStream.Close();
                readStream.Dispose();
                response.Close();                

                return jv;
            });
            return (task);
        }

        /// <summary>
        /// Returns true once any response comes back, and false only when a WebException is thrown.
        /// The response body is never read. Exceptions of any other type propagate to the caller.
        /// </summary>
        public bool RemindMeLater(IEnumerable<ITopologyRegistration> aRegistrations, string aInstallId)
        {
            try
            {
                HttpWebRequest request = WebRequest.Create(kServiceEndpoint + "register") as HttpWebRequest;
                request.Method = "POST";
                request.UserAgent = iUserAgent;
                request.Accept = kFormAccept;
                request.ContentType = kFormContentType;
                // A redirect reply is not followed, so a redirect is itself the final response and
                // still counts as success.
                request.AllowAutoRedirect = false;

                // The body is built in three parts. With products A and B and install id X, it
                // reads "MaybeLater=True&SerialNumbers=A&SerialNumbers=B&InstallId=X". With no
                // registrations it becomes "MaybeLater=True&&InstallId=X".
                byte[] contentRemindMeLater = Encoding.ASCII.GetBytes("MaybeLater=True&");
                byte[] serialNumbers = Encoding.ASCII.GetBytes(string.Join("&", aRegistrations.Select(x =>
                {
                    return string.Format("SerialNumbers={0}", x.ProductId);
                })));
                byte[] installId = Encoding.ASCII.GetBytes(string.Format("&InstallId={0}", aInstallId));

                // ContentLength must be set before GetRequestStream is called, and it must equal
                // the total bytes written below: the sum of the three ASCII arrays.
                request.ContentLength = contentRemindMeLater.Length + serialNumbers.Length + installId.Length;
                Stream requestStream = request.GetRequestStream();
                requestStream.Write(contentRemindMeLater, 0, contentRemindMeLater.Length);
                requestStream.Write(serialNumbers, 0, serialNumbers.Length);
                requestStream.Write(installId, 0, installId.Length);
                requestStream.Close();
                requestStream.Dispose();

                // The reply is only acknowledged here: its streams are closed unread, and reaching
                // this point means success.
                HttpWebResponse response = request.GetResponse() as HttpWebResponse;
                Stream receiveStream = response.GetResponseStream();
                StreamReader readStream = new StreamReader(receiveStream);
                receiveStream.Close();
                receiveStream.Dispose();
                readStream.Close();
                readStream.Dispose();
                response.Close();
                return true;
            }
            catch (WebException)
            {
                return false;
            }
        }
    }
}
