#region Using Directives

using System.Windows;

#endregion //Using Directives

namespace CyreTro.Runner.Platform
{
  /// <summary>
  /// The runner's source of window events: the WPF window it was made for.
  /// </summary>
  public class EventManagerWpf : IEventManager
  {
    #region Fields
    private readonly Window iWindow;
    #endregion // Fields

    #region Constructor
    public EventManagerWpf(RunnerWindow aWindow)
    {
      iWindow = aWindow;
    }
    #endregion
  }
}
