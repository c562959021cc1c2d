using System.Collections.Generic;

namespace CyreTro.Os.App
{
    /// <summary>
    /// What the host offers an app it runs.
    /// </summary>
    public interface IAppHandler
    {
        string Id { get; }
        IWatchableThread WatchableThread { get; }
        string AppRoot { get; }
        string DataRoot { get; }
        IFolderWatcherManager FolderWatcherManager { get; }
        IMediaNetwork MediaNetwork { get; }
        ITopologyNetwork TopologyNetwork { get; }
        IWatchableUnordered<ITopologyRoom> TopologyRooms { get; }

        /// <summary>
        /// Serves the app's forms with the given style sheet and modules; returns the app's URL.
        /// </summary>
        string RegisterXapp(IXappForms aXapp, string aStyleSheet, params IXappFormsModule[] aModules);

        /// <summary>
        /// Records the event under the app's id as a prefix ("played" from app "my.app" is "my.app.played").
        /// </summary>
        void Track(string aId, IDictionary<string, string> aData);
    }
}
