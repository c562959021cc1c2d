using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;

using Newtonsoft.Json.Linq;

namespace Tests
{
    /// <summary>
    /// Runs the program as start.sh does, without the build: stubs/Services first, then Peldevio with the
    /// proxy settings and a data folder of its own (kept across a restart when given). Tabs talk to it
    /// over HTTP as the browser's runtime does.
    /// </summary>
    public sealed class KazooProgram : IDisposable
    {
        public static readonly string Root = FindRoot();
        private static readonly string kConfig = new DirectoryInfo(AppContext.BaseDirectory).Parent.Name;

        private Process iServices;
        private readonly Process iProgram;
        private readonly StringBuilder iLog = new StringBuilder();

        public KazooProgram(string aDataFolder = null, params string[] aArguments)
        {
            DataFolder = aDataFolder ?? Directory.CreateTempSubdirectory("kazoo-").FullName;
            iServices = Start(Dll("stubs/Services", "Services"), null, "--port", "0", "--ca", Path.Combine(DataFolder, "ca.pem"));
            string proxy = Proxy = "http://" + ReadLine(iServices, "listening ").Substring("listening ".Length);
            var env = new Dictionary<string, string>
            {
                { "HTTPS_PROXY", proxy }, { "HTTP_PROXY", proxy }, { "https_proxy", proxy }, { "http_proxy", proxy },
                { "NO_PROXY", "127.0.0.1,localhost" }, { "no_proxy", "127.0.0.1,localhost" },
                { "SSL_CERT_FILE", Path.Combine(DataFolder, "ca.pem") }, { "XDG_DATA_HOME", DataFolder },
            };
            iProgram = Start(Dll("Peldevio", "Peldevio"), env, aArguments);
            Url = ReadLine(iProgram, "http://");
            Base = new Uri(Url).GetLeftPart(UriPartial.Authority);
            // The output and the log keep coming; read them so a full pipe never blocks the program.
            new Thread(() => iProgram.StandardOutput.ReadToEnd()) { IsBackground = true }.Start();
            iProgram.ErrorDataReceived += (s, e) => { lock (iLog) { iLog.AppendLine(e.Data); } };
            iProgram.BeginErrorReadLine();
        }

        /// <summary>
        /// A fresh data folder whose saved options name the Home Library as the media server, so a test does
        /// not depend on which server the network finds first; aRoom, when given, is the saved room.
        /// </summary>
        public static string DataWithHomeLibrary(string aRoom = null)
        {
            string data = Directory.CreateTempSubdirectory("kazoo-").FullName;
            Directory.CreateDirectory(Path.Combine(data, "Kazoo"));
            var options = new JObject { { "kazoo.server", new JArray("server-library", "Home Library").ToString(Newtonsoft.Json.Formatting.None) } };
            if (aRoom != null)
            {
                options["kazoo.room"] = aRoom;
            }
            File.WriteAllText(Path.Combine(data, "Kazoo", "Options.json"), options.ToString());
            return data;
        }

        public string DataFolder { get; private set; }
        public string Url { get; private set; }
        public string Base { get; private set; }
        public string Proxy { get; private set; }

        public KazooTab OpenTab(string aQuery = "browser=desktop&frame=false")
        {
            return new KazooTab(Base, aQuery);
        }

        /// <summary>
        /// The program's log so far.
        /// </summary>
        public string Log
        {
            get { lock (iLog) { return iLog.ToString(); } }
        }

        /// <summary>
        /// SIGTERM, as Ctrl-C would: the program disposes everything and saves its options. Once is enough.
        /// </summary>
        public void Dispose()
        {
            if (iProgram.HasExited)
            {
                return;
            }
            Process.Start("kill", "-TERM " + iProgram.Id).WaitForExit();
            if (!iProgram.WaitForExit(20000))
            {
                iProgram.Kill();
            }
            // The whole log is read once it has gone.
            iProgram.WaitForExit();
            iServices.Kill();
            iServices.WaitForExit();
        }

