/*
 * Connects the app host to the Kazoo forms app. The abstract Xapp factory fixes the manufacturer
 * and artwork strings and builds one PlatformRunnerOptions. On Create it returns a KazooApp, whose
 * constructor builds a KazooXapp that registers itself with the handler. KazooXapp owns the
 * settings, a static resource folder, the JModule and a StandardHouse built from the handler's
 * topology, and it shares them with every MainTab it creates. Each tab stays in an outstanding
 * list until it calls the removal callback it was given. Disposing while tabs remain, creating a
 * tab after disposal or disposing twice trips an assertion.
 */
using System;
using System.Collections.Generic;
using CyreTro.Av;
using CyreTro.Os;
using CyreTro.Os.App;
using CyreTro.Runner.Framework;
using CyreTro.Org;
using ohLog;

namespace Peldevio.KazooLib
{
    /// <summary>
    /// Abstract app factory: subclasses supply the version, info and name, and everything else is
    /// fixed here.
    /// </summary>
    [IsAppFactoryV1]
    public abstract class Xapp : IAppFactory
    {
        private readonly string iAppPath;
        protected readonly PlatformRunnerOptions iPlatformRunnerOptions;

        public Xapp( string aAppPath )
        {
            iAppPath = aAppPath;
            // Built once per factory and passed to every app that Create makes.
            iPlatformRunnerOptions = new PlatformRunnerOptions();
        }

        public abstract IAppVersion Version { get; }
        public abstract string Info { get; }
        public abstract string Name { get; }

        public string ManufacturerArtwork
        {
            get { return "Icon.png"; }
        }

        public string ManufacturerInfo
        {
            get { return string.Empty; }
        }

        public string ManufacturerName
        {
            get { return "Example Hifi Co"; }
        }

        public string ManufacturerUrl
        {
            get { return "http://www.hifi-maker.example"; }
        }

        public string Artwork
        {
            get { return "Icon.png"; }
        }

        public string Url
        {
            get { return "http://www.hifi-maker.example/software#kazoo"; }
        }

        public IApp Create( IAppHandler aContext )
        {
            // The platform string is taken from the options' system info.
            return new KazooApp( aContext, iAppPath, Name, Version, iPlatformRunnerOptions.SystemInfo.Platform.ToString(), iPlatformRunnerOptions );
        }
    }

    internal class KazooApp : IApp
    {
        internal KazooApp( IAppHandler aContext, string aAppPath, string aName, IAppVersion aVersion, string aPlatform, IPlatformRunnerOptions aPlatformRunnerOptions )
        {
            // The result is not stored; the KazooXapp passes itself to the handler through
            // RegisterXapp in its own constructor.
            new KazooXapp( aContext, aAppPath, aName, aVersion, aPlatform, aPlatformRunnerOptions, UserLog.Instance );
        }

        /// <summary>
        /// Does not reach the KazooXapp, which has its own Dispose.
        /// </summary>
        public void Dispose() {}
    }

    internal class KazooXapp : IXappForms
    {
        private const uint kSettingsModerationTimeout = 1000u;
        private IAppHandler iAppHandler;
        private readonly ResourceFolder iResourceFolder;
        private readonly JModule iJModule;
        private StandardHouse iStandardHouse;

        private readonly IPlatformRunnerOptions iPlatformRunnerOptions;
        private readonly string iName;
        private readonly IAppVersion iVersion;
        private readonly string iPlatform;
        private readonly ILog iLog;
        private KazooSettings iSettings;

        private bool iDisposed;
        /// <summary>
        /// Tabs made by CreateTab that have not yet called their removal callback; Dispose asserts
        /// that this list is empty.
        /// </summary>
        private IList<IXappFormsTab> iOutstandingTabs;

        internal KazooXapp( IAppHandler aAppHandler, string aAppPath, string aName, IAppVersion aVersion, string aPlatform, IPlatformRunnerOptions aPlatformRunnerOptions, ILog aLog )
        {
            iAppHandler = aAppHandler;
            iPlatformRunnerOptions = aPlatformRunnerOptions;
            iLog = aLog;
            iSettings = new KazooSettings( aAppHandler.WatchableThread, iPlatformRunnerOptions, aAppHandler.TopologyNetwork.TagManager );
            iName = aName;
            iVersion = aVersion;
            iPlatform = aPlatform;

            // Table from file extension to content type, handed to the resource folder.
            var mimeTypes = new Dictionary<string, string>();
            mimeTypes.Add( ".css", "text/css" );
            mimeTypes.Add( ".png", "image/png" );
            mimeTypes.Add( ".gif", "image/gif" );
            mimeTypes.Add( ".jpg", "image/jpeg" );
            mimeTypes.Add( ".js", "text/javascript" );
            mimeTypes.Add( ".woff", "application/x-font-woff" );
            mimeTypes.Add( ".eot", "application/vnd.ms-fontobject" );
            mimeTypes.Add( ".svg", "image/svg+xml" );
            mimeTypes.Add( ".otf", "application/x-font-opentype" );
            mimeTypes.Add( ".ttf", "application/x-font-ttf" );

            // GetResource delegates to this folder, whose path parts are the app root plus http.
            iResourceFolder = new ResourceFolder( mimeTypes, new [] { iAppHandler.AppRoot, "http" } );

            iJModule = new JModule( "cyretro.org.j", iAppHandler.AppRoot );

            iOutstandingTabs = new List<IXappFormsTab>();

            // The house is built before registration hands this object to the handler, which may
            // call back at once to create a tab.
            iStandardHouse = new StandardHouse( iAppHandler.TopologyNetwork, iAppHandler.TopologyRooms, aLog );
            iAppHandler.RegisterXapp( this, "css/main.css", iJModule );
        }

        public void Suspend() {}
        public void Resume() {}

        public bool RequiresUser {
            get { return false; }
        }

        public IXappResource GetResource(ILri aLri)
        {
            return iResourceFolder.GetResource(aLri);
        }

        public IXappFormsTab CreateTab( IXappFormsTabHandler aHandler )
        {
            Do.Assert( !iDisposed, "Logging for https://insights.xamarin.com/app/APP_ID/issues/46e8087be036c911ba65c22990bf301d17ee5a2a - creating tab on disposed IXappForms" );
            // Each tab gets the shared house, settings and options, plus a callback that removes
            // that tab from iOutstandingTabs.
            var tab = new MainTab( iAppHandler, new TabHandlers( aHandler, iJModule.CreateTabHandler( aHandler ) ), iStandardHouse, iName, iVersion, iPlatform, iPlatformRunnerOptions, iLog, iSettings, (t) => iOutstandingTabs.Remove(t) );
            iOutstandingTabs.Add(tab);
            return tab;
        }

        public void Dispose()
        {
            Do.Assert( !iDisposed, "Double dispose of KazooXapp" );
            Do.Assert( iOutstandingTabs.Count == 0, "Logging for https://insights.xamarin.com/app/APP_ID/issues/46e8087be036c911ba65c22990bf301d17ee5a2a - disposing IXappForms with outstanding tabs" );
            iDisposed = true;
            // The house is shared by all tabs, so it is disposed only here, after the outstanding
            // tab check.
            iStandardHouse.Dispose();
        }
    }
}
