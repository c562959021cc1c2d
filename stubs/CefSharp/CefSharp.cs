// Compile-only stand-in for CefSharp and CefSharp.Wpf, the Chromium browser control that the Windows
// shell (CyreTro.Runner.Platform.Windows RunnerWindow) embeds. Neither is served by NuGet here, and the
// shell does not run on this machine (no WPF), so this holds only the members the shell calls, written
// from its calls: it keeps what it is given and shows no page.
using System;
using System.Windows;

namespace CefSharp
{
    /// <summary>
    /// Settings for the browser process; the shell uses the defaults.
    /// </summary>
    public class CefSettings
    {
    }

    /// <summary>
    /// The browser process: started once before the first browser control, shut down at exit.
    /// </summary>
    public static class Cef
    {
        public static bool IsInitialized { get; private set; }

        public static bool Initialize(CefSettings aSettings, bool aPerformDependencyCheck, bool aBrowserProcessHandler)
        {
            IsInitialized = true;
            return true;
        }

        public static void Shutdown()
        {
            IsInitialized = false;
        }
    }

    /// <summary>
    /// A frame started loading; IsMainFrame tells the page from its inner frames.
    /// </summary>
    public class FrameLoadStartEventArgs : EventArgs
    {
        public FrameLoadStartEventArgs(bool aIsMainFrame)
        {
            IsMainFrame = aIsMainFrame;
        }

        public bool IsMainFrame { get; private set; }
    }
}

namespace CefSharp.Wpf
{
    /// <summary>
    /// The browser control: setting Address loads the page, and each load raises FrameLoadStart.
    /// Dispose releases it; a disposed control raises no more loads.
    /// </summary>
    public class ChromiumWebBrowser : FrameworkElement, IDisposable
    {
        private string iAddress;

        public event EventHandler<FrameLoadStartEventArgs> FrameLoadStart;

        public string Address
        {
            get { return iAddress; }
            set
            {
                iAddress = value;
                EventHandler<FrameLoadStartEventArgs> start = FrameLoadStart;
                if (start != null)
                {
                    start(this, new FrameLoadStartEventArgs(true));
                }
            }
        }

        public double ZoomLevel { get; private set; }

        public void SetZoomLevel(double aZoomLevel)
        {
            ZoomLevel = aZoomLevel;
        }

        public void Dispose()
        {
            FrameLoadStart = null;
        }
    }
}
