/*
 * Drives an app's start-up and shutdown on a desktop platform, leaving the window to subclasses.
 * Init runs once. It loads options from a JSON store in the user data folder and starts the
 * watchable thread. It then turns stored options into watchables that the app reads through
 * IPlatformRunner. Finally it builds the window, support, framework and device injectors, and
 * opens the installed app's page. Options persist through OptionStore, and most state changes
 * reach watchers by being scheduled on the watchable thread. Dispose undoes the start, tearing the
 * framework down on that thread.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;

using CyreTro.Os;
using CyreTro.Os.App;
using CyreTro.Os.Support;

namespace CyreTro.Runner.Framework
{
    /// <summary>
    /// Starts an app on a platform: options, watchable thread, support, framework, devices and
    /// the app itself, then opens its page. A platform supplies the window (CreateControls, Open).
    /// </summary>
    public abstract class FrameworkRunnerBase : IPlatformRunner, ISupportHandler, IDisposable
    {
        private const string kOptionsFile = "Options.json";
        private const string kIconFile = "Icon.png";

        protected IRunnerOptions iOptions;
        protected IAppFactoryStandalone iAppFactory;
        protected IHelper iHelper;
        protected IWatchableThread iWatchableThread;
        protected Watchable<bool> iWatchableWindowVisible;

        private IInvoker iInvoker;
        private WatchableThread iThread;
        private OptionStore iOptionStore;
        /// <summary>
        /// Holds "X,Y,Width,Height" as invariant-culture text, and is empty until the window first
        /// reports its dimensions.
        /// </summary>
        private Option iInstallId;
        private Option iDimensions;
        private Option iBetaUpdatesOption;
        private Option iUserNameOption;
        private Option iUserEmailOption;
        private Watchable<bool> iBetaUpdates;
        private Watchable<string> iUserName;
        private Watchable<string> iUserEmail;
        private WatchableOptionEnum<EAutoLock> iAutoLock;
        private Watchable<IAppDimensions> iAppDimensions;
        private Watchable<IQueryOptions> iQueryOptions;
        private IEventManager iEventManager;
        private Action<bool> iFocusChanged;
        private ISupportStandalone iSupport;
        private IFramework iFramework;
        private IEnumerable<Injector> iInjectors;
        private string iUri;
        private IAppIcons iAppIcons;
        private IStartAtLoginOption iStartAtLogin;
        private HelperAutoUpdate iAutoUpdate;

        /// <summary>
        /// The start sequence. The app gets the runner before the support and the framework
        /// exist, because installing the app reads what the runner gave it.
        /// </summary>
        protected virtual void Init(IHelper aHelper, IInvoker aInvoker, IAppFactoryStandalone aAppFactory)
        {
            iHelper = aHelper;
            iInvoker = aInvoker;
            iAppFactory = aAppFactory;
            // The runner options are made first, because SavedDimensions and report posting read
            // them.
            iOptions = aAppFactory.CreateRunnerOptions(CreateConfigurationManager());
            iOptionStore = new OptionStore(Path.Combine(aHelper.PlatformPaths.UserDataPath, kOptionsFile));

            // Exceptions the thread reports are written to the log.
            iThread = new WatchableThread(e => iHelper.Log.Write("Unhandled exception: {0}", e));
            iWatchableThread = iThread;
            iWatchableWindowVisible = new Watchable<bool>(iWatchableThread, "windowvisible", false);

            iInstallId = AddRunnerOption("runner.installid", string.Empty);
            // An empty value means there is no id yet. Setting the generated id here saves it
            // through the store's change handler, so the same id is kept across starts.
            if (iInstallId.Value == string.Empty)
            {
                iInstallId.Set(Guid.NewGuid().ToString());
            }
            // The value is stored as "True" or "False". bool.Parse accepts either case, but it
            // throws on any other saved text.
            iBetaUpdatesOption = AddRunnerOption("runner.betaupdates", false.ToString());
            iBetaUpdates = Watch(iBetaUpdatesOption, bool.Parse);
            iUserNameOption = AddRunnerOption("runner.username", string.Empty);
            iUserName = Watch(iUserNameOption, s => s);
            iUserEmailOption = AddRunnerOption("runner.useremail", string.Empty);
            iUserEmail = Watch(iUserEmailOption, s => s);
            // The auto-lock setting is stored as the enum name and starts as eNever.
            iAutoLock = new WatchableOptionEnum<EAutoLock>(iWatchableThread, AddRunnerOption("runner.autolock", EAutoLock.eNever.ToString()));
            // Until the first OpenUrl the query is empty, and until DimensionsChanged both
            // dimensions are null.
            iQueryOptions = new Watchable<IQueryOptions>(iWatchableThread, "query", new QueryOptions(string.Empty));
            iAppDimensions = new Watchable<IAppDimensions>(iWatchableThread, "dimensions", new AppDimensions(null, null));
            // This must be added before SavedDimensions reads it, so the saved value is already
            // loaded.
            iDimensions = AddRunnerOption("runner.dimensions", string.Empty);
            // The app's icon is the one its pages use: http/ in the app's folder, named by its id.
            iAppIcons = new AppIcons(aHelper.PlatformPaths.AppPath, Path.Combine(aAppFactory.GetType().FullName.ToLowerInvariant(), "http", kIconFile));
            // A null result means the platform offers no start-at-login, so no option is stored.
            iStartAtLogin = CreateStartAtLoginOption();
            if (iStartAtLogin != null)
            {
                // The saved choice is applied at each start, so the entry follows the program.
                Option startAtLogin = AddRunnerOption("runner.startatlogin", iStartAtLogin.Enabled.ToString());
                iStartAtLogin.Enabled = bool.Parse(startAtLogin.Value);
                startAtLogin.EventValueChanged += (s, e) => iStartAtLogin.Enabled = bool.Parse(startAtLogin.Value);
            }

            // The window is built with the saved placement or with the default size.
            CreateControls(SavedDimensions());
            iEventManager = CreateEventManager();
            // A null result means no updates, which also hides the beta and check options below.
            iAutoUpdate = CreateHelperAutoUpdate(iWatchableThread, aHelper, aAppFactory.BuildQuality, aHelper.PlatformPaths);
            if (iAutoUpdate != null)
            {
                // The beta flag is set before Start, so the first check already follows the saved
                // choice.
                iAutoUpdate.BetaUpdates = bool.Parse(iBetaUpdatesOption.Value);
                iBetaUpdatesOption.EventValueChanged += (s, e) => iAutoUpdate.BetaUpdates = bool.Parse(iBetaUpdatesOption.Value);
            }

            aAppFactory.Runner = this;
            iSupport = aAppFactory.CreateSupport(iWatchableThread, aHelper, this);
            iFramework = CyreTro.Os.Framework.Create(iSupport);
            iInjectors = aAppFactory.CreateDeviceInjectors(iFramework, aHelper.Log);
            // The framework is started before the app is installed. Install returns the URI of the
            // page that Open loads.
            iFramework.Start();
            iUri = iFramework.Install(aAppFactory);
            Open(iUri);
            // Update checks begin only after the page has been opened.
            if (iAutoUpdate != null)
            {
                iAutoUpdate.Start();
            }
        }

        private Option AddRunnerOption(string aId, string aDefault)
        {
            // The id is passed twice, with an empty third argument. Adding the option to the store
            // replaces aDefault with any saved value before the caller reads it.
            var option = new OptionString(aId, aId, string.Empty, aDefault);
            AddOption(option);
            return option;
        }

        private Watchable<T> Watch<T>(Option aOption, Func<string, T> aParse)
        {
            // The watchable starts from the option's already-loaded value and follows each parsed
            // change. Setting the option is how its value changes, which is what the Set methods
            // below do.
            var watchable = new Watchable<T>(iWatchableThread, aOption.Id, aParse(aOption.Value));
            aOption.EventValueChanged += (s, e) => watchable.Update(aParse(aOption.Value));
            return watchable;
        }

        /// <summary>
        /// The window's place when it was last closed, else the app's default size at the origin.
        /// </summary>
        private Dimensions SavedDimensions()
        {
            if (iDimensions.Value != string.Empty)
            {
                // The saved text must hold four comma-separated numbers. For example,
                // "10,20,800,600" gives X 10, Y 20 and an 800×600 size. Invariant culture keeps
                // "." as the decimal point, so a locale's decimal comma cannot clash with the
                // separator.
                double[] v = iDimensions.Value.Split(',').Select(s => double.Parse(s, CultureInfo.InvariantCulture)).ToArray();
                return new Dimensions(v[0], v[1], new Size(v[2], v[3]));
            }
            return new Dimensions(0, 0, iOptions.DesktopOptions.DefaultDimensions.DefaultSize);
        }

        protected IInvoker Invoker
        {
            get { return iInvoker; }
        }

        protected IAppIcons AppIcons
        {
            get { return iAppIcons; }
        }

        /// <summary>
        /// Platforms call this when the display or the window changes.
        /// </summary>
        protected void DimensionsChanged()
        {
            // Both values are read on the calling thread at the moment of the change. The update
            // then runs on the watchable thread with these captured values.
            Size display = DisplaySize;
            Dimensions window = WindowDimensions;
            if (window != null && PersistDimensions)
            {
                // For example, a window at 10,20 sized 800×600 is saved as "10,20,800,600".
                iDimensions.Set(string.Join(",", new[] { window.X, window.Y, window.Size.Width, window.Size.Height }.Select(d => d.ToString(CultureInfo.InvariantCulture))));
            }
            iWatchableThread.Schedule(() => iAppDimensions.Update(new AppDimensions(display, window)));
        }

        protected void OnFocusChanged(bool aFocus)
        {
            // This runs on the watchable thread; if no handler has been set, the change is
            // ignored.
            iWatchableThread.Schedule(() =>
            {
                if (iFocusChanged != null)
                {
                    iFocusChanged(aFocus);
                }
            });
        }

        /// <summary>
        /// Hands the query of a URL the app was opened with (room=, select=, ...) to the app.
        /// </summary>
        public void OpenUrl(QueryOptions aQuery)
        {
            // Watchers see the new query on the watchable thread.
            iWatchableThread.Schedule(() => iQueryOptions.Update(aQuery));
        }

        protected abstract Size DisplaySize { get; }
        protected abstract Dimensions WindowDimensions { get; }
        protected abstract void CreateControls(Dimensions aDimensions);
        protected abstract IEventManager CreateEventManager();
        public abstract void Open(string aUri);

        /// <summary>
        /// A subclass returning false stops the placement from being saved, while the app still
        /// receives AppDimensions updates.
        /// </summary>
        protected virtual bool PersistDimensions
        {
            get { return true; }
        }

        public virtual void Suspend()
        {
            iWatchableThread.Execute(() => iFramework.Suspend());
        }

        public virtual void Resume()
        {
            iWatchableThread.Execute(() => iFramework.Resume());
        }

        /// <summary>
        /// The defaults for SetEnabled, SetWindowVisible and Close do nothing; platforms override
        /// the ones they support.
        /// </summary>
        public virtual void SetEnabled(bool aEnabled)
        {
        }

        public virtual void SetWindowVisible(bool aVisible)
        {
        }

        public virtual void Close()
        {
        }

        public virtual IConfigurationManager CreateConfigurationManager()
        {
            return new EnvironmentConfigurationManager();
        }

        /// <summary>
        /// Null where the platform cannot start the app at login.
        /// </summary>
        public virtual IStartAtLoginOption CreateStartAtLoginOption()
        {
            return null;
        }

        /// <summary>
        /// Null where the platform takes no updates: then there is no check and no beta option.
        /// </summary>
        public virtual HelperAutoUpdate CreateHelperAutoUpdate(IWatchableThread aWatchableThread, IHelper aHelper, EReleaseQuality aBuildQuality, IPlatformPaths aPlatformPaths)
        {
            return null;
        }

        /// <summary>
        /// The platform whose releases the update feed is searched for.
        /// </summary>
        protected virtual EUpdatePlatform UpdatePlatform
        {
            get
            {
                // Every value other than EWindows and EMacOs, such as ELinux or Java, maps to
                // Linux.
                switch (iHelper.SystemInfo.Platform)
                {
                    case EPlatformId.EWindows:
                        return EUpdatePlatform.Windows;
                    case EPlatformId.EMacOs:
                        return EUpdatePlatform.MacOs;
                    default:
                        return EUpdatePlatform.Linux;
                }
            }
        }

        #region ISupportHandler

        public string AppRoot
        {
            get { return iHelper.PlatformPaths.AppPath; }
        }

        public string DataRoot
        {
            get { return iHelper.PlatformPaths.UserDataPath; }
        }

        #endregion ISupportHandler

        #region IPlatformRunner

        public Action<bool> FocusChanged
        {
            set { iFocusChanged = value; }
        }

        public string InstallId
        {
            get { return iInstallId.Value; }
        }

        public ISystemInfo SystemInfo
        {
            get { return iHelper.SystemInfo; }
        }

        public IWatchableThread WatchableThread
        {
            get { return iWatchableThread; }
        }

        public bool ShowBetaUpdatesOption
        {
            // The beta option and the check button are both offered only when the platform created
            // an auto-update helper.
            get { return iAutoUpdate != null; }
        }

        public bool ShowCheckForUpdatesButton
        {
            get { return iAutoUpdate != null; }
        }

        public IWatchable<bool> BetaUpdates
        {
            get { return iBetaUpdates; }
        }

        public void SetBetaUpdates(bool aValue)
        {
            // Setting the option saves it, updates BetaUpdates and, where there is a helper, the
            // helper's flag, through the handlers added in Init.
            iBetaUpdatesOption.Set(aValue.ToString());
        }

        public void CheckForUpdates()
        {
            if (iAutoUpdate != null)
            {
                iAutoUpdate.CheckForUpdates();
            }
        }

        public IWatchable<IAppDimensions> AppDimensions
        {
            get { return iAppDimensions; }
        }

        public IWatchable<IQueryOptions> QueryOptions
        {
            get { return iQueryOptions; }
        }

        public virtual bool ShowNetworkOption
        {
            get { return false; }
        }

        public void AddOption(Option aOption)
        {
            iOptionStore.Add(aOption);
        }

        public virtual void SetBackgroundColour(ColourInfo aColour)
        {
        }

        public void CheckForReportTo(Action aAvailable, Action aUpdateRequired, Action aNotAvailable)
        {
            // Only aAvailable or aNotAvailable is called. The choice depends on whether a handler
            // address is configured; a null or empty address counts as not available.
            if (string.IsNullOrEmpty(iOptions.CrashReportSubmissionHandler))
            {
                aNotAvailable();
            }
            else
            {
                aAvailable();
            }
        }

        public bool CanGenerateProcessDump
        {
            get { return false; }
        }

        public void GenerateProcessDump()
        {
        }

        /// <summary>
        /// Posts the report as JSON to the app's report handler and waits for its answer.
        /// </summary>
        public bool GenerateReport(string aName, string aEmail, string aComment, bool aIsEnhancement, out string aLog)
        {
            var report = new JsonObject();
            report.Add("product", new JsonString(iHelper.Product));
            report.Add("version", new JsonString(iHelper.Version));
            report.Add("installId", new JsonString(InstallId));
            report.Add("name", new JsonString(aName));
            report.Add("email", new JsonString(aEmail));
            report.Add("comment", new JsonString(aComment));
            // An enhancement is sent with type "suggestion", and anything else with type
            // "problem".
            report.Add("type", new JsonString(aIsEnhancement ? "suggestion" : "problem"));
            // The log text is the recent user log followed directly by the app factory's extra
            // logs.
            report.Add("log", new JsonString(UserLog.Recent + iAppFactory.AdditionalLogs));
            try
            {
                // The blocking .Result calls mean this method returns only after the post and the
                // reply body have finished.
                using (var client = new System.Net.Http.HttpClient())
                using (var content = new System.Net.Http.StringContent(report.Serialise(), Encoding.UTF8, "application/json"))
                using (var response = client.PostAsync(iOptions.CrashReportSubmissionHandler, content).Result)
                {
                    // aLog receives the handler's reply body whatever the status; true is returned
                    // only for a success status.
                    aLog = response.Content.ReadAsStringAsync().Result;
                    return response.IsSuccessStatusCode;
                }
            }
            catch (Exception e)
            {
                // Any exception, from the request or from reading the reply, ends here with its
                // message as the log and false as the result.
                aLog = e.Message;
                return false;
            }
        }

        public bool ShowAutoLockOption
        {
            get { return false; }
        }

        public WatchableOptionEnum<EAutoLock> AutoLock
        {
            get { return iAutoLock; }
        }

        public void SetAutoLock(EAutoLock aValue)
        {
            // As with the user name and email below, setting the option saves it and updates the
            // matching watchable.
            iAutoLock.Set(aValue);
        }

        public IWatchable<string> WatchableUserName
        {
            get { return iUserName; }
        }

        public void SetUserName(string aValue)
        {
            iUserNameOption.Set(aValue);
        }

        public IWatchable<string> WatchableUserEmail
        {
            get { return iUserEmail; }
        }

        public void SetUserEmail(string aValue)
        {
            iUserEmailOption.Set(aValue);
        }

        /// <summary>
        /// Rescans the network: every injector looks for its devices again; the page stays as it is.
        /// </summary>
        public void Refresh()
        {
            foreach (var injector in iInjectors)
            {
                injector.Refresh();
            }
        }

        #endregion IPlatformRunner

        /// <summary>
        /// Stops the update checks and the devices, then the framework (on its thread), the app factory
        /// and last the watchable thread.
        /// </summary>
        public virtual void Dispose()
        {
            if (iAutoUpdate != null)
            {
                iAutoUpdate.Dispose();
            }
            // Only injectors that implement IDisposable are disposed.
            foreach (var injector in iInjectors.OfType<IDisposable>())
            {
                injector.Dispose();
            }
            // The framework is disposed on the watchable thread, before iThread itself is disposed
            // last.
            iWatchableThread.Execute(() => iFramework.Dispose());
            iAppFactory.Dispose();
            iThread.Dispose();
        }
    }
}
