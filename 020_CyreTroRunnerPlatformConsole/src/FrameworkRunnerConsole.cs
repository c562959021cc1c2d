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

        protected override Dimensions WindowDimensions
        {
            get { return null; }
        }

        protected override void CreateControls(Dimensions aDimensions)
        {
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
