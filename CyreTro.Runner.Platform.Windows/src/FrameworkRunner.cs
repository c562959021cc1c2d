using System;
using System.Linq;
using o = CyreTro.Runner.Framework;
using System.Threading;
using System.Windows;
using System.Threading.Tasks;
using Microsoft.Win32;

namespace CyreTro.Runner.Platform
{
  public static class FrameworkRunnerFactory
  {
    public static void Run(o.IAppFactoryStandalone aAppFactory)
    {
      // Uses the Insights debug-mode key as the analytics key.
      Run(aAppFactory, Xamarin.Insights.DebugModeKey);
    }

    public static void Run(o.IAppFactoryStandalone aAppFactory, string aAnalyticsApiKey)
    {
      var app = new Application();
      app.Startup += (s, e) =>
      {
        // Subscribed before Initialize so that pending reports from a startup crash are purged;
        // Wait blocks the Startup handler until the purge finishes.
        Xamarin.Insights.HasPendingCrashReport += (sender, isStartupCrash) => { if (isStartupCrash) Xamarin.Insights.PurgePendingCrashReports().Wait(); };

        var version = String.Format("{0}.{1}.{2}", aAppFactory.Version.Major, aAppFactory.Version.Minor, aAppFactory.Version.Build);
        Xamarin.Insights.Initialize(aAnalyticsApiKey, version, aAppFactory.LegacyAppId);
        var networkInfo = new NetworkInfo();
        var helper = new o::Helper(aAppFactory.LegacyAppId, version, new o::SystemInfo(), networkInfo, new o::PlatformPathsDefault(aAppFactory));
        // networkInfo is given to the helper before it has a log, so its Log is set from
        // helper.Log once the helper exists.
        networkInfo.Log = helper.Log;

        // Built inside Startup, so Application.Current.Dispatcher is the UI dispatcher. Insights
        // is already initialized here, which makes the runner constructor skip its own
        // initialization.
        FrameworkRunnerWindows runner = new FrameworkRunnerWindows(helper,
                                                                   new Invoker(System.Windows.Application.Current.Dispatcher),
                                                                   aAppFactory);

        string[] commandLineArgs = Environment.GetCommandLineArgs();
        string kazooUrl = commandLineArgs.Where(a => a.StartsWith("kazoo://")).SingleOrDefault();

        if (kazooUrl != null)
        {
          // the argument is URL encoded
          string urlQuery = new Uri(kazooUrl).Query;
          if (urlQuery.StartsWith("?"))
            urlQuery = urlQuery.Substring(1);

          var query = new o::QueryOptions(urlQuery);
          runner.OpenUrl(query);
        }

        // Subscribed inside Startup, so the runner is disposed and Insights terminated only for an
        // app that got this far. Close reaches this handler through Application.Shutdown.
        app.Exit += (s2, e2) =>
        {
          runner.Dispose();
          Xamarin.Insights.Terminate();
        };
      };

      // Blocks in the WPF message loop until the application shuts down.
      app.Run();
    }
  }

  /// <summary>
  /// The base drives this class through overrides such as CreateControls, DisplaySize and
  /// WindowDimensions. This class reports size changes back through DimensionsChanged.
  /// </summary>
  public class FrameworkRunnerWindows : o::FrameworkRunnerBase
  {
    /// <summary>
    /// Milliseconds that Resume waits on a worker task before resuming.
    /// </summary>
    private const int kPowerModeResumeSleepTime = 3000;

    private RunnerWindow iRunnerWindow;
    private o::IViewAutoUpdate iViewAutoUpdate;
    private o::Size iDisplaySize;
    private o::Dimensions iWindowDimensions;
    /// <summary>
    /// Guards iDisplaySize and iWindowDimensions. They are written from SystemEvents and window
    /// handlers and read by the base through the property overrides.
    /// </summary>
    private object iDimensionsLock;
    /// <summary>
    /// Serializes Suspend and the delayed resume, so the check and the update of
    /// OptionsDesktop.Suspended happen as one step.
    /// </summary>
    private object iPowerModeLock = new object();
    /// <summary>
    /// False while the window is minimized or maximized; set in PersistWindowDimensions.
    /// </summary>
    private bool iPersistDimensions = true;

