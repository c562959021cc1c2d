/*
 * Builds the view shown in one pane of a split view for a media item.
 */
using System.Threading;

using CyreTro.Os.App;

namespace Peldevio.KazooLib.Lib
{
    public interface ISplitViewContent
    {
        /// <summary>
        /// Takes the item, its endpoint session, the browser and the parent tag to build from, a
        /// key for its settings, a token to cancel, a callback for showing metadata, a reset flag
        /// and the text to show when there is no data.
        /// </summary>
        ViewHolder CreateView(
            IMediaDatum aMediaDatum,
            IMediaEndpointSession aSession,
            IContentBrowser aBrowser,
            ITag aParentTag,
            string aSettingsKey,
            CancellationToken aCancellationToken,
            System.Action<IMediaDatum> aShowMetadata,
            bool aResetView,
            string aNoDataText);
    }
}