        /// <summary>
        /// Stops the services stand-in, as an outage of the outside services would.
        /// </summary>
        public void StopServices()
        {
            iServices.Kill();
            iServices.WaitForExit();
        }

        /// <summary>
        /// Starts the services stand-in again on its port, with its certificate authority.
        /// </summary>
        public void StartServices()
        {
            iServices = Start(Dll("stubs/Services", "Services"), null, "--port", new Uri(Proxy).Port.ToString(), "--ca", Path.Combine(DataFolder, "ca.pem"));
            ReadLine(iServices, "listening ");
        }

        private static string FindRoot()
        {
            var dir = new DirectoryInfo(AppContext.BaseDirectory);
            while (!File.Exists(Path.Combine(dir.FullName, "Kazoo.sln")))
            {
                dir = dir.Parent;
            }
            return dir.FullName;
        }

        private static string Dll(string aFolder, string aName)
        {
            return Path.Combine(Root, aFolder, "bin", kConfig, "net10.0", aName + ".dll");
        }

        private static Process Start(string aDll, IDictionary<string, string> aEnvironment, params string[] aArguments)
        {
            // The program, the one given an environment, has its log read too.
            var start = new ProcessStartInfo("dotnet") { RedirectStandardOutput = true, RedirectStandardError = aEnvironment != null, UseShellExecute = false, WorkingDirectory = Root };
            start.ArgumentList.Add(aDll);
            foreach (var arg in aArguments)
            {
                start.ArgumentList.Add(arg);
            }
            foreach (var e in aEnvironment ?? new Dictionary<string, string>())
            {
                start.Environment[e.Key] = e.Value;
            }
            return Process.Start(start);
        }

        private static string ReadLine(Process aProcess, string aPrefix)
        {
            string line;
            while ((line = aProcess.StandardOutput.ReadLine()) != null && !line.StartsWith(aPrefix))
            {
            }
            return line ?? throw new InvalidOperationException("no line starting with " + aPrefix);
        }
    }

    /// <summary>
    /// One browser tab: created at /create, its statements gathered by /poll, events sent to /send.
    /// </summary>
    public sealed class KazooTab : IDisposable
    {
        private const int kTimeout = 60000;
        private readonly HttpClient iClient;
        private readonly string iBase;
        private readonly StringBuilder iStatements = new StringBuilder();
        private int iLast = -1;

        public KazooTab(string aBase, string aQuery)
        {
            iClient = new HttpClient(new HttpClientHandler { UseProxy = false });
            iBase = aBase;
            Id = (uint)JObject.Parse(iClient.GetStringAsync(aBase + "/create/peldevio.co.uk.kazoo?" + aQuery).Result)["id"];
        }

        public uint Id { get; private set; }

        /// <summary>
        /// Every statement received so far, in order.
        /// </summary>
        public string Statements
        {
            get { return iStatements.ToString(); }
        }

        /// <summary>
        /// Polls until the statements received after this call satisfy aCondition; returns them.
        /// </summary>
        public string PollUntil(Func<string, bool> aCondition)
        {
            int start = iStatements.Length;
            return Awaiting(() => aCondition(iStatements.ToString(start, iStatements.Length - start)) ? iStatements.ToString(start, iStatements.Length - start) : null)
                ?? throw new TimeoutException("statements never matched: " + iStatements.ToString(start, Math.Min(2000, iStatements.Length - start)));
        }

        public string PollUntil(string aText)
        {
            return PollUntil(s => s.Contains(aText));
        }

