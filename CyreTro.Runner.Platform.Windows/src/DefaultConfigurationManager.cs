#region Using Directives

using System.Configuration;
using o = CyreTro.Runner.Framework;

#endregion //Using Directives

namespace CyreTro.Runner.Platform
{
  /// <summary>
  /// Configuration values from the appSettings of the program's configuration file
  /// (Peldevio.dll.config beside the program), else the default.
  /// </summary>
  public class DefaultConfigurationManager : o::IConfigurationManager
  {
    public string GetConfigurationValue(string aKey, string aDefault)
    {
      string value = ConfigurationManager.AppSettings[aKey];
      return value != null ? value : aDefault;
    }
  }
}