    public FrameworkRunnerWindows(o::IHelper aHelper, o::IInvoker aInvoker, o::IAppFactoryStandalone aAppFactory)
      : this(aHelper, aInvoker, aAppFactory, Xamarin.Insights.DebugModeKey)
    {
    }

    public FrameworkRunnerWindows(o::IHelper aHelper, o::IInvoker aInvoker, o::IAppFactoryStandalone aAppFactory, string aAnalyticsApiKey)
    {
      // Initializes Insights only when no earlier caller has done so, as Run's Startup handler
      // does before building the runner.
      if (!Xamarin.Insights.IsInitialized)
      {
        Xamarin.Insights.HasPendingCrashReport += (sender, isStartupCrash) => { if (isStartupCrash) Xamarin.Insights.PurgePendingCrashReports().Wait(); };

        var version = String.Format("{0}.{1}.{2}", aAppFactory.Version.Major, aAppFactory.Version.Minor, aAppFactory.Version.Build);
        Xamarin.Insights.Initialize(aAnalyticsApiKey, version, aAppFactory.LegacyAppId);
      }

      // Created before Init because the DisplaySettingsChanged handler subscribed there locks on
      // it.
      iDimensionsLock = new object();
      Init(aHelper, aInvoker, aAppFactory);
      iDisplaySize = GetScreenDimensions();
    }

    protected override void Init(o::IHelper aHelper, o::IInvoker aInvoker, o::IAppFactoryStandalone aAppFactory)
    {
      base.Init(aHelper, aInvoker, aAppFactory);

      // Re-measures the screen under the lock, then calls DimensionsChanged outside the lock.
      Microsoft.Win32.SystemEvents.DisplaySettingsChanged += (s, e) =>
      {
        lock (iDimensionsLock)
        {
          iDisplaySize = GetScreenDimensions();
        }

        DimensionsChanged();
      };

      // Power modes other than Suspend and Resume are ignored.
      Microsoft.Win32.SystemEvents.PowerModeChanged += (s, e) =>
      {
        switch (e.Mode)
        {
          case Microsoft.Win32.PowerModes.Suspend:
            Suspend();
            break;
          case Microsoft.Win32.PowerModes.Resume:
            Resume();
            break;
          default:
            break;
        }
      };

      // iRunnerWindow is dereferenced here, so the window must exist once base.Init returns. Each
      // activation makes it the owner of a Windows auto-update view.
      iRunnerWindow.Activated += (s, e) =>
      {
        if (iViewAutoUpdate is ViewAutoUpdateWindows)
          (iViewAutoUpdate as ViewAutoUpdateWindows).SetOwner(iRunnerWindow);
      };
    }

    /// <summary>
    /// PresentationSource.FromVisual is null while the window has no presentation source, and
    /// factors of 1 are used then. At 150% scaling the device transform gives 1.5 for both.
    /// </summary>
    private void CalculateDpiFactors(out double aWidth, out double aHeight)
    {
      var source = PresentationSource.FromVisual(iRunnerWindow);
      if (source != null)
      {
        var m = source.CompositionTarget.TransformToDevice;
        aWidth = m.M11;
        aHeight = m.M22;
      }
      else
      {
        aWidth = 1d;
        aHeight = 1d;
      }
    }

    private o::Size GetScreenDimensions()
    {
      double w, h;
      CalculateDpiFactors(out w, out h);
      // The virtual screen spans all monitors in device-independent units. A width of 2560 at
      // factor 1.5 becomes 3840 device pixels.
      return new o::Size(System.Windows.SystemParameters.VirtualScreenWidth * w, System.Windows.SystemParameters.VirtualScreenHeight * h);
    }
    #region FrameworkRunnerBase Members

    protected override o::Size DisplaySize
    {
      get
      {
        lock (iDimensionsLock)
        {
          return iDisplaySize;
        }
      }
    }

    protected override o::Dimensions WindowDimensions
    {
      get
      {
        lock (iDimensionsLock)
        {
          return iWindowDimensions;
        }
      }
    }

    /// <summary>
    /// The Suspended flag turns a second Suspend into a no-op until the delayed resume clears it.
    /// </summary>
    public override void Suspend()
    {
      lock (iPowerModeLock)
      {
        if (!OptionsDesktop.Suspended)
        {
          Xamarin.Insights.IsSuspended = true;
          OptionsDesktop.Suspended = true;
          base.Suspend();
        }
      }
    }

