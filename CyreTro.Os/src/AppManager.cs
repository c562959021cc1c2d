/*
 * Loads, hosts and lists apps. At construction, AppManager scans each subdirectory of the Apps
 * folder under the framework data root. It uses Mono.Cecil to pick the one assembly marked IsApp
 * and the one type in it marked IsAppFactoryV1, then loads that assembly by reflection and
 * instantiates the factory. Each factory gets an AppHandler, which gives the app its roots and
 * framework services and acts as its HTTP node and UPnP server. Each factory also gets an AppInfo
 * entry in the watchable AppCollection, added through the framework's Schedule. Installing from a
 * zip extracts it into a temporary folder and validates it the same way, and DiagnosticsManager
 * serves named HTML diagnostics by path segment.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;

using CyreTro.Os.App;
using CyreTro.Http;
using ICSharpCode.SharpZipLib.Zip;
using Mono.Cecil;

namespace CyreTro.Os
{
    /// <summary>
    /// In this file it is thrown when a folder or archive holds no app or more than one, when an
    /// app has no factory or more than one, when an archive entry would land outside the output
    /// directory, and, wrapping the cause, when unzipping fails.
    /// </summary>
    public class AppManagerException : Exception
    {
        internal AppManagerException(string aMessage) : base(aMessage){}
        internal AppManagerException(string aMessage, Exception aInnerException) : base(aMessage, aInnerException) {}
    }

    /// <summary>
    /// Snapshot of one app's state for the app list: name, version, info and artwork are read from
    /// the factory on each access, while the two roots and the four flags are fixed at
    /// construction.
    /// </summary>
    internal class AppInfo : IAppInfo
    {
        private readonly IAppFactory iFactory;
        private readonly string iAppRoot;
        private readonly string iDataRoot;
        private readonly bool iIsSystemApp;
        private readonly bool iIsRunning;
        private readonly bool iIsStoppedPendingUpdate;
        private readonly bool iIsStoppedPendingDelete;

        public AppInfo(IAppFactory aFactory, String aAppRoot, String aDataRoot, bool aIsSystemApp, bool aIsRunning, bool aIsStoppedPendingUpdate, bool aIsStoppedPendingDelete)
        {
            iFactory = aFactory;
            iAppRoot = aAppRoot;
            iDataRoot = aDataRoot;
            iIsSystemApp = aIsSystemApp;
            iIsRunning = aIsRunning;
            iIsStoppedPendingUpdate = aIsStoppedPendingUpdate;
            iIsStoppedPendingDelete = aIsStoppedPendingDelete;
        }

        public IAppVersion Version { get { return iFactory.Version; } }
        public String Name { get { return iFactory.Name; } }
        public String Info { get { return iFactory.Info; } }
        public String Artwork { get { return iFactory.Artwork; } }
        public String AppRoot { get { return iAppRoot; } }
        public String StoreRoot { get { return iDataRoot; } }
        public bool IsSystemApp { get { return iIsSystemApp; } }
        public bool IsRunning { get { return iIsRunning; } }
        public bool IsStoppedPendingUpdate { get { return iIsStoppedPendingUpdate; } }
        public bool IsStoppedPendingDelete { get { return iIsStoppedPendingDelete; } }
    }

    /// <summary>
    /// Wraps an app's media endpoint so that Url and Artwork return the values already resolved by
    /// AppHandler, while every other member and each request are forwarded to the wrapped endpoint.
    /// </summary>
    internal class MediaEndpointAdapter : IMediaEndpoint
    {
        private readonly IMediaEndpoint iMediaEndpoint;
        private readonly string iUrl;
        private readonly string iArtwork;

        public MediaEndpointAdapter(IMediaEndpoint aMediaEndpoint, string aUrl, string aArtwork)
        {
            iMediaEndpoint = aMediaEndpoint;
            iUrl = aUrl;
            iArtwork = aArtwork;
        }

        public String Id
        {
            get { return iMediaEndpoint.Id; }
        }

        public String Type
        {
            get { return iMediaEndpoint.Type; }
        }

        public String Info
        {
            get { return iMediaEndpoint.Info; }
        }

        public String Url
        {
            get { return iUrl; }
        }

        public String Artwork
        {
            get { return iArtwork; }
        }

        public IEnumerable<String> Attributes
        {
            get { return iMediaEndpoint.Attributes; }
        }

        public IWatchable<string> Name
        {
            get { return iMediaEndpoint.Name; }
        }

        public IWatchable<bool> Enabled
        {
            get { return iMediaEndpoint.Enabled; }
        }

        public void HandleRequest(IHttpRequest aRequest, ILri aLri)
        {
            iMediaEndpoint.HandleRequest(aRequest, aLri);
        }
    }

    /// <summary>
    /// Per-app host object handed to the factory's Create. It carries the app's id, app root, data
    /// root and Xapp registration, and it passes framework services through. It also stands in as
    /// the app's HTTP node, backed by a node named after its id, and as its UPnP server, which
    /// forwards to the framework's shared one.
    /// </summary>
    public class AppHandler : IAppHandler, IHttpNode, IMediaUpnpServer, IMediaEndpointInfo, IDisposable
    { 
        private readonly Framework iFramework;
        private readonly IXappManager iXappManager;
        private readonly String iId;
        private readonly String iAppRoot;
        private readonly String iDataRoot;
        private readonly IAppFactory iAppFactory;
        private readonly String iUrl;
        private readonly String iArtwork;
        private readonly String iManufacturerUrl;
        private readonly String iManufacturerArtwork;
        private readonly HttpNode iHttpNode;
        private IApp iApp;

        public AppHandler(Framework aFramework, IXappManager aXappManager, string aId, String aAppRoot, String aDataRoot, IAppFactory aAppFactory)
        {
            iFramework = aFramework;
            iXappManager = aXappManager;
            iId = aId;
            iAppRoot = aAppRoot;
            iDataRoot = aDataRoot;
            iAppFactory = aAppFactory;

            // The model URL falls back to index.html, so for id "a.b" with no factory URL it
            // becomes /res/a.b/index.html.
            iUrl = ProcessUrl(iAppFactory.Url);
            iArtwork = ProcessArtwork(iAppFactory.Artwork);

            // Manufacturer values use the same resolution; a null manufacturer artwork falls back
            // to the app's own artwork.
            iManufacturerUrl = ProcessUrl(iAppFactory.ManufacturerUrl);
            iManufacturerArtwork = ProcessArtwork(iAppFactory.ManufacturerArtwork);

            // The node exists only when the framework has a media HTTP server; otherwise iHttpNode
            // stays null, which Dispose checks before scheduling its disposal.
            if (iFramework.MediaHttpServer != null)
            {
                iHttpNode = new HttpNode(iFramework.MediaHttpServer, iId);
            }

            // Creation comes last, so every field, including the resolved URLs and the HTTP node,
            // is set before the factory receives this handler; iApp is assigned inside the action
            // given to Execute.
            iFramework.Execute(() => {
                iApp = aAppFactory.Create(this);
            });
        }

        /// <summary>
        /// Resolves an entry URL; a null aUri defaults to index.html under this app's resource
        /// path.
        /// </summary>
        private string ProcessUrl(String aUri)
        {
            return ProcessUri(aUri, "index.html");
        }

        /// <summary>
        /// Resolves artwork; a null aUri falls back to the factory's artwork, resolved by the same
        /// rule, and the result is null when that is null too.
        /// </summary>
        private string ProcessArtwork(String aUri)
        {
            return ProcessUri(aUri, iAppFactory.Artwork);
        }

        private string ProcessUri(String aUri, string aAlternative)
        {

            if (aUri != null)
            {
                try
                {
                    // The Uri(string) constructor accepts only absolute URIs, so a relative path
                    // throws and is handled by the catch below.
                    new Uri(aUri);    //just check that this checks out as a uri
                    return aUri;
                }
                catch (UriFormatException)
                {
                    return String.Format("/res/{0}/{1}", iId, aUri);        //use relative path
                }
            }

            if (aAlternative != null)
            {
                try
                {
                    new Uri(aAlternative);    //just check that this checks out as a uri
                    return aAlternative;
                }
                catch (UriFormatException)
                {
                    return String.Format("/res/{0}/{1}", iId, aAlternative);
                }
            }

            return null;
        }

        internal IAppVersion Version { get { return iAppFactory.Version; } }

        public String Id
        {
            get { return iId; }
        }

        public IWatchableThread WatchableThread
        {
            get { return iFramework; }
        }

        public IWatchableOrdered<IWatchable<IUser>> Users
        {
            get { return iFramework.Users; }
        }

        /// <summary>
        /// Both overloads register the Xapp under this app's id and return the framework URI of
        /// res/{id}/index.html, the same path ProcessUrl builds for a relative entry page.
        /// </summary>
        public String RegisterXapp(IXappRaw aXapp)
        {
            iXappManager.AddXapp(iId, aXapp);
            return iFramework.GetUri(new []{"res", iId, "index.html"});
        }

        public String RegisterXapp(IXappForms aXapp, String aStyleSheet, params IXappFormsModule[] aModules)
        {
            iXappManager.AddXapp(iId, aXapp, aStyleSheet, aModules);
            return iFramework.GetUri(new[] { "res", iId, "index.html" });
        }

        /// <summary>
        /// The endpoint's URL and artwork are resolved by the same rules as the app's own. The
        /// framework then registers the adapter, not the original endpoint, with this handler as
        /// the source of its server details.
        /// </summary>
        public IMediaEndpointRegistration RegisterMediaEndpoint(IMediaEndpoint aMediaEndpoint)
        {
            string url = ProcessUrl(aMediaEndpoint.Url);
            string artwork = ProcessArtwork(aMediaEndpoint.Artwork);

            //wrap the IMediaEndpoint in a MediaEndpoint adapter object to resolve paths appropriately
            MediaEndpointAdapter adapter = new MediaEndpointAdapter(aMediaEndpoint, url, artwork);
            return iFramework.RegisterMediaEndpoint(this, adapter);
        }

        public void Track(String aId, IDictionary<string, string> aData)
        {
            // Tracking ids are prefixed with the app id, so app "x" tracking "play" is recorded as
            // "x.play".
            iFramework.Track(String.Format("{0}.{1}", iId, aId), aData);
        }

        public void Track(String aId, String aKey, String aValue)
        {
            iFramework.Track(String.Format("{0}.{1}", iId, aId), aKey, aValue);
        }

        public String AppRoot
        {
            get { return iAppRoot; }
        }

        public String DataRoot
        {
            get { return iDataRoot; }
        }

        public IMediaNetwork MediaNetwork
        {
            get { return iFramework.MediaNetwork; }
        }

        public IImagingHelper ImagingHelper
        {
            get { return iFramework.ImagingHelper; }
        }

        /// <summary>
        /// Returning this keeps app HTTP calls on this handler, which forwards them to its own node
        /// instead of the shared server.
        /// </summary>
        public IHttpNode MediaHttpServer
        {
            get { return this; }
        }

        /// <summary>
        /// Returning this routes the app's UPnP calls through the forwarding members below, so
        /// Start can add this app's resource path.
        /// </summary>
        public IMediaUpnpServer MediaUpnpServer
        {
            get { return this; }
        }

        public IFolderWatcherManager FolderWatcherManager
        {
            get { return iFramework.FolderWatcherManager; }
        }

        public IWatchableSetting<bool> EnableFolderWatching
        {
            get { return iFramework.EnableFolderWatching; }
        }

        public IHostServices HostServices
        {
            get { return iFramework.HostServices; }
        }

        public ITopologyNetwork TopologyNetwork
        {
            get { return iFramework.TopologyNetwork; }
        }

        public IWatchableUnordered<ITopologyRoom> TopologyRooms
        {
            get { return iFramework.TopologyRooms; }
        }

        public string ManufacturerName
        {
            get { return iAppFactory.ManufacturerName; }
        }

        public string ManufacturerInfo
        {
            get { return iAppFactory.ManufacturerInfo; }
        }

        public string ManufacturerUrl
        {
            get { return iManufacturerUrl; }
        }

        public string ManufacturerArtwork
        {
            get { return iManufacturerArtwork; }
        }

        /// <summary>
        /// The UPnP model description is the app itself: name and info come from the factory, and
        /// URL and artwork are the values resolved at construction.
        /// </summary>
        public string ModelName
        {
            get { return iAppFactory.Name; }
        }

        public string ModelInfo
        {
            get { return iAppFactory.Info; }
        }

        public string ModelUrl
        {
            get { return iUrl; }
        }

        public string ModelArtwork
        {
            get { return iArtwork; }
        }

        /// <summary>
        /// The four HTTP members forward to the node created under this app's id in the framework's
        /// media HTTP server.
        /// </summary>
        public string GetUri(IEnumerable<string> aPath)
        {
            return iHttpNode.GetUri(aPath);
        }

        public Task HandleRequest(IHttpRequest aRequest, ILri aLri)
        {
            return iHttpNode.HandleRequest(aRequest, aLri);
        }

        public Func<IEnumerable<string>, string> Add(string aSegment, Func<IHttpRequest, ILri, Task> aHandler)
        {
            return iHttpNode.Add(aSegment, aHandler);
        }

        public void Remove(string aSegment)
        {
            iHttpNode.Remove(aSegment);
        }

        /// <summary>
        /// Identity, icons and name belong to the framework's shared media server, so SetName
        /// renames that server.
        /// </summary>
        public string Udn
        {
            get { return iFramework.MediaUpnpServer.Udn; }
        }

        public IEnumerable<string> IconPath
        {
            get { return iFramework.MediaUpnpServer.IconPath; }
        }

        public void SetName(string aValue)
        {
            iFramework.MediaUpnpServer.SetName(aValue);
        }

        public IWatchable<string> Name
        {
            get { return iFramework.MediaUpnpServer.Name; }
        }


        /// <summary>
        /// Starts the shared UPnP media server with the app's tag manager, browsable and URI
        /// handler, passing res/{id}/index.html as the resource path.
        /// </summary>
        public void Start(ITagManager aTagManager, IBrowsable aBrowsable, Func<IEnumerable<string>, string> aUriHandler)
        {
            string[] resource = new[] { "res", iId, "index.html"};

            iFramework.MediaUpnpServer.Start(aTagManager, aBrowsable, aUriHandler, resource);
        }

        /// <summary>
        /// Removes the app's Xapp, then disposes the app, then hands disposal of the HTTP node to
        /// the framework's Schedule instead of disposing it inline.
        /// </summary>
        public void Dispose()
        {
            iXappManager.RemoveXapp(iId);
            iApp.Dispose();
            if (iHttpNode != null)
            {
                iFramework.Schedule(() => iHttpNode.Dispose());
            }
        }
    }

    /// <summary>
    /// Watchable ordered list of apps. Each entry is a Watchable&lt;IAppInfo&gt; created with the
    /// app id; iApps keeps them in load order and iAppsById indexes them by id.
    /// </summary>
    internal class AppCollection : WatchableOrdered<IWatchable<IAppInfo>>
    {
        private readonly List<Watchable<IAppInfo>> iApps;
        private readonly Dictionary<string, Watchable<IAppInfo>> iAppsById;

        public AppCollection(IWatchableThread aThread) : base(aThread)
        {
            iApps = new List<Watchable<IAppInfo>>();
            iAppsById = new Dictionary<string, Watchable<IAppInfo>>();
        }

        private void Add(string aId, IAppInfo aAppInfo)
        {
            // The new entry's position is the current count, so apps appear in the order they were
            // added; Dictionary.Add throws on a duplicate id.
            Watchable<IAppInfo> watchable = new Watchable<IAppInfo>(iWatchableThread, aId, aAppInfo);
            Add(watchable, iApps.ElementCount());
            iApps.Add(watchable);
            iAppsById.Add(aId, watchable);
        }

        /// <summary>
        /// Every app added through this overload is recorded as a running non-system app with no
        /// pending update or delete.
        /// </summary>
        public void Add(string aId, IAppFactory aAppFactory, string aAppRoot, string aStoreRoot)
        {
            Add(aId, new AppInfo(aAppFactory, aAppRoot, aStoreRoot, false, true, false, false));
        }

        /// <summary>
        /// Entries are cleared before the base class is disposed.
        /// </summary>
        public override void Dispose()
        {
            Clear();
            base.Dispose();
        }
    }

    public class AppManager : IAppManager, IDisposable
    {
        private readonly Framework iFramework;
        private readonly IXappManager iXappManager;
        private readonly object iLock;
        private readonly string iAppRoot;
        private readonly string iDataRoot;
        private readonly Dictionary<string, AppHandler> iHandlers;
        private AppCollection iAppCollection;

        /// <summary>
        /// Creates the Apps and Data folders under the framework data root if absent, then loads
        /// every subdirectory of Apps as one app. If any subdirectory has no app, several apps, or
        /// a bad factory, the exception escapes and the constructor throws.
        /// </summary>
        public AppManager(Framework aFramework, IXappManager aXappManager)
        {
            iFramework = aFramework;
            iXappManager = aXappManager;
            iAppRoot = Path.Combine(iFramework.DataRoot, "Apps");
            if (!Directory.Exists(iAppRoot))
            {
                Directory.CreateDirectory(iAppRoot);
            }
            iDataRoot = Path.Combine(iFramework.DataRoot, "Data");
            if (!Directory.Exists(iDataRoot))
            {
                Directory.CreateDirectory(iDataRoot);
            }
            iLock = new object();

            iHandlers = new Dictionary<string, AppHandler>();

            iAppCollection = new AppCollection(iFramework);

            DirectoryInfo info = new DirectoryInfo(iAppRoot);
            foreach (DirectoryInfo appDir in info.GetDirectories())
            {
                // Apps itself is passed as the base root and LoadFromFactory appends the id, so
                // the app's root is Apps/{id}, whatever the subdirectory is called.
                AssemblyDefinition app = GetAppAssembly(appDir);
                LoadFromAssembly(app, iAppRoot);
            }
        }

        private IAppHandler LoadFromFactory(IAppFactory aAppFactory, String aAppRoot)
        {
            // The id is the factory's full type name in lower case: factory My.App.Factory gives
            // id "my.app.factory", app root {aAppRoot}/my.app.factory and data folder
            // Data/my.app.factory.
            string id = aAppFactory.GetType().FullName.ToLower();
            string appRoot = Path.Combine(aAppRoot, id);
            string dataRoot = Path.Combine(iDataRoot, id);
            if (!Directory.Exists(dataRoot))
            {
                Directory.CreateDirectory(dataRoot);
            }
            // The collection entry is added through the framework's Schedule, while the handler,
            // which creates the app, is constructed right here; a second factory with the same id
            // makes iHandlers.Add throw.
            iFramework.Schedule(() => iAppCollection.Add(id, aAppFactory, appRoot, dataRoot));

            AppHandler appHandler = new AppHandler(iFramework, iXappManager, id, appRoot, dataRoot, aAppFactory);
            iHandlers.Add(id, appHandler);

            return appHandler;
        }

        private IAppHandler LoadFromAssembly(AssemblyDefinition aAssemblyDefinition, String aAppRoot)
        {
            // The factory's type name comes from metadata read by Mono.Cecil. The assembly is then
            // loaded by reflection from the main module's file path, and the factory is built with
            // Activator.CreateInstance, which needs a public parameterless constructor.
            string factoryClass = GetAppFactoryClass(aAssemblyDefinition);

            Assembly assembly = Assembly.LoadFrom(aAssemblyDefinition.MainModule.FullyQualifiedName);

            Type type = assembly.GetType(factoryClass);

            // The as-cast yields null if the type does not implement IAppFactory.
            IAppFactory appFactory = Activator.CreateInstance(type) as IAppFactory;

            return LoadFromFactory(appFactory, aAppRoot);
        }

        /// <summary>
        /// Extracts the archive entry by entry into aOutputDirectory. A zip path that does not
        /// exist is passed over without error and nothing is extracted.
        /// </summary>
        private static void Unzip(String aZipFile, string aOutputDirectory)
        {
            if (File.Exists(aZipFile))
            {
                using (ZipInputStream s = new ZipInputStream(File.OpenRead(aZipFile)))
                {

                    ZipEntry theEntry;
                    while ((theEntry = s.GetNextEntry()) != null)
                    {

                        if (theEntry.IsFile)
                        {
                            // Process file content as required.
                            if (theEntry.Name != String.Empty)
                            {
                                String directoryPath = GetEntryPath(aOutputDirectory, theEntry.Name);
                                // The parent folder is created first, so a file still extracts
                                // when the archive lists it before its folder or has no folder
                                // entry at all.
                                Directory.CreateDirectory(Path.GetDirectoryName(directoryPath));
                                using (FileStream streamWriter = File.Create(directoryPath))
                                {
                                    int size = 2048;
                                    byte[] data = new byte[2048];
                                    // Copies the current entry through a 2048-byte buffer; Read
                                    // returns 0 at the end of that entry, not the end of the
                                    // archive.
                                    while (true)
                                    {
                                        size = s.Read(data, 0, data.Length);
                                        if (size > 0)
                                        {
                                            streamWriter.Write(data, 0, size);
                                        }
                                        else
                                        {
                                            break;
                                        }
                                    }
                                }
                            }
                        }
                        else if (theEntry.IsDirectory)
                        {
                            // Process directory content as required.
                            string directoryPath = GetEntryPath(aOutputDirectory, theEntry.Name);
                            Directory.CreateDirectory(directoryPath);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Resolves an entry name to a full path and rejects it if the path leaves the output
        /// directory. The trailing separator makes the prefix test exact. With root /tmp/out/,
        /// "../outside/x" resolves to /tmp/outside/x and throws, and a path such as /tmp/out2/x
        /// cannot pass as being inside /tmp/out.
        /// </summary>
        private static string GetEntryPath(string aOutputDirectory, string aEntryName)
        {
            string root = Path.GetFullPath(aOutputDirectory);
            if (!root.EndsWith(Path.DirectorySeparatorChar.ToString()))
            {
                root += Path.DirectorySeparatorChar;
            }
            string path = Path.GetFullPath(Path.Combine(root, aEntryName));
            if (!path.StartsWith(root, StringComparison.Ordinal))
            {
                throw new AppManagerException("Archive entry lies outside the output directory: " + aEntryName);
            }
            return path;
        }

        //Returns null if the specified path does not point to an assembly marked as an app
        private AssemblyDefinition GetAssemblyDefinition(string aPath)
        {
            // Any read failure, such as a file that is not a .NET assembly, falls into the empty
            // catch and gives null. The attribute is matched by full type name because Cecil reads
            // metadata without loading runtime types.
            try
            {
                AssemblyDefinition assemblyDefinition = AssemblyDefinition.ReadAssembly(aPath);
                if (assemblyDefinition.HasCustomAttributes)
                {
                    foreach (CustomAttribute attribute in assemblyDefinition.CustomAttributes)
                    {
                        if (attribute.AttributeType.FullName == typeof(IsApp).FullName)
                        {
                            return assemblyDefinition;
                        }
                    }
                }
            }
            catch
            {
            }
            return null;
        }

        //Throws if the specified directory does not contain exactly one assembly marked as an app
        private AssemblyDefinition GetAppAssembly(DirectoryInfo aInfo)
        {
            AssemblyDefinition appAssemblyDefinition = null;
            // Every file in the folder is tried, whatever its extension, and exactly one must
            // carry the IsApp attribute.
            foreach (FileInfo info in aInfo.GetFiles())
            {
                AssemblyDefinition assemblyDefinition = GetAssemblyDefinition(info.FullName);
                if (assemblyDefinition != null)
                {
                    if (appAssemblyDefinition != null)
                    {
                        throw new AppManagerException("Installation media contains more than one app");
                    }
                    appAssemblyDefinition = assemblyDefinition;
                }
            }
            if (appAssemblyDefinition == null)
            {
                throw new AppManagerException("Installation media does not contain an app");
            }
            return appAssemblyDefinition;
        }

        /// <summary>
        /// Scans the main module's top-level types for IsAppFactoryV1 and returns the full name of
        /// the single match, throwing when there is none or more than one.
        /// </summary>
        private String GetAppFactoryClass(AssemblyDefinition aAssembly)
        {
            TypeDefinition factoryClass = null;
            foreach (TypeDefinition typeDefinition in aAssembly.MainModule.Types)
            {
                if (typeDefinition.HasCustomAttributes)
                {
                    foreach (CustomAttribute attribute in typeDefinition.CustomAttributes)
                    {
                        if (attribute.AttributeType.FullName == typeof(IsAppFactoryV1).FullName)
                        {
                            if (factoryClass != null)
                            {
                                throw new AppManagerException("App contains more than one factory");
                            }
                            factoryClass = typeDefinition;
                        }
                    }
                }
            }
            if (factoryClass == null)
            {
                throw new AppManagerException("App does not contain a factory");
            }
            return factoryClass.FullName;
        }

        /// <summary>
        /// Installs a factory already in memory, taking the base for its app root from
        /// iFramework.AppRoot rather than from this manager's Apps folder.
        /// </summary>
        public string Install(IAppFactory aAppFactory)
        {
            IAppHandler appHandler = LoadFromFactory(aAppFactory, iFramework.AppRoot);
            return appHandler.Id;
        }

        public string Install(String aZip)
        {
            // iLock serializes installs because every call reuses the same TemporaryInstall
            // folder. The folder is deleted first, so files left by an earlier install are not
            // picked up by this call's checks.
            lock (iLock)
            {
                string tempDir = Path.Combine(iFramework.DataRoot, "TemporaryInstall");
                if (Directory.Exists(tempDir))
                {
                    Directory.Delete(tempDir, true);
                }
                try
                {
                    Unzip(aZip, tempDir);
                }
                catch (Exception e)
                {
                    throw new AppManagerException("Unzip error", e);
                }

                DirectoryInfo info = new DirectoryInfo(tempDir);

                // Validation needs exactly one IsApp assembly holding exactly one factory. The
                // factory's full type name is returned in its original case, unlike the
                // lower-cased ids made by LoadFromFactory.
                AssemblyDefinition app = GetAppAssembly(info);
                string newAppId = GetAppFactoryClass(app);

                return newAppId;
            }
        }

        public void Update(string aId, String aZipFile)
        {
            throw new NotImplementedException();
        }

        public void Delete(string aId)
        {
            throw new NotImplementedException();
        }

        public IWatchableOrdered<IWatchable<IAppInfo>> Apps
        {
            get { return iAppCollection; }
        }

        /// <summary>
        /// Each handler is disposed first, which removes its Xapp and disposes its app; the
        /// collection is then disposed through the framework's Execute.
        /// </summary>
        public void Dispose()
        {
            foreach (AppHandler appHandler in iHandlers.Values)
            {
                appHandler.Dispose();
            }
            iFramework.Execute(() => iAppCollection.Dispose());
        }
    }

    /// <summary>
    /// Maps names to functions that produce diagnostic text. A request's first path segment picks
    /// the function, and its result is sent as HTML.
    /// </summary>
    public class DiagnosticsManager
    {
        private readonly Dictionary<String, Func<string>> iDiagnostics;

        public DiagnosticsManager()
        {
            iDiagnostics = new Dictionary<string, Func<string>>();
        }

        /// <summary>
        /// The lock guards registration, and Dictionary.Add throws if the name is already
        /// registered.
        /// </summary>
        public void Add(string aType, Func<string> aDiagnostic)
        {
            lock (iDiagnostics)
            {
                iDiagnostics.Add(aType, aDiagnostic);
            }
        }

        /// <summary>
        /// Builds a request and LRI from a raw HTTP environment, parsing the query string, then
        /// hands them to the overload below.
        /// </summary>
        public Task HandleRequest(Http.IHttpEnvironment aEnvironment)
        {
            var request = new HttpRequest(aEnvironment.Environment());
            var query = Lri.ParseQuery(request.Query);
            var lri = new Lri(request.Path, query);
            return HandleRequest(request, lri);
        }

        /// <summary>
        /// A path whose first segment is "x" runs the function registered as "x" on a task from
        /// Task.Factory. When the path is empty or the name is unknown, it returns null instead of
        /// a task.
        /// </summary>
        public Task HandleRequest(IHttpRequest aRequest, ILri aLri)
        {
            if (aLri.Any())
            {
                Func<string> diagnostic;
                if (iDiagnostics.TryGetValue(aLri.First(), out diagnostic))
                {
                    return Task.Factory.StartNew(() => aRequest.SendHtml(diagnostic.Invoke()));
                }
            }
            return null;
        }
    }
}
