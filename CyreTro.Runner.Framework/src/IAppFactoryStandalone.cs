using System;
using System.Collections.Generic;

using CyreTro.Os.App;

namespace CyreTro.Runner.Framework
{
    /// <summary>
    /// An app that a runner starts on its own: it makes the runner's options, the framework's
    /// support and the device injectors, and gets the runner before it is installed.
    /// </summary>
    public interface IAppFactoryStandalone : IAppFactory, IDisposable
    {
        string LegacyAppId { get; }
        EReleaseQuality BuildQuality { get; }
        IPlatformRunner Runner { set; }
        IRunnerOptions CreateRunnerOptions(IConfigurationManager aConfigurationManager);
        ISupportStandalone CreateSupport(IWatchableThread aWatchableThread, IHelper aHelper, ISupportHandler aHandler);
        IViewAutoUpdate CreateViewAutoUpdate(IHelper aHelper);
        IEnumerable<CyreTro.Os.Support.Injector> CreateDeviceInjectors(CyreTro.Os.IFramework aFramework, ohLog.ILog aLog);
        string AdditionalLogs { get; }
    }
}
