/*
 * A WPF window that hosts a CefSharp Chromium browser and can run behind a system-tray icon. The
 * constructor initializes Cef and then applies the desktop options: size limits, resize mode,
 * window chrome, tray mode and the F11 fullscreen toggle. The window starts hidden. Navigate
 * replaces the browser on each call. While a tray form exists, closing only hides the window. Quit
 * removes the tray form first, so the Closing handler lets the window close and shuts Cef down.
 */
#region Using Directives

using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using CefSharp;
using CefSharp.Wpf;
using o = CyreTro.Runner.Framework;
using CyreTro.Os.App;
using ohLog;
using System.Windows.Input;

#endregion //Using Directives

namespace CyreTro.Runner.Platform
{
  /// <summary>
  /// Interaction logic for RunnerWindow.xaml
  /// </summary>
  public partial class RunnerWindow : Window, IDisposable
  {
    #region Fields
    private ChromiumWebBrowser WebBrowserInt;
    private FormSysTray iSystrayForm;
    private o::ESystrayMode iSystrayMode;
    private bool iFullscreenChromeless;
    private WindowStyle iWindowStyle;
    private WindowState iWindowState;
    private IDisposable iIconWatcher;
    private ILog iLog;
    #endregion // Fields

    #region Constructor
    public RunnerWindow(ILog aLog, o::IAppIcons aAppIcons, o::IAppFactoryStandalone aAppFactory, o::IRunnerOptionsDesktop aOptions, o::IPlatformPaths aPlatformPaths, Action<bool> aOnSuspendChange)
    {
      // Cef is initialized here, before Navigate creates any ChromiumWebBrowser.
      Cef.Initialize(new CefSettings(), false, false);
      InitializeComponent();
      iLog = aLog;

      // Covers process exit without a real window close. Closing unsubscribes this handler when it
      // shuts Cef down itself.
      AppDomain.CurrentDomain.ProcessExit += ProcessExit;

      iSystrayMode  = aOptions.SystrayMode;

      Title = aAppFactory.Name;

      // The watcher callback is queued onto the UI dispatcher. The icon path is relative to
      // AppPath, a missing file is ignored, and any exception is swallowed, so the previous icon
      // stays in place.
      iIconWatcher = aAppIcons.AppIconWindows.CreateWatcher(aIcon =>
      {
        System.Windows.Application.Current.Dispatcher.BeginInvoke(new Action(() =>
        {
          try
          {
            var path = System.IO.Path.Combine(aPlatformPaths.AppPath, aIcon);
            if (System.IO.File.Exists(path))
            {
              var uri = new Uri(path);
              Icon = System.Windows.Media.Imaging.BitmapFrame.Create(uri);
            }
          }
          catch
          {
          }
        }));
      });

      Closing += RunnerWindow_Closing;

      if (aOptions.DefaultDimensions.MinSize != null)
      {
        this.MinWidth = aOptions.DefaultDimensions.MinSize.Width;
        this.MinHeight = aOptions.DefaultDimensions.MinSize.Height;
      }

      if (aOptions.DefaultDimensions.MaxSize != null)
      {
        this.MaxWidth = aOptions.DefaultDimensions.MaxSize.Width;
        this.MaxHeight = aOptions.DefaultDimensions.MaxSize.Height;
      }

      // HiddenPopup is always NoResize; other modes get a resize grip only when the default
      // dimensions are resizable.
      ResizeMode = aOptions.SystrayMode == o::ESystrayMode.HiddenPopup ? ResizeMode.NoResize : aOptions.DefaultDimensions.Resizable ? ResizeMode.CanResizeWithGrip : ResizeMode.NoResize;
      // Starts hidden; FrameworkRunnerWindows shows it only when tray mode is Disabled.
      Visibility = Visibility.Hidden;

      if (iSystrayMode != o::ESystrayMode.Disabled)
      {
        iSystrayForm = new FormSysTray(Title, aAppIcons, aPlatformPaths, this, aOptions.SystrayMode, aOptions.SystrayMenu);

        // Only Taskbar mode keeps a taskbar button, and only HiddenPopup stays on top.
        ShowInTaskbar = iSystrayMode == o::ESystrayMode.Taskbar;
        Topmost = iSystrayMode == o::ESystrayMode.HiddenPopup;
      }

      if (aOptions.ChromelessWindow || aOptions.SystrayMode == o::ESystrayMode.HiddenPopup)
        WindowStyle = WindowStyle.None;

      // Captured once, so leaving F11 fullscreen restores the style set here.
      iWindowStyle = WindowStyle;
      iWindowState = WindowState;

      if (aOptions.FullscreenChromelessMode)
      {
        iFullscreenChromeless = false;
        this.KeyDown += (s, e) =>
        {
          if (e.Key == Key.F11)
            ToggleFullscreenChromeless();
        };
      }

      KeyDown += (s, e) => { };

      Activated += (s, e) => Dispatcher.BeginInvoke(new System.Action(() => SetFocus()));

      Console.WriteLine("RunnerWindow constructed");
    }

    void ProcessExit(object sender, EventArgs e)
    {
      try
      {
        Dispatcher.BeginInvoke(new System.Action(() => Cef.Shutdown()));
      }
      catch
      {
      }
    }
    #endregion

    #region Methods
    public void SetEnabled(bool aEnabled)
    {
      if (iSystrayForm != null)
      {
        iSystrayForm.IsEnabled = aEnabled;
      }

      // Disabling hides a visible window; enabling leaves visibility unchanged.
      if (!aEnabled && Visibility == Visibility.Visible)
      {
        SetWindowVisible(false);
      }
    }

