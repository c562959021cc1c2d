// Stand-in for the maker's update feed (https://updates.vendor.example/applications/kazoo/updates.json, the
// AutoUpdateFeedLocation that Peldevio names and CyreTro.Runner.Framework HelperAutoUpdate reads): the releases of data/updates.json,
// and at each release's address an installer whose bytes name the release.
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.Json.Nodes;

namespace Services
{
    public class Updates
    {
        private const string kFeed = "/applications/kazoo/updates.json";
        private readonly JsonObject iFeed;

        public Updates(string aPath)
        {
            iFeed = JsonNode.Parse(File.ReadAllText(aPath)).AsObject();
        }

        public Reply Handle(Request aRequest)
        {
            if (aRequest.Method != "GET") return Reply.Text(405, "GET only");
            if (aRequest.Path == kFeed) return Reply.Json(iFeed.DeepClone());
            JsonNode release = iFeed["releases"].AsArray().FirstOrDefault(r => new Uri(r["uri"].ToString()).AbsolutePath == aRequest.Path);
            if (release == null) return Reply.Text(404, "Not found");
            return new Reply { Status = 200, Type = "application/octet-stream", Body = Encoding.UTF8.GetBytes("Kazoo " + release["version"] + " " + release["quality"] + " installer for " + release["platform"]) };
        }
    }
}