    public override void Resume()
    {
      // Returns at once. The resume runs on a thread-pool task after the delay and only if the app
      // is still suspended, so a Resume with no earlier Suspend does nothing.
      Task.Factory.StartNew(() =>
      {
        // sleep to ensure network settings are restored before we try and make any network requests
        System.Threading.Thread.Sleep(kPowerModeResumeSleepTime);
        lock (iPowerModeLock)
        {
          if (OptionsDesktop.Suspended)
          {
            Xamarin.Insights.IsSuspended = false;
            OptionsDesktop.Suspended = false;
            DoResume();
          }
        }
      });
    }

    void DoResume()
    {
      base.Resume();
    }

    /// <summary>
    /// Positions are stored as they are and sizes are converted to device pixels. When maximized,
    /// or when there are no restore bounds, the live size is used; otherwise the restore bounds are
    /// used. For example, a restore size of 800x600 at factor 1.25 is stored as 1000x750.
    /// </summary>
    private void PersistWindowDimensions()
    {
      iPersistDimensions = iRunnerWindow.WindowState != System.Windows.WindowState.Minimized && iRunnerWindow.WindowState != System.Windows.WindowState.Maximized;

      double w, h;
      lock (iDimensionsLock)
      {
        CalculateDpiFactors(out w, out h);
        if (iRunnerWindow.WindowState == System.Windows.WindowState.Maximized || iRunnerWindow.RestoreBounds.IsEmpty)
        {
          iWindowDimensions = new o::Dimensions(iRunnerWindow.Left, iRunnerWindow.Top, new o::Size(iRunnerWindow.ActualWidth * w, iRunnerWindow.ActualHeight * h));
        }
        else
        {
          iWindowDimensions = new o::Dimensions(iRunnerWindow.RestoreBounds.Left, iRunnerWindow.RestoreBounds.Top, new o::Size(iRunnerWindow.RestoreBounds.Width * w, iRunnerWindow.RestoreBounds.Height * h));
        }
      }

      // Called outside the lock, after the new dimensions have been stored.
      DimensionsChanged();
    }

    protected override bool PersistDimensions
    {
      get
      {
        return iPersistDimensions;
      }
    }

    public o::IRunnerOptionsDesktop OptionsDesktop
    {
      get { return iOptions.DesktopOptions; }
    }

    public override void SetEnabled(bool aEnabled)
    {
      iRunnerWindow.SetEnabled(aEnabled);
      base.SetEnabled(aEnabled);
    }

    /// <summary>
    /// Window members must be used on the UI thread, so navigation is queued on the dispatcher and
    /// Open returns before it happens.
    /// </summary>
    public override void Open(string aUri)
    {
      Invoker.BeginInvoke(new Action(() =>
      {
        iRunnerWindow.Navigate(aUri);
      }));
    }

    /// <summary>
    /// Runs the base teardown first. Quit then disposes the tray so the window really closes, and
    /// Shutdown raises Application.Exit, whose handler in Run disposes this runner.
    /// </summary>
    public override void Close()
    {
      base.Close();
      iRunnerWindow.Quit();
      System.Windows.Application.Current.Shutdown();
    }

    public override bool ShowNetworkOption
    {
      get { return true; }
    }

    public override o::IStartAtLoginOption CreateStartAtLoginOption()
    {
      return new StartAtLoginOption(iAppFactory.LegacyAppId);
    }

    /// <summary>
    /// A view from the app factory takes priority; otherwise a ViewAutoUpdateWindows is built,
    /// which the Activated handler from Init then attaches to the window.
    /// </summary>
    public override o::HelperAutoUpdate CreateHelperAutoUpdate(CyreTro.Os.App.IWatchableThread aWatchableThread, o::IHelper aHelper, o::EReleaseQuality aBuildQuality, o::IPlatformPaths aPlatformPaths)
    {
      iViewAutoUpdate = iAppFactory.CreateViewAutoUpdate(aHelper);
      if (iViewAutoUpdate == null)
      {
        iViewAutoUpdate = new ViewAutoUpdateWindows(AppIcons, this, aPlatformPaths);
      }

      return new o::HelperAutoUpdate(aWatchableThread
                                   , aHelper
                                   , Invoker
                                   , aBuildQuality
                                   , iViewAutoUpdate
                                   , UpdatePlatform
                                   , iOptions.AutoUpdateFeedLocation
                                   , iOptions.AutoUpdateCheckInterval
                                   , aHelper.Product
                                   , aHelper.Version
                                   , aPlatformPaths.UserDataPath
                                   , iHelper.Log);
    }

