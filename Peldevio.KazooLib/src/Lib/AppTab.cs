/*
 * Bundles the services a tab works with in AppTab, and pairs a view with its control in
 * ViewHolder. AppTab takes most of its services in the constructor and keeps them read-only
 * outside the class. Body and HeaderWidget are assigned later.
 */
using CyreTro.Os.App;
using CyreTro.Os.Resource;
using CyreTro.Org;

using Peldevio.KazooLib.Views.ContentView;
using Peldevio.KazooLib.Tabs;
using Peldevio.KazooLib.Widgets;

using ohLog;

namespace Peldevio.KazooLib.Lib
{
    public class AppTab
    {
        public AppTab(TabHandlers aTabHandler, ITopologyNetwork aNetwork, ILog aLog, IImageScheduler aImageScheduler, KazooSettings aSettings, IPlatformRunnerOptions aPlatformRunnerOptions)
        {
            TabHandler = aTabHandler;
            Network = aNetwork;
            Log = aLog;
            ImageScheduler = aImageScheduler;
            Settings = aSettings;
            PlatformRunnerOptions = aPlatformRunnerOptions;
        }

        public KazooSettings Settings { get; private set; }
        public TabHandlers TabHandler { get; private set; }
        public ITopologyNetwork Network { get; private set; }
        public ILog Log { get; private set; }
        public IImageScheduler ImageScheduler { get; private set; }
        /// <summary>
        /// The constructor does not set this property and it has a public setter, so it stays null
        /// until other code assigns it. HeaderWidget below works the same way.
        /// </summary>
        public JBody Body { get; set; }
        public HeaderWidget HeaderWidget { get; set; }
        public IPlatformRunnerOptions PlatformRunnerOptions { get; private set; }
    }

    public class ViewHolder
    {
        public IView View { get; private set; }
        public IControl Control { get; private set; }

        /// <summary>
        /// Uses the same object as both view and control. The cast throws InvalidCastException when
        /// aView does not implement IControl. A null aView leaves both properties null.
        /// </summary>
        public ViewHolder(IView aView) : this(aView, (IControl)aView)
        {
        }

        public ViewHolder(IView aView, IControl aControl)
        {
            View = aView;
            Control = aControl;
        }
    }
}
