// Stand-in for the web servers of the devices on the LAN, from which their product images, radio
// artwork and album covers are fetched: one server on a free loopback port answers each image
// path of the devices with a blank placeholder image.
using System;
using System.Linq;
using System.Threading.Tasks;

using CyreTro.Http;

namespace CyreTro.Os.Support
{
    internal static class DeviceImages
    {
        /// <summary>
        /// A blank grey PNG of one pixel.
        /// </summary>
        private static readonly byte[] kBlank = Convert.FromBase64String("iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAAAAAA6fptVAAAACklEQVR4nGM4AAAAwgDBUl5XUQAAAABJRU5ErkJggg==");
        private static readonly string[] kImages = { ".png", ".jpg" };
        private static readonly Lazy<HttpServer> iServer = new Lazy<HttpServer>(Start);

        /// <summary>
        /// Where the devices' paths are reached, such as "http://127.0.0.1:40123/".
        /// </summary>
        public static string Base
        {
            get { return iServer.Value.GetUri(); }
        }

        /// <summary>
        /// An image path gets the placeholder, any other path is not found.
        /// </summary>
        private static HttpServer Start()
        {
            var server = new HttpServer(0);
            server.Start(aEnvironment =>
            {
                if (!kImages.Any(e => aEnvironment.Path.LastOrDefault()?.EndsWith(e, StringComparison.OrdinalIgnoreCase) == true))
                {
                    return null;
                }
                aEnvironment.ResponseHeaders()["Content-Type"] = new[] { "image/png" };
                aEnvironment.ResponseHeaders()["Content-Length"] = new[] { kBlank.Length.ToString() };
                return aEnvironment.ResponseBody().WriteAsync(kBlank, 0, kBlank.Length);
            });
            return server;
        }
    }
}
