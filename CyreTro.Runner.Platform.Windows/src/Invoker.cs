#region Using Directives

using System;
using o = CyreTro.Runner.Framework;
using Wpf = System.Windows;

#endregion //Using Directives

// Invoker.cs - contains the Invoker class

namespace CyreTro.Runner.Platform
{
  /// <summary>
  /// Invoker provides a mechanism for invoking from one thread into another ...
  /// </summary>
  public class Invoker : o::IInvoker
  {
    #region Fields
    /// <summary>
    /// All invokes go to this dispatcher's thread; InvokeRequired is true on any other thread.
    /// </summary>
    private System.Windows.Threading.Dispatcher iDispatcher;
    #endregion // Fields

    #region Constructor
    /// <summary>
    /// Constructs an Invoker object.
    /// </summary>
    public Invoker(System.Windows.Threading.Dispatcher aDispatcher)
    {
      iDispatcher = aDispatcher;
    }

    #endregion // Constructor
    #region IInvoker Members

    /// <summary>
    /// Property, returns true if an invoke call is required.
    /// </summary>
    public bool InvokeRequired
    {
      get { return !iDispatcher.CheckAccess(); }
    }

    /// <summary>
    /// Asynchronously invokes the specified delegate 
    /// </summary>
    /// <param name="aDelegate">A method delegate</param>
    /// <param name="aArgs">All delegate arguments are packaged into an object[]</param>
    public void BeginInvoke(Delegate aDelegate, params object[] aArgs)
    {
      // Returns at once; the delegate runs later on the dispatcher thread, and any exception it
      // throws surfaces there, not here.
      iDispatcher.BeginInvoke(aDelegate, aArgs);
    }

    /// <summary>
    /// Attempts to invoke a threadsafe delegate
    /// No exceptions will be thrown in the case where the InvokeRequired is false, the call will be discarded silently
    /// </summary>
    /// <param name="aDelegate">A method delegate</param>
    /// <param name="aArgs">All delegate arguments are packaged into an object[]</param>
    /// <returns>true, if an invoke was required and siccessful</returns>
    public bool TryBeginInvoke(Delegate aDelegate, params object[] aArgs)
    {
      // When already on the dispatcher thread nothing is queued and the caller must run the
      // delegate itself, using the false result as the signal.
      if (InvokeRequired)
      {
        BeginInvoke(aDelegate, aArgs);
        return true;
      }
      return false;
    }
    #endregion
  }
}
