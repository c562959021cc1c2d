/*
 * Connects the Kazoo application to the standalone platform runner. It reports version, name and
 * release quality from assembly metadata, builds the runner options, support object and device
 * injectors, and passes runner state and actions to iPlatformRunnerOptions. When the runner
 * assigns itself through the Runner setter, each persisted setting is registered with it and
 * mirrored into a Watchable on the runner's watchable thread, together with a setter delegate that
 * writes back to the option. Delegates that call iRunner read the field only when they are
 * invoked, so Runner must be assigned before KazooLib invokes any of them.
 */
using System;
using System.Collections.Generic;

using CyreTro.Xen;
using CyreTro.Xen.Net;
using CyreTro.Xen.Cp;
using CyreTro.Xen.Ohm;
using CyreTro.Xen.Diagnostics;

using System.Collections;

using CyreTro.Runner.Platform;

namespace Peldevio.Co.Uk
{
    /// <summary>
    /// Derives from KazooLib.Xapp for the application side and implements IAppFactoryStandalone,
    /// through which the runner asks for metadata, options, support and device injectors.
    /// </summary>
    class Kazoo : KazooLib.Xapp, CyreTro.Runner.Framework.IAppFactoryStandalone
    {
        // Constructor
        public Kazoo() : base(CyreTro.Xen.Environment.AppPath)
        {
        }

        /// <summary>
        /// Handed to the runner as HelpUri in CreateRunnerOptions.
        /// </summary>
        private static string kHelpUrl = "http://help.vendor.example/wiki/KazooManual";
        /// <summary>
        /// Set only by the Runner setter, and the lambdas built there read this field when they run
        /// rather than when they are created.
        /// </summary>
        private CyreTro.Runner.Framework.IPlatformRunner iRunner;

        #region IAppFactoryStandalone Implementation

        public override CyreTro.Os.App.IAppVersion Version
        {
            get
            {
                System.Version appVer = AssemblyInfo.Version;
                return new CyreTro.Os.App.AppVersion((uint)appVer.Major, (uint)appVer.Minor, (uint)appVer.Build);
            }
        }

        public override string Name
        {
            // Name and Info both resolve to the assembly's product string.
            get { return Info; }
        }

        public override string Info
        {
            get { return AssemblyInfo.Product; }
        }

        public string LegacyAppId
        {
            // Taken from the assembly title rather than the product string.
            get { return AssemblyInfo.Title; }
        }

        public CyreTro.Runner.Framework.EReleaseQuality BuildQuality
        {
            get
            {
                // Matches the product string case-insensitively, and the first match wins, so the
                // order of the checks settles strings that contain more than one word: "Kazoo
                // Nightly Beta" yields ENightly, not EBeta. If none of the four words is present,
                // as in "Kazoo", the result is ERelease.
                if(Info.ToLower().Contains("developer"))
                {
                    return CyreTro.Runner.Framework.EReleaseQuality.EDeveloper;
                }
                else if(Info.ToLower().Contains("nightly"))
                {
                    return CyreTro.Runner.Framework.EReleaseQuality.ENightly;
                }
                else if(Info.ToLower().Contains("development"))
                {
                    return CyreTro.Runner.Framework.EReleaseQuality.EDevelopment;
                }
                else if(Info.ToLower().Contains("beta"))
                {
                    return CyreTro.Runner.Framework.EReleaseQuality.EBeta;
                }

                return CyreTro.Runner.Framework.EReleaseQuality.ERelease;
            }
         }

