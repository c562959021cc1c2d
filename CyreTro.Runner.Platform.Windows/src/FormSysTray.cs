#region Using Directives

using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using o = CyreTro.Runner.Framework;

#endregion //Using Directives

namespace CyreTro.Runner.Platform
{
  /// <summary>
  /// The tray icon of a window in a systray mode: a click shows the window (a hidden popup is toggled
  /// and placed by the icon), and its menu opens the window, runs the app's entries or quits.
  /// </summary>
  public class FormSysTray : IDisposable
  {
    #region Fields
    private readonly RunnerWindow iWindow;
    private readonly o::ESystrayMode iSystrayMode;
    private readonly NotifyIcon iNotifyIcon;
    private readonly ContextMenuStrip iMenu;
    private IDisposable iIconWatcher;
    private bool iIsEnabled = true;
    #endregion // Fields

    #region Constructor
    public FormSysTray(string aTitle, o::IAppIcons aAppIcons, o::IPlatformPaths aPlatformPaths, RunnerWindow aWindow, o::ESystrayMode aSystrayMode, IList<o::SystrayMenuItem> aMenu)
    {
      iWindow = aWindow;
      iSystrayMode = aSystrayMode;

      iMenu = new ContextMenuStrip();
      iMenu.Items.Add("Open " + aTitle, null, (s, e) => ShowWindow());
      foreach (var item in aMenu)
      {
        var action = item.Action;
        iMenu.Items.Add(item.Text, null, (s, e) => action());
      }
      iMenu.Items.Add(new ToolStripSeparator());
      iMenu.Items.Add("Exit", null, (s, e) => iWindow.Quit());

      iNotifyIcon = new NotifyIcon { Text = aTitle, Icon = System.Drawing.SystemIcons.Application, ContextMenuStrip = iMenu, Visible = true };
      iNotifyIcon.MouseClick += (s, e) =>
      {
        if (e.Button == MouseButtons.Left)
          ToggleWindow();
      };

      // The icon file may be a PNG, so it is read as a bitmap; a missing or bad file keeps the
      // current icon.
      iIconWatcher = aAppIcons.AppIconWindows.CreateWatcher(aIcon =>
      {
        iWindow.Dispatcher.BeginInvoke(new Action(() =>
        {
          try
          {
            var path = Path.Combine(aPlatformPaths.AppPath, aIcon);
            if (File.Exists(path))
            {
              using (var bitmap = new System.Drawing.Bitmap(path))
              {
                iNotifyIcon.Icon = System.Drawing.Icon.FromHandle(bitmap.GetHicon());
              }
            }
          }
          catch
          {
          }
        }));
      });
    }
    #endregion

    #region Properties
    /// <summary>
    /// While false the icon stays but neither its click nor its menu does anything.
    /// </summary>
    public bool IsEnabled
    {
      get { return iIsEnabled; }
      set
      {
        iIsEnabled = value;
        iMenu.Enabled = value;
      }
    }
    #endregion

    #region Methods
    private void ToggleWindow()
    {
      if (!iIsEnabled)
        return;

      if (iSystrayMode == o::ESystrayMode.HiddenPopup && iWindow.IsVisible)
        iWindow.SetWindowVisible(false);
      else
        ShowWindow();
    }

    private void ShowWindow()
    {
      iWindow.CalculateDimensions();
      iWindow.SetWindowVisible(true);
    }

    public void DisposeWatcher()
    {
      iIconWatcher.Dispose();
    }

    public void Dispose()
    {
      iNotifyIcon.Visible = false;
      iNotifyIcon.Dispose();
      iMenu.Dispose();
    }
    #endregion
  }
}
