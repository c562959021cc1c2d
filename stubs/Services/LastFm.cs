// Stand-in for the outside Last.fm (http://ws.audioscrobbler.com/2.0/?method=artist.getInfo) and
// Echo Nest (http://developer.echonest.com/api/v4/artist/profile) web services: biographies and
// images of the artists and otherArtists of data/catalog.json, in the XML the Peldevio.Kazoo.Info queries read.
// api_key follows the token rule of Program.cs. Errors come as the services' error documents
// (<lfm status="failed"><error code=".."> and <status><code>..</code>) with HTTP 200, so the client
// reads them.
using System;
using System.Linq;
using System.Security;
using System.Text;

namespace Services
{
    /// <summary>
    /// Answers Last.fm artist.getInfo and Echo Nest artist profile requests from the catalogue's
    /// artists and other artists, matched by trimmed name ignoring case, with errors sent inside
    /// XML under HTTP 200.
    /// </summary>
    public class LastFm
    {
        private readonly Catalog iCatalog;

        public LastFm(Catalog aCatalog)
        {
            iCatalog = aCatalog;
        }

        private ArtistData Find(string aName)
        {
            return iCatalog.Artists.Concat(iCatalog.OtherArtists).FirstOrDefault(a => string.Equals(a.Name, (aName ?? string.Empty).Trim(), StringComparison.OrdinalIgnoreCase));
        }

        private static string Image(ArtistData aArtist, int aSize)
        {
            return "http://lastfm-img2.akamaized.net/i/u/" + aSize + "s/" + aArtist.Id + ".png";
        }

        private static string X(string aText)
        {
            return SecurityElement.Escape(aText);
        }

        public Reply Handle(Request aRequest)
        {
            if (aRequest.Path.TrimEnd('/') != "/2.0") return Reply.Text(404, "Not found");
            string error = null;
            ArtistData artist = null;
            // Any method but artist.getInfo gets error 3 here, while the real Last.fm API serves
            // many methods.
            if (!Request.Accepted(aRequest.Q("api_key"))) error = "<error code=\"10\">Invalid API key - You must be granted a valid key by last.fm</error>";
            else if (!string.Equals(aRequest.Q("method"), "artist.getInfo", StringComparison.OrdinalIgnoreCase)) error = "<error code=\"3\">Invalid Method - No method with that name in this package</error>";
            else if (string.IsNullOrWhiteSpace(aRequest.Q("artist"))) error = "<error code=\"6\">Invalid parameters - Your request is missing a required parameter</error>";
            else if ((artist = Find(aRequest.Q("artist"))) == null) error = "<error code=\"6\">The artist you supplied could not be found</error>";
            if (error != null)
            {
                return Reply.Text(200, "<?xml version=\"1.0\" encoding=\"utf-8\"?>\n<lfm status=\"failed\">" + error + "</lfm>", "text/xml; charset=utf-8");
            }

            StringBuilder xml = new StringBuilder("<?xml version=\"1.0\" encoding=\"utf-8\"?>\n<lfm status=\"ok\"><artist>");
            xml.Append("<name>").Append(X(artist.Name)).Append("</name><mbid></mbid><url>http://www.last.fm/music/").Append(Uri.EscapeDataString(artist.Name)).Append("</url>");
            foreach (var size in new[] { ("small", 34), ("medium", 64), ("large", 174), ("extralarge", 300), ("mega", 600) })
            {
                xml.Append("<image size=\"").Append(size.Item1).Append("\">").Append(Image(artist, size.Item2)).Append("</image>");
            }
            xml.Append("<image size=\"\"></image><streamable>0</streamable><ontour>0</ontour>");
            // The summary repeats the full biography and mbid stays empty, while the real service
            // gives a shortened summary and often fills mbid.
            xml.Append("<bio><published>01 Jan 2015, 00:00</published><summary>").Append(X(artist.Bio)).Append("</summary><content>").Append(X(artist.Bio)).Append("</content></bio>");
            xml.Append("</artist></lfm>");
            return Reply.Text(200, xml.ToString(), "text/xml; charset=utf-8");
        }

        public Reply HandleEchoNest(Request aRequest)
        {
            if (aRequest.Path.TrimEnd('/') != "/api/v4/artist/profile") return Reply.Text(404, "Not found");
            int code = 0;
            string message = "Success";
            ArtistData artist = null;
            if (!Request.Accepted(aRequest.Q("api_key"))) { code = 1; message = "Invalid key: Unknown"; }
            else if (string.IsNullOrWhiteSpace(aRequest.Q("name"))) { code = 4; message = "Missing parameter: name"; }
            else if ((artist = Find(aRequest.Q("name"))) == null) { code = 5; message = "The Identifier specified does not exist: " + aRequest.Q("name"); }

            StringBuilder xml = new StringBuilder("<?xml version=\"1.0\" encoding=\"UTF-8\"?>\n<response><status><version>4.2</version><code>");
            xml.Append(code).Append("</code><message>").Append(X(message)).Append("</message></status>");
            if (artist != null)
            {
                xml.Append("<artist><id>AR").Append(artist.Id.ToString("X8")).Append("</id><name>").Append(X(artist.Name)).Append("</name><images>");
                // Only the images bucket is filled; other buckets that the real profile call
                // answered, such as biographies, are ignored.
                if ((aRequest.All("bucket")).Contains("images"))
                {
                    foreach (int size in new[] { 300, 600, 900 })
                    {
                        xml.Append("<image><url>").Append(Image(artist, size)).Append("</url><width>").Append(size).Append("</width><height>").Append(size)
                           .Append("</height><aspect_ratio>1.0</aspect_ratio><verified>false</verified><license><type>cc-by-sa</type><attribution>")
                           .Append(X(artist.Name)).Append("</attribution><attribution-url>http://www.last.fm/music/").Append(X(Uri.EscapeDataString(artist.Name)))
                           .Append("</attribution-url><url>http://creativecommons.org/licenses/by-sa/3.0/</url><version>3.0</version></license></image>");
                    }
                }
                xml.Append("</images></artist>");
            }
            xml.Append("</response>");
            return Reply.Text(200, xml.ToString(), "text/xml; charset=utf-8");
        }
    }
}