        public CyreTro.Runner.Framework.IPlatformRunner Runner
        {
            set
            {
                // Stored first because every forwarding lambda below closes over iRunner.
                iRunner = value;

                // The handler looks up iPlatformRunnerOptions.FocusChanged each time focus
                // changes. A handler attached after this setter has run still receives events, and
                // if none is attached the change is dropped.
                iRunner.FocusChanged = (bool aFocus) =>
                {
                    if( iPlatformRunnerOptions.FocusChanged != null )
                    {
                        iPlatformRunnerOptions.FocusChanged.Invoke(aFocus);
                    }
                };

                // These runner values and watchables are copied onto the options object once, when
                // the runner is assigned.
                iPlatformRunnerOptions.InstallId = iRunner.InstallId;
                iPlatformRunnerOptions.SystemInfo = iRunner.SystemInfo;
                iPlatformRunnerOptions.ShowBetaUpdatesOption = iRunner.ShowBetaUpdatesOption;
                iPlatformRunnerOptions.ShowCheckForUpdatesOption = iRunner.ShowCheckForUpdatesButton;
                iPlatformRunnerOptions.WatchableBetaUpdates = iRunner.BetaUpdates;
                iPlatformRunnerOptions.WatchableAppDimension = iRunner.AppDimensions;
                iPlatformRunnerOptions.SetBetaUpdates = (b) => { iRunner.SetBetaUpdates(b); };
                iPlatformRunnerOptions.CheckForUpdates = () => { iRunner.CheckForUpdates(); };
                iPlatformRunnerOptions.CheckForReportTo = (available, unavailable, notavailable) => { iRunner.CheckForReportTo( available, unavailable, notavailable ); };

                // Each persisted setting below follows the same pattern. The option is registered
                // with the runner, a Watchable is seeded with its current value on the runner's
                // watchable thread, later values are pushed into that Watchable from
                // EventValueChanged, and a setter that writes to the option is exposed. KazooLib
                // therefore sees a change only after the option raises its event.
                CyreTro.Runner.Framework.OptionListString server = new CyreTro.Runner.Framework.OptionListString("kazoo.server", "Server", "Default server (id and name)", new string[] { "", "" });
                iRunner.AddOption(server);
                // The server option is a two-element list read by position: Native[0] is the id
                // and Native[1] is the name, and both are empty by default.
                CyreTro.Os.App.Watchable<KazooLib.ServerOption> serverWatchable = new CyreTro.Os.App.Watchable<KazooLib.ServerOption>(iRunner.WatchableThread, "server", new KazooLib.ServerOption(server.Native[0], server.Native[1]));
                server.EventValueChanged += delegate(object s, EventArgs e)
                {
                    serverWatchable.Update(new KazooLib.ServerOption(server.Native[0], server.Native[1]));  
                };
                iPlatformRunnerOptions.WatchableServerOption = serverWatchable;
                iPlatformRunnerOptions.SetServerOption = (s) =>
                {
                    // Serialises the pair in the same Id, Name order that the Native indices above
                    // read back.
                    server.Set(CyreTro.Runner.Framework.StringListConverter.ListToString(new string[] { s.Id, s.Name }));
                };

                // Registered under kazoo.subnet with a default of 0. No Watchable or setter is
                // built for it here.
                CyreTro.Runner.Framework.OptionUint al = new CyreTro.Runner.Framework.OptionUint("kazoo.subnet", "Subnet", "Default Subnet", 0);
                iRunner.AddOption(al);
                iPlatformRunnerOptions.ShowNetworkSelection = iRunner.ShowNetworkOption;
                
                // The room and the three service usernames use plain string options with an empty
                // default, so an unset value reaches KazooLib as String.Empty rather than null.
                CyreTro.Runner.Framework.OptionString room = new CyreTro.Runner.Framework.OptionString("kazoo.room", "Room", "Default Room", String.Empty);
                iRunner.AddOption(room);
                CyreTro.Os.App.Watchable<string> roomWatchable = new CyreTro.Os.App.Watchable<string>(iRunner.WatchableThread, "room", room.Value);
                room.EventValueChanged += delegate(object s, EventArgs e)
                {
                    roomWatchable.Update(room.Value);
                };
                iPlatformRunnerOptions.WatchableRoomOption = roomWatchable;
                iPlatformRunnerOptions.SetRoomOption = (s) =>
                {
                    room.Set(s);
                };
                
                CyreTro.Runner.Framework.OptionString tidalUsername = new CyreTro.Runner.Framework.OptionString("kazoo.tidal.username", "Tidal Username", "Login for Tidal service", String.Empty);
                iRunner.AddOption(tidalUsername);
                CyreTro.Os.App.Watchable<string> tidalUsernameWatchable = new CyreTro.Os.App.Watchable<string>(iRunner.WatchableThread, "tidal.username", tidalUsername.Value);
                tidalUsername.EventValueChanged += delegate(object s, EventArgs e)
                {
                    tidalUsernameWatchable.Update(tidalUsername.Value);
                };
                iPlatformRunnerOptions.WatchableTidalUserNameOption = tidalUsernameWatchable;
                iPlatformRunnerOptions.SetTidalUserNameOption = (s) =>
                {
                    tidalUsername.Set(s);
                };

                CyreTro.Runner.Framework.OptionString qobuzUsername = new CyreTro.Runner.Framework.OptionString("kazoo.qobuz.username", "Qobuz Username", "Login for Qobuz service", String.Empty);
                iRunner.AddOption(qobuzUsername);
                CyreTro.Os.App.Watchable<string> qobuzUsernameWatchable = new CyreTro.Os.App.Watchable<string>(iRunner.WatchableThread, "qobuz.username", qobuzUsername.Value);
                qobuzUsername.EventValueChanged += delegate(object s, EventArgs e)
                {
                    qobuzUsernameWatchable.Update(qobuzUsername.Value);
                };
                iPlatformRunnerOptions.WatchableQobuzUserNameOption = qobuzUsernameWatchable;
                iPlatformRunnerOptions.SetQobuzUserNameOption = (s) =>
                {
                    qobuzUsername.Set(s);
                };

                CyreTro.Runner.Framework.OptionString tuneinUsername = new CyreTro.Runner.Framework.OptionString("kazoo.tunein.username", "TuneIn Username", "Login for TuneIn Service", String.Empty);
                iRunner.AddOption(tuneinUsername);
                CyreTro.Os.App.Watchable<string> tuneinUsernameWatchable = new CyreTro.Os.App.Watchable<string>(iRunner.WatchableThread, "tunein.username", tuneinUsername.Value);
                tuneinUsername.EventValueChanged += delegate(object s, EventArgs e)
                {
                    tuneinUsernameWatchable.Update(tuneinUsername.Value);
                };
                iPlatformRunnerOptions.WatchableTuneInUserNameOption = tuneinUsernameWatchable;
                iPlatformRunnerOptions.SetTuneInUserNameOption = (s) =>
                {
                    tuneinUsername.Set(s);
                };

                CyreTro.Os.App.JsonObject json = new CyreTro.Os.App.JsonObject();
                // The default is the serialised form of an empty JsonObject, so the stored view
                // state starts out as JSON text rather than an empty string.
                CyreTro.Runner.Framework.OptionString viewState = new CyreTro.Runner.Framework.OptionString("kazoo.viewstate", "View State", "Current State of the UI Views", json.Serialise());
                iRunner.AddOption(viewState);
                CyreTro.Os.App.Watchable<string> viewStateWatchable = new CyreTro.Os.App.Watchable<string>(iRunner.WatchableThread, "viewstate", viewState.Value);
                viewState.EventValueChanged += delegate(object s, EventArgs e)
                {
                    viewStateWatchable.Update(viewState.Value);
                };
                iPlatformRunnerOptions.WatchableViewStateOption = viewStateWatchable;
                iPlatformRunnerOptions.SetViewStateOption = (s) =>
                {
                    viewState.Set(s);
                };

                CyreTro.Runner.Framework.OptionString nextRegistrationContact = new CyreTro.Runner.Framework.OptionString("kazoo.nextRegistrationContact", "Next Registration Contact", String.Empty, String.Empty);
                iRunner.AddOption(nextRegistrationContact);
                CyreTro.Os.App.Watchable<string> nextRegistrationContactWatchable = new CyreTro.Os.App.Watchable<string>(iRunner.WatchableThread, "Next Registration Contact", nextRegistrationContact.Value);
                nextRegistrationContact.EventValueChanged += delegate(object s, EventArgs e)
                {
                    nextRegistrationContactWatchable.Update(nextRegistrationContact.Value);
                };
                iPlatformRunnerOptions.WatchableNextRegistrationContactOption = nextRegistrationContactWatchable;
                iPlatformRunnerOptions.SetNextRegistrationContactOption = (s) =>
                {
                    nextRegistrationContact.Set(s);
                };
                
                // Query options come directly from the runner's own watchable rather than from an
                // option registered here.
                iPlatformRunnerOptions.WatchableQueryOption = iRunner.QueryOptions;
                iRunner.SetBackgroundColour(new CyreTro.Runner.Framework.ColourInfo() { R = 0x1b, G = 0x1f, B = 0x29, A = 0xff });
                iPlatformRunnerOptions.CanGenerateProcessDump = iRunner.CanGenerateProcessDump;
                iPlatformRunnerOptions.GenerateProcessDump = () => { iRunner.GenerateProcessDump(); };
                iPlatformRunnerOptions.GenerateReport = (name, email, comment, isEnhancement) =>
                {
                    string log = null;
                    // GenerateReport's return value is negated into ReportResult's error flag. A
                    // true return from the runner is reported to KazooLib as no error, and the log
                    // text is passed through either way.
                    bool error = !iRunner.GenerateReport(name, email, comment, isEnhancement, out log);
                    return new KazooLib.ReportResult(error, log);
                };
                iPlatformRunnerOptions.ShowAutoLockOption = iRunner.ShowAutoLockOption;
                iPlatformRunnerOptions.AutoLockOption = iRunner.AutoLock;
                // Auto-lock, user name and email are held by the runner itself, so these setters
                // call straight through to it instead of going through a registered option.
                iPlatformRunnerOptions.SetAutoLock = (autoLock) =>
                {
                    iRunner.SetAutoLock(autoLock);
                };
                iPlatformRunnerOptions.WatchableUserName = iRunner.WatchableUserName;
                iPlatformRunnerOptions.SetUserName = (s) => { iRunner.SetUserName(s); };
                iPlatformRunnerOptions.WatchableEmail = iRunner.WatchableUserEmail;
                iPlatformRunnerOptions.SetEmail = (s) => { iRunner.SetUserEmail(s); };
                
                
                iPlatformRunnerOptions.Refresh = () => { iRunner.Refresh(); };
            }
        }