        /// <summary>
        /// The id of the last control whose text was set to aText, or whose child with that text it holds
        /// when aAncestor is given.
        /// </summary>
        public string IdOfText(string aText)
        {
            return Find(@"\$\('#(c\d+)'\)\.(?:text|html)\(""" + Regex.Escape(aText) + @"""\)");
        }

        /// <summary>
        /// The id of the last control given aClass.
        /// </summary>
        public string IdOfClass(string aClass)
        {
            return Find(@"\$\('#(c\d+)'\)\.addClass\(""(?:[^""]* )?" + Regex.Escape(aClass) + @"[ ""]");
        }

        /// <summary>
        /// Clicks the control showing aText (or with the id aText) as the browser would: the event goes to the
        /// nearest control, itself or an ancestor, that listens for a click. Returns that control's id.
        /// </summary>
        public string Click(string aText)
        {
            string id = Awaiting(() => Clickable(aText));
            Send(id, Regex.Match(Statements, @"xappforms\.tx\('" + id + @"',\s*'(v?click)'").Groups[1].Value);
            return id;
        }

        private string Clickable(string aText)
        {
            // Texts set inside a control's own script arrive escaped (\"...\").
            var shown = Regex.Matches(Statements, @"\$\('#(c\d+)'\)\.(?:text|html)\(\\?""" + Regex.Escape(aText) + @"\\?""\)");
            string id = Regex.IsMatch(aText, @"^c\d+$") ? aText : shown.Count > 0 ? shown[shown.Count - 1].Groups[1].Value : IdOfText(aText);
            while (id != null)
            {
                var bound = Regex.Match(Statements, @"xappforms\.tx\('" + id + @"',\s*'(v?click)'");
                if (bound.Success)
                {
                    return id;
                }
                id = ParentOf(id);
            }
            throw new InvalidOperationException("nothing clickable shows " + aText);
        }

        /// <summary>
        /// Clicks and, as the browser's dialog widget does, answers with 'open' every dialog that opens after the
        /// click, until it has answered the one the click opens: the dialog whose openbtnselector names the
        /// clicked control or, for a dialog that names no opener, the one with the class aDialog.
        /// </summary>
        public void ClickOpen(string aText, string aDialog = null)
        {
            string clicked = Click(aText);
            for (bool opened = false; !opened;)
            {
                foreach (Match dialog in Regex.Matches(PollUntil(".data('ohj').open()"), @"\$\('#(c\d+)'\)\.data\('ohj'\)\.open\(\)"))
                {
                    string id = dialog.Groups[1].Value;
                    Send(id, "open");
                    opened |= aDialog == null ? Regex.IsMatch(Statements, @"attr\('id',""" + id + @"""\)[^\n]*\.attr\(""data-openbtnselector"",""#" + clicked + @"""\)") : Ancestor(id, aDialog) == id;
                }
            }
        }

        /// <summary>
        /// The last control with aClass that aAncestor holds, at any depth.
        /// </summary>
        public string FindIn(string aAncestor, string aClass)
        {
            return Awaiting(() => Regex.Matches(Statements, @"\$\('#(c\d+)'\)\.addClass\(""(?:[^""]* )?" + Regex.Escape(aClass) + @"[ ""]").Select(m => m.Groups[1].Value).Last(id => Ancestor(id, aAncestor) != null));
        }

        /// <summary>
        /// aId itself or its nearest ancestor that is aTarget (an id) or has the class aTarget; null if none.
        /// </summary>
        public string Ancestor(string aId, string aTarget)
        {
            for (string id = aId; id != null; id = ParentOf(id))
            {
                if (id == aTarget || Regex.IsMatch(Statements, @"\$\('#" + id + @"'\)\.addClass\(""(?:[^""]* )?" + Regex.Escape(aTarget) + @"[ ""]"))
                {
                    return id;
                }
            }
            return null;
        }

        public string ParentOf(string aId)
        {
            var parent = Regex.Matches(Statements, @"\$\('#(c\d+)'\)\.append\(\$\('#" + aId + @"'\)\)|\$\('#" + aId + @"'\)\.insertBefore\(\$\('#(c\d+)'\)\)").LastOrDefault();
            if (parent == null)
            {
                return null;
            }
            return parent.Groups[1].Success ? parent.Groups[1].Value : ParentOf(parent.Groups[2].Value);
        }

