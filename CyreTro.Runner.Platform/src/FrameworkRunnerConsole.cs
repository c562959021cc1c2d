using System;
using System.Threading;

using CyreTro.Runner.Framework;

namespace CyreTro.Runner.Platform
{
    /// <summary>
    /// A runner with no window: opening the app prints its URL, and Close ends the run.
    /// </summary>
    public class FrameworkRunnerConsole : FrameworkRunnerBase
    {
        private readonly ManualResetEvent iClosed = new ManualResetEvent(false);
        private Dimensions iWindowDimensions;

        public FrameworkRunnerConsole(IHelper aHelper, IAppFactoryStandalone aAppFactory)
        {
            Init(aHelper, null, aAppFactory);
        }

        public void WaitUntilClosed()
        {
            iClosed.WaitOne();
        }

        protected override Size DisplaySize
        {
            get { return null; }
        }

        /// <summary>
        /// The saved or default size stands for a window, so views size their lists by it.
        /// </summary>
        protected override Dimensions WindowDimensions
        {
            get { return iWindowDimensions; }
        }

        /// <summary>
        /// No window: the app is told the saved (or default) window size, which sizes its lists.
        /// </summary>
        protected override void CreateControls(Dimensions aDimensions)
        {
            iWindowDimensions = aDimensions;
            DimensionsChanged();
        }

        protected override IEventManager CreateEventManager()
        {
            return null;
        }

        public override void Open(string aUri)
        {
            Console.WriteLine(aUri);
        }

        public override void Close()
        {
            iClosed.Set();
        }
    }
}
