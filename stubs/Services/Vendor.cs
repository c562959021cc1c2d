// Stand-in for the maker's outside web services: the product registration service
// (https://www.registrations.example/api/product-registrations/, called by Peldevio.KazooLib Lib/RegistrationEndpointPeldevio
// for Registration and TidalRegistration) with the pages its replies point the app's frame at, and the
// report handler the runner posts problem reports to (http://reports.vendor.example/api/report).
// Registration: a query gets a "callback" page for the serial numbers not yet registered (unless put off
// with "remind me later" and no overrideIgnore) and a "nextCheckin" date; the "tidal" context gets a
// sign-up page and a banner while there are products. The pages end by posting "Finished" to the app.
// Reports are kept while it runs; GET /api/report lists them.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace Services
{
    public class Vendor
    {
        private const string kQueryType = "application/vnd.peldevio.api.product-registration-query+json";
        private const string kResultType = "application/vnd.peldevio.product-registration-result+json; version=1";
        private const string kPages = "http://www.registrations.example";
        private readonly HashSet<string> iRegistered = new HashSet<string>();
        private readonly HashSet<string> iLater = new HashSet<string>();
        private readonly JsonArray iReports = new JsonArray();

        public Reply HandleRegistration(Request aRequest)
        {
            string serials = aRequest.Q("sn") ?? string.Empty;
            string install = aRequest.Q("installId") ?? string.Empty;
            switch (aRequest.Path.TrimEnd('/'))
            {
                case "/api/product-registrations":
                    return aRequest.Method == "POST" ? Query(aRequest) : Reply.Text(405, "POST only");
                case "/api/product-registrations/register":
                    if (aRequest.Method != "POST") return Reply.Text(405, "POST only");
                    if (aRequest.Q("MaybeLater") == "True")
                    {
                        iLater.UnionWith(aRequest.All("SerialNumbers"));
                    }
                    return Page("Registration", "<p>We will remind you later.</p>");
                case "/register":
                    return Page("Register your products",
                                "<ul>" + string.Concat(serials.Split(',', StringSplitOptions.RemoveEmptyEntries).Select(s => "<li>" + X(s) + "</li>")) + "</ul>" +
                                "<form action=\"/register/done\" method=\"get\"><input type=\"hidden\" name=\"installId\" value=\"" + X(install) + "\">" +
                                "<input type=\"hidden\" name=\"sn\" value=\"" + X(serials) + "\"><button type=\"submit\">Register</button></form>");
                case "/register/done":
                    iRegistered.UnionWith(serials.Split(',', StringSplitOptions.RemoveEmptyEntries));
                    return Page("Registered", "<p>Thank you, your products are registered.</p><script>window.parent.postMessage('Finished', '*');</script>");
                case "/tidal":
                    return Page("Try Tidal", "<p>Your players can stream Tidal. Start a free trial?</p>" +
                                "<button onclick=\"window.parent.postMessage('Finished', '*')\">Start free trial</button>");
                case "/img/tidal-banner.png":
                    return Reply.Image(aRequest.Host + aRequest.Path);
                default:
                    return Reply.Text(404, "Not found");
            }
        }

        private Reply Query(Request aRequest)
        {
            if (!(aRequest.Header("Content-Type") ?? string.Empty).StartsWith(kQueryType, StringComparison.OrdinalIgnoreCase))
            {
                return Reply.Text(415, "Content-Type must be " + kQueryType);
            }
            JsonObject query;
            try
            {
                query = JsonNode.Parse(aRequest.Text) as JsonObject;
            }
            catch (JsonException)
            {
                query = null;
            }
            if (query == null || !(query["products"] is JsonArray))
            {
                return Reply.Text(400, "Expected {\"products\":[...], \"installId\":...}");
            }
            List<string> serials = query["products"].AsArray().Select(p => p?["sn"]?.ToString()).Where(s => !string.IsNullOrEmpty(s)).ToList();
            string install = query["installId"]?.ToString() ?? string.Empty;
            JsonObject reply = new JsonObject();
            if (query["context"]?.ToString() == "tidal")
            {
                if (serials.Count > 0)
                {
                    reply["callback"] = kPages + "/tidal?installId=" + Uri.EscapeDataString(install);
                    reply["banner"] = kPages + "/img/tidal-banner.png";
                }
                return Reply.Json(reply, 200, kResultType);
            }
            bool overrideIgnore = string.Equals(query["overrideIgnore"]?.ToString(), "true", StringComparison.OrdinalIgnoreCase);
            List<string> pending = serials.Where(s => !iRegistered.Contains(s) && (overrideIgnore || !iLater.Contains(s))).ToList();
            reply["callback"] = pending.Count == 0 ? string.Empty
                              : kPages + "/register?installId=" + Uri.EscapeDataString(install) + "&sn=" + Uri.EscapeDataString(string.Join(",", pending));
            reply["nextCheckin"] = DateTime.UtcNow.AddDays(pending.Count == 0 ? 7 : 1).ToString("r");
            return Reply.Json(reply, 200, kResultType);
        }

        public Reply HandleReport(Request aRequest)
        {
            if (aRequest.Path.TrimEnd('/') != "/api/report") return Reply.Text(404, "Not found");
            if (aRequest.Method == "GET") return Reply.Json(iReports.DeepClone());
            if (aRequest.Method != "POST") return Reply.Text(405, "GET or POST only");
            JsonObject values = new JsonObject();
            foreach (KeyValuePair<string, string> v in aRequest.Values.Where(v => !values.ContainsKey(v.Key)))
            {
                values[v.Key] = v.Value;
            }
            int id = iReports.Count + 1;
            iReports.Add(new JsonObject
            {
                ["id"] = id,
                ["received"] = DateTime.UtcNow.ToString("o"),
                ["contentType"] = aRequest.Header("Content-Type"),
                ["values"] = values,
                ["body"] = aRequest.Text
            });
            return Reply.Json(new JsonObject { ["id"] = id, ["status"] = "received" });
        }

        private static string X(string aText)
        {
            return SecurityElement.Escape(aText);
        }

        private static Reply Page(string aTitle, string aBody)
        {
            return Reply.Text(200, "<!DOCTYPE html><html><head><meta charset=\"utf-8\"><title>" + aTitle + "</title></head><body><h1>" + aTitle + "</h1>" + aBody + "</body></html>",
                              "text/html; charset=utf-8");
        }
    }
}