        public CyreTro.Runner.Framework.IRunnerOptions CreateRunnerOptions(CyreTro.Runner.Framework.IConfigurationManager aConfigurationManager)
        {
            // Each crash-report and update setting is read from the configuration manager, with
            // the second argument as the default. The minimum size keeps the width at the default
            // 1036, so the window can shrink only in height, from 768 down to 500. ShowPreferences
            // checks for a KazooLib handler each time it is called.
            var runnerOptions = new CyreTro.Runner.Framework.DefaultRunnerOptions
            {
                CrashReportSubmissionHandler = aConfigurationManager.GetConfigurationValue("CrashReportSubmissionHandler", "http://reports.vendor.example/api/report"),
                CrashReportSupportEmail = aConfigurationManager.GetConfigurationValue("CrashReportSupportEmail", "support@vendor.example"),
                AutoUpdateFeedLocation = aConfigurationManager.GetConfigurationValue("AutoUpdateFeedLocation", "https://updates.vendor.example/applications/kazoo/updates.json"),
                DesktopOptions = {
                    DefaultDimensions = {
                        DefaultSize = new CyreTro.Runner.Framework.Size(1036, 768),
                        MinSize = new CyreTro.Runner.Framework.Size(1036, 500)
                    },
                    FullscreenChromelessMode = true
                },
                HelpUri = kHelpUrl,
                ShowPreferences = () => { if (iPlatformRunnerOptions.ShowPreferences != null) { iPlatformRunnerOptions.ShowPreferences.Invoke(); } }
            };

            return runnerOptions;
        }

