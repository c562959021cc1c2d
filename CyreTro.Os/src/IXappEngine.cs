using CyreTro.Os.App;

namespace CyreTro.Os
{
    /// <summary>
    /// What XappHttp asks of the engine for each kind of request.
    /// </summary>
    public interface IXappEngine
    {
        /// <summary>
        /// Null when there is no such resource.
        /// </summary>
        IXappResource HandleRequestResource(ILri aLri);

        /// <summary>
        /// Opens a tab of the app aSubscriber and returns its id.
        /// </summary>
        uint HandleRequestCreate(ILri aLri, string aSubscriber);
        void HandleRequestDestroy(uint aTab);

        /// <summary>
        /// False when the tab is unknown.
        /// </summary>
        bool HandleRequestSend(uint aTab, string aData);

        /// <summary>
        /// Null when the tab is unknown or goes while waiting.
        /// </summary>
        JsonValue HandleRequestPoll(uint aTab);
    }
}
