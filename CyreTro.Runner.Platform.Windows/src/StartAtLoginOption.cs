#region Using Directives

using System;
using Microsoft.Win32;
using o = CyreTro.Runner.Framework;

#endregion //Using Directives

namespace CyreTro.Runner.Platform
{
  /// <summary>
  /// The current user's run-at-login entry for the app: a value named after the app id under the
  /// user's Run key, holding the quoted path of the running program.
  /// </summary>
  public class StartAtLoginOption : o::IStartAtLoginOption
  {
    private const string kRunKey = @"Software\Microsoft\Windows\CurrentVersion\Run";

    #region Fields
    private readonly string iAppId;
    #endregion // Fields

    #region Constructor
    public StartAtLoginOption(string aAppId)
    {
      iAppId = aAppId;
    }
    #endregion

    #region IStartAtLoginOption Members
    public bool Enabled
    {
      get
      {
        using (var key = Registry.CurrentUser.OpenSubKey(kRunKey))
        {
          return key != null && key.GetValue(iAppId) != null;
        }
      }
      set
      {
        using (var key = Registry.CurrentUser.CreateSubKey(kRunKey))
        {
          if (value)
            key.SetValue(iAppId, "\"" + Environment.ProcessPath + "\"");
          else
            key.DeleteValue(iAppId, false);
        }
      }
    }
    #endregion
  }
}