        public CyreTro.Runner.Framework.ISupportStandalone CreateSupport(CyreTro.Os.App.IWatchableThread aWatchableThread, CyreTro.Runner.Framework.IHelper aHelper, CyreTro.Runner.Framework.ISupportHandler aHandler)
        {
            // Uses locator port 12050 only when the helper reports Linux, and every other platform
            // passes 0 to SupportBasic.
            var locatorPort = aHelper.SystemInfo.Platform == CyreTro.Runner.Framework.EPlatformId.ELinux ? 12050U : 0U;
            var support = new CyreTro.Runner.Framework.SupportBasic(aWatchableThread, aHandler, locatorPort, aHelper.Log);
            return support;
        }

        public CyreTro.Runner.Framework.IViewAutoUpdate CreateViewAutoUpdate(CyreTro.Runner.Framework.IHelper aHelper)
        {
            // Supplies no auto-update view.
            return null;
        }

        public IEnumerable<CyreTro.Os.Support.Injector> CreateDeviceInjectors(CyreTro.Os.IFramework aFramework, ohLog.ILog aLog)
        {
            var injectors = new List<CyreTro.Os.Support.Injector>();
            // Each injector gets add and remove callbacks that forward devices to the framework,
            // and the three cover products, senders and content directories.
            injectors.Add(new CyreTro.Os.Support.InjectorProduct(aDevice => aFramework.Add(aDevice), aDevice => aFramework.Remove(aDevice), aLog));
            injectors.Add(new CyreTro.Os.Support.InjectorSender(aDevice => aFramework.Add(aDevice), aDevice => aFramework.Remove(aDevice), aLog));
            injectors.Add(new CyreTro.Os.Support.InjectorContentDirectory(aDevice => aFramework.Add(aDevice), aDevice => aFramework.Remove(aDevice), aLog));
            // AsReadOnly wraps the list so that callers cannot add or remove injectors through the
            // returned collection.
            return injectors.AsReadOnly();
        }

        public string AdditionalLogs
        {
            // Contributes no extra log text.
            get { return String.Empty; }
        }

        /// <summary>
        /// Holds no resources of its own to release.
        /// </summary>
        public void Dispose()
        {
        }

        #endregion IAppFactoryStandalone Implementation
    }
}
