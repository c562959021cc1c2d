using System;

namespace CyreTro.Os.App
{
    /// <summary>
    /// An app whose screens are built from controls: one IXappFormsTab per browser tab.
    /// </summary>
    public interface IXappForms : IDisposable
    {
        void Suspend();
        void Resume();
        bool RequiresUser { get; }
        IXappResource GetResource(ILri aLri);
        IXappFormsTab CreateTab(IXappFormsTabHandler aHandler);
    }

    /// <summary>
    /// One browser tab of an IXappForms app; disposed when the tab goes.
    /// </summary>
    public interface IXappFormsTab : IDisposable
    {
    }

    /// <summary>
    /// An app that handles its tabs itself.
    /// </summary>
    public interface IXappRaw
    {
    }

    /// <summary>
    /// Delivers script statements to a browser tab, in order.
    /// </summary>
    public interface IXappSender
    {
        void Send(uint aTab, string aJavascript);
    }
}
