#region Using Directives

using System;
using System.Linq;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using o = CyreTro.Runner.Framework;

#endregion //Using Directives

namespace CyreTro.Runner.Platform
{
  /// <summary>
  /// Writes the machine's network to the log when the log is given and each time an address or the
  /// availability changes, so a report shows what the network was when devices came and went.
  /// </summary>
  public class NetworkInfo : o::INetworkInfo
  {
    #region Fields
    private ohLog.ILog iLog;
    #endregion // Fields

    #region Constructor
    public NetworkInfo()
    {
      NetworkChange.NetworkAddressChanged += (s, e) => Write();
      NetworkChange.NetworkAvailabilityChanged += (s, e) => Write();
    }
    #endregion

    #region INetworkInfo Members
    public ohLog.ILog Log
    {
      set
      {
        iLog = value;
        Write();
      }
    }
    #endregion

    #region Methods
    private void Write()
    {
      var log = iLog;
      if (log == null)
        return;

      // One line an adapter that is up: its name and IPv4 addresses.
      foreach (var adapter in NetworkInterface.GetAllNetworkInterfaces().Where(a => a.OperationalStatus == OperationalStatus.Up))
      {
        var addresses = adapter.GetIPProperties().UnicastAddresses.Where(a => a.Address.AddressFamily == AddressFamily.InterNetwork).Select(a => a.Address.ToString());
        log.Write("Network: {0} ({1}) {2}", adapter.Name, adapter.NetworkInterfaceType, String.Join(", ", addresses));
      }
    }
    #endregion
  }
}