    protected override o::EUpdatePlatform UpdatePlatform
    {
      get { return o::EUpdatePlatform.Windows; }
    }

    public override o::IConfigurationManager CreateConfigurationManager()
    {
      return new DefaultConfigurationManager();
    }

    public override void SetBackgroundColour(o::ColourInfo aColour)
    {
      Invoker.BeginInvoke(new Action(() =>
      {
        // The ColourInfo channels map one to one onto a WPF ARGB colour.
        iRunnerWindow.SetBackgroundColour (System.Windows.Media.Color.FromArgb(aColour.A, aColour.R, aColour.G, aColour.B));
      }));
    }

    /// <summary>
    /// The window starts hidden and is shown here only when tray mode is Disabled. The callback
    /// passed in turns the window's focus-based suspend signal into Suspend or Resume.
    /// </summary>
    protected override void CreateControls(o::Dimensions aDimensions)
    {
      iRunnerWindow = new RunnerWindow(iHelper.Log, AppIcons, iAppFactory, OptionsDesktop, iHelper.PlatformPaths, (suspended) =>
      {
        // suspended here just means the app is out of focus. return to good
        // performance mode
        if (suspended)
        {
          Console.WriteLine("Force Suspend");
          Suspend();
        }
        else
        {
          Console.WriteLine("Force Resume");
          Resume();
        }
      });

      iRunnerWindow.Width = aDimensions.Size.Width;
      iRunnerWindow.Height = aDimensions.Size.Height;
      iRunnerWindow.Left = aDimensions.X;
      iRunnerWindow.Top = aDimensions.Y;
      iWindowDimensions = aDimensions;

      if (iOptions.DesktopOptions.SystrayMode == o::ESystrayMode.Disabled)
      {
        iRunnerWindow.Visibility = Visibility.Visible;
        iRunnerWindow.Show();
      }

      iRunnerWindow.Activated += (s, e) => { OnFocusChanged(true); };
      iRunnerWindow.Deactivated += (s, e) => { OnFocusChanged(false); };

      // Closing the window closes the whole runner.
      iRunnerWindow.Closed += (s, e) => { Close(); };
      // Every move or resize refreshes the stored dimensions under the lock and notifies the base.
      iRunnerWindow.LocationChanged += (s, e) => PersistWindowDimensions();
      iRunnerWindow.SizeChanged += (s, e) => PersistWindowDimensions();

      // The initial visibility is published on the watchable thread and matches whether the window
      // was just shown.
      WatchableThread.Schedule(() =>
      {
        iWatchableWindowVisible.Update(iOptions.DesktopOptions.SystrayMode == o::ESystrayMode.Disabled);
      });

      iRunnerWindow.IsVisibleChanged += (s, e) =>
      {
        // Read on the UI thread before scheduling, so the update carries the value at the time of
        // the event.
        bool visible = iRunnerWindow.IsVisible;
        WatchableThread.Schedule(() =>
        {
          iWatchableWindowVisible.Update(visible);
        });
      };

      // Stores the starting dimensions before any move or resize event has fired.
      PersistWindowDimensions();
    }

    protected override IEventManager CreateEventManager()
    {
      return new EventManagerWpf(iRunnerWindow);
    }
    #endregion

    /// <summary>
    /// Disposes the auto-update view through iWatchableThread.Execute, then the window's icon
    /// watcher, then the base.
    /// </summary>
    public override void Dispose()
    {
      iWatchableThread.Execute(() =>
      {
        if (iViewAutoUpdate is IDisposable)
        {
          (iViewAutoUpdate as IDisposable).Dispose();
        }
      }
       );

      ((IDisposable)iRunnerWindow).Dispose();
      base.Dispose();
    }

    /// <summary>
    /// Queued on the dispatcher, like Open.
    /// </summary>
    public override void SetWindowVisible(bool aVisible)
    {
      Invoker.BeginInvoke(new Action(() =>
      {
        iRunnerWindow.SetWindowVisible(aVisible);
      }));
    }
  }
}