        /// <summary>
        /// The first group of the last match of aPattern in the statements, polling until there is one.
        /// </summary>
        public string Find(string aPattern)
        {
            return Awaiting(() => (Regex.Matches(Statements, aPattern).LastOrDefault() ?? throw new InvalidOperationException("nothing matches " + aPattern)).Groups[1].Value);
        }

        /// <summary>
        /// What aFind finds, as a user waits for it to show: polls while it finds nothing (null) or fails to
        /// (throws), up to the time limit; then its failure stands.
        /// </summary>
        public T Awaiting<T>(Func<T> aFind)
        {
            var deadline = DateTime.UtcNow.AddMilliseconds(kTimeout);
            while (true)
            {
                try
                {
                    T found = aFind();
                    if (found != null || DateTime.UtcNow > deadline)
                    {
                        return found;
                    }
                }
                catch (Exception) when (DateTime.UtcNow < deadline)
                {
                }
                Poll();
            }
        }

        /// <summary>
        /// Shows the first dynamic list created after aFrom (a length of the statements) as the browser does:
        /// tells it the height of its viewport, then that it is scrolled to its top. Returns the list.
        /// </summary>
        public string ShowList(int aFrom)
        {
            string list = Awaiting(() => Regex.Matches(Statements.Substring(aFrom), @"attr\('id',""(c\d+)""\)\.attr\(""data-ohj"",""ohjdynamiclistgroup""").First().Groups[1].Value);
            Send(list, "sizechanged", "viewportHeight", "600");
            Send(list, "listscroll", "scroll", "0");
            return list;
        }

        public void Send(string aId, string aEvent, params string[] aProperties)
        {
            var props = new JArray();
            for (int i = 0; i + 1 < aProperties.Length; i += 2)
            {
                props.Add(new JArray(aProperties[i], aProperties[i + 1]));
            }
            var body = new JObject { { "id", aId }, { "event", aEvent }, { "props", aProperties.Length > 0 ? props : null } };
            iClient.PostAsync(iBase + "/send/" + Id, new StringContent(body.ToString(), Encoding.UTF8, "text/plain")).Result.EnsureSuccessStatusCode();
        }

        public void Poll()
        {
            // A quiet long poll answers null.
            if (!(JToken.Parse(iClient.GetStringAsync(iBase + "/poll/" + Id).Result) is JObject reply))
            {
                return;
            }
            int c = (int)reply["c"];
            if (c > iLast)
            {
                iLast = c;
                iStatements.Append((string)reply["d"]);
            }
        }

        /// <summary>
        /// The last control showing aText that aAncestor (an id or a class) holds, polling until one arrives.
        /// </summary>
        public string TextIn(string aText, string aAncestor)
        {
            return Awaiting(() => Regex.Matches(Statements, @"\$\('#(c\d+)'\)\.(?:text|html)\(""" + Regex.Escape(aText) + @"""\)").Select(m => m.Groups[1].Value).Last(id => Ancestor(id, aAncestor) != null));
        }

        /// <summary>
        /// The first control with aClass made after aAncestor that aAncestor holds: FindIn for a widget's
        /// own controls, without walking up from every row of a list of hundreds.
        /// </summary>
        public string FirstIn(string aAncestor, string aClass)
        {
            int after = int.Parse(aAncestor.Substring(1));
            return Awaiting(() => Regex.Matches(Statements, @"\$\('#c(\d+)'\)\.addClass\(""(?:[^""]* )?" + Regex.Escape(aClass) + @"[ ""]")
                .Select(m => int.Parse(m.Groups[1].Value)).Where(id => id > after).OrderBy(id => id).Select(id => "c" + id).First(id => Ancestor(id, aAncestor) != null));
        }

        public void Dispose()
        {
            iClient.PostAsync(iBase + "/destroy/" + Id, new StringContent(string.Empty)).Wait();
            iClient.Dispose();
        }
    }
}
