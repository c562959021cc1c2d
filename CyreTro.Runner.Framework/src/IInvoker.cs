using System;

namespace CyreTro.Runner.Framework
{
    /// <summary>
    /// Runs delegates on a window's UI thread.
    /// </summary>
    public interface IInvoker
    {
        bool InvokeRequired { get; }
        void BeginInvoke(Delegate aDelegate, params object[] aArgs);
        bool TryBeginInvoke(Delegate aDelegate, params object[] aArgs);
    }
}
