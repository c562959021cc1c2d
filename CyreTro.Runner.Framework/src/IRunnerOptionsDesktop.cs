using System;
using System.Collections.Generic;

namespace CyreTro.Runner.Framework
{
    public interface IRunnerOptionsDesktop
    {
        DefaultDimensions DefaultDimensions { get; }
        bool FullscreenChromelessMode { get; }

        /// <summary>
        /// True while the machine sleeps; the platform sets it on suspend and clears it on resume.
        /// </summary>
        bool Suspended { get; set; }
        ESystrayMode SystrayMode { get; }

        /// <summary>
        /// The app's own entries in the tray icon's menu.
        /// </summary>
        IList<SystrayMenuItem> SystrayMenu { get; }
        bool ChromelessWindow { get; }
    }

    public class RunnerOptionsDesktop : IRunnerOptionsDesktop
    {
        private readonly DefaultDimensions iDefaultDimensions = new DefaultDimensions();
        private readonly List<SystrayMenuItem> iSystrayMenu = new List<SystrayMenuItem>();

        public DefaultDimensions DefaultDimensions
        {
            get { return iDefaultDimensions; }
        }

        public bool FullscreenChromelessMode { get; set; }
        public bool Suspended { get; set; }
        public ESystrayMode SystrayMode { get; set; }

        public IList<SystrayMenuItem> SystrayMenu
        {
            get { return iSystrayMenu; }
        }

        public bool ChromelessWindow { get; set; }
    }

    /// <summary>
    /// The window's size on a first start, the least and the most it may take, and whether the
    /// user may resize it.
    /// </summary>
    public class DefaultDimensions
    {
        public Size DefaultSize { get; set; }
        public Size MinSize { get; set; }
        public Size MaxSize { get; set; }
        public bool Resizable { get; set; } = true;
    }

    /// <summary>
    /// Disabled: a plain window. Taskbar: a tray icon as well, and closing the window hides it.
    /// HiddenPopup: only the tray icon, whose click shows the window by it.
    /// </summary>
    public enum ESystrayMode
    {
        Disabled,
        Taskbar,
        HiddenPopup
    }

    public class SystrayMenuItem
    {
        public string Text { get; set; }
        public Action Action { get; set; }
    }
}