    public void SetWindowVisible(bool aVisible)
    {
      Visibility = aVisible ? Visibility.Visible : Visibility.Hidden;

      if (aVisible)
      {
        // A minimized window is restored before Activate so that it actually comes forward.
        if (WindowState == WindowState.Minimized)
          WindowState = WindowState.Normal;

        Activate();
      }
    }

    /// <summary>
    /// Each call discards the previous browser and adds a new one to GridInt.
    /// </summary>
    public void Navigate(string aUri)
    {
      if (WebBrowserInt != null)
      {
        GridInt.Children.Remove(WebBrowserInt);
        WebBrowserInt.Dispose();
      }

      WebBrowserInt = new ChromiumWebBrowser();

      iLog.Write("HIRES: START");
      var source = PresentationSource.FromVisual(this);
      if (source != null)
      {
        double m11 = source.CompositionTarget.TransformToDevice.M11;
        iLog.Write("HIRES: M11=" + m11);

        if (m11 != 1.0)
        {
          WebBrowserInt.FrameLoadStart += (s, e) =>
          {
            if (e.IsMainFrame)
            {
              // Picks the zoom level whose power of 1.2 equals the DPI factor, so a factor of 1.44
              // gives level 2. It is applied on every main-frame load.
              var zoomLevel = Math.Log(m11, 1.2);
              iLog.Write("HIRES: ZOOMLEVEL=" + zoomLevel);
              WebBrowserInt.SetZoomLevel(zoomLevel);
            }
          };
        }
      }
      WebBrowserInt.HorizontalAlignment = HorizontalAlignment.Stretch;
      WebBrowserInt.VerticalAlignment = VerticalAlignment.Stretch;
      GridInt.Children.Add(WebBrowserInt);

      // The address is set only after the browser is in the grid.
      WebBrowserInt.Address = aUri;
    }

    public void SetBackgroundColour(Color aColour)
    {
      Background = new SolidColorBrush (aColour);
    }

    private void SetFocus()
    {
    }

    /// <summary>
    /// Entering fullscreen saves the current state. Leaving it restores that state and the style
    /// captured in the constructor.
    /// </summary>
    void ToggleFullscreenChromeless()
    {
      if (iFullscreenChromeless)
      {
        WindowStyle = iWindowStyle;
        WindowState = iWindowState;
      }
      else
      {
        // assume going fullscreen (from maximised or normal)
        iWindowState = WindowState;
        WindowStyle = WindowStyle.None;
        WindowState = WindowState.Maximized;
      }

      iFullscreenChromeless = !iFullscreenChromeless;
    }

    /// <summary>
    /// HiddenPopup only: snaps the window to the work-area corner of the mouse's screen quadrant,
    /// then centres it on the mouse along any axis where the mouse is past the window's midpoint.
    /// Example: 1920x1080 screen, work area bottom 1040, window 400x300, mouse at (1600,1050). This
    /// gives a corner of (1520,740) and midX 1720; since 1600 &lt; 1720, Left becomes 1400.
    /// </summary>
    internal void CalculateDimensions()
    {
      if (iSystrayMode == o::ESystrayMode.HiddenPopup)
      {
        double screenWidth = System.Windows.SystemParameters.PrimaryScreenWidth / 2;
        double screenHeight = System.Windows.SystemParameters.PrimaryScreenHeight / 2;
        var pos = System.Windows.Forms.Control.MousePosition;

        var isLeft = screenWidth > pos.X;
        var isTop = screenHeight > pos.Y;

        var workArea = System.Windows.SystemParameters.WorkArea;
        var windowPos = new System.Windows.Point(isLeft ? workArea.Left : workArea.Right - Width, isTop ? workArea.Top : workArea.Bottom - Height);

        var midX = windowPos.X + Width / 2;
        var midY = windowPos.Y + Height / 2;

        // if the window position snaps to below and mouse position is above the center line, or vica versa
        if ((isLeft && pos.X > midX) || (isLeft == false && pos.X < midX))
          windowPos.X = pos.X - Width / 2;

        if ((isTop && pos.Y > midY) || (isTop == false && pos.Y < midY))
          windowPos.Y = pos.Y - Height / 2;

        Left = windowPos.X;
        Top = windowPos.Y;
      }
    }
    #endregion

    #region Properties

    public ChromiumWebBrowser Browser { get { return WebBrowserInt; } }

    public FormSysTray SystrayForm
    {
      get { return iSystrayForm; }
    }
    #endregion

    #region Window Event Handling
    /// <summary>
    /// With a tray form, Close is cancelled and the window is hidden and un-minimized instead.
    /// Without a tray form, Cef shuts down directly and the ProcessExit fallback is removed.
    /// </summary>
    private void RunnerWindow_Closing(object sender, System.ComponentModel.CancelEventArgs e)
    {
      if (iSystrayForm != null)
      {
        e.Cancel = true;
        Visibility = Visibility.Hidden;

        if (WindowState == WindowState.Minimized)
          WindowState = WindowState.Normal;
      }
      else
      {
        AppDomain.CurrentDomain.ProcessExit -= ProcessExit;
        Cef.Shutdown();
      }
    }
    #endregion

    #region Methods
    /// <summary>
    /// The tray form is disposed and nulled first, so the Closing handler takes the non-tray branch
    /// and the window really closes.
    /// </summary>
    internal void Quit()
    {
      if (iSystrayForm != null)
      {
        iSystrayForm.DisposeWatcher();
        iSystrayForm.Dispose();
        iSystrayForm = null;
      }

      Close();
    }
    #endregion

    /// <summary>
    /// Releases only the icon watcher.
    /// </summary>
    void IDisposable.Dispose()
    {
      iIconWatcher.Dispose();
    }

  }
}
