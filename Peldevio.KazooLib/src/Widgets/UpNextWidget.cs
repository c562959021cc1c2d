/*
 * Shows the next track's title in a clickable strip and skips to that track when clicked. SetRoom
 * drops the old bindings and, for a non-null room, binds HasInfoNext. While HasInfoNext is true, a
 * nested binding on InfoNext builds the strip text from the next track's metadata. Unbind disposes
 * the inner binding before the outer one.
 */
using System;

using CyreTro.Os.App;
using CyreTro.Av;

using Peldevio.KazooLib.Lib;
using static Peldevio.KazooLib.Lib.InfoBinding;

using CyreTro.Org;
using CyreTro.Os.Av;

namespace Peldevio.KazooLib.Widgets
{
    public class UpNextWidget : IControl
    {
        private JContainer iContainer;

        private readonly AppTab iAppTab;
        private readonly TabHandlers iHandlers;

        private IRoomController iCurrentRoom;

        private Binding<Boolean> iHasNextBinding;
        private Binding<IInfoMetadata> iNextInfoBinding;

        private ILabelControl iTitle;

        public UpNextWidget(AppTab aAppTab)
        {
            iAppTab = aAppTab;
            iHandlers = aAppTab.TabHandler;

            CreateControls();
            CreateEventHandlers();
        }

        /// <summary>
        /// A null room leaves the widget without bindings, keeping the title and visibility that
        /// were last set.
        /// </summary>
        public void SetRoom(IRoomController aCurrentRoom)
        {
            Unbind();
            iCurrentRoom = aCurrentRoom;
            if (aCurrentRoom != null)
            {
                CreateBindings();
            }
        }

        private void CreateControls()
        {
            iContainer = iHandlers.HandlerOhJ.CreateContainer().WithClass("upnext-widget text-left common-link ellipsis");
            iContainer.Add(iHandlers.HandlerOhJ.CreateIcon("icon-Fast-Forward"));

            iTitle = iHandlers.Handler.CreateLabel(string.Empty).WithClass("upnext-title-widget text-left");
            iContainer.Add(iTitle);
        }

        /// <summary>
        /// Requires iCurrentRoom to be non-null; SetRoom calls it only in that case.
        /// </summary>
        public void CreateBindings()
        {
            if (iHasNextBinding != null)
            {
                iHasNextBinding.Dispose();
                iHasNextBinding = null;
            }
            iHasNextBinding = new Binding<bool>(iCurrentRoom.Controller.HasInfoNext, (hasInfoNext) =>
                {
                    // Visibility follows HasInfoNext, and the previous InfoNext binding is dropped
                    // each time, so at most one exists.
                    iContainer.Visible = hasInfoNext;
                    if (iNextInfoBinding != null)
                    {
                        iNextInfoBinding.Dispose();
                        iNextInfoBinding = null;
                    }
                    if (hasInfoNext)
                    {
                        iNextInfoBinding = new Binding<IInfoMetadata>(iCurrentRoom.Controller.InfoNext, (nextInfo) =>
                        {
                            // When the metadata is null, the previous text stays.
                            if (nextInfo.Metadata != null)
                            {
                                // The text is the title, then " - " and the artist, falling back
                                // to the album artist. For example, title "Song" with only album
                                // artist "Band" gives "Song - Band", and an artist with no title
                                // gives " - Artist".
                                string title = string.Empty;
                                if (nextInfo.Metadata[iAppTab.Network.TagManager.Audio.Title] != null)
                                {
                                    title += nextInfo.Metadata[iAppTab.Network.TagManager.Audio.Title].Value;
                                }
                                if (nextInfo.Metadata[iAppTab.Network.TagManager.Audio.Artist] != null)
                                {
                                    title += " - " + nextInfo.Metadata[iAppTab.Network.TagManager.Audio.Artist].Value;
                                }
                                else if (nextInfo.Metadata[iAppTab.Network.TagManager.Audio.AlbumArtist] != null)
                                {
                                    title += " - " + nextInfo.Metadata[iAppTab.Network.TagManager.Audio.AlbumArtist].Value;
                                }
                                iTitle.Text = title;
                            }
                        });
                    }
                });
        }

        private void CreateEventHandlers()
        {
            // Next is called on whichever room is current when the click happens.
            iContainer.Vclick += (s, e) => iCurrentRoom.Controller.Next();
        }

        public string Id
        {
            get { return iContainer.Id; }
        }

        public IContainerControl Container
        {
            get { return iContainer; }
        }

        /// <summary>
        /// The nested InfoNext binding is disposed before the HasInfoNext binding that creates it.
        /// </summary>
        public void Unbind()
        {
            if (iNextInfoBinding != null)
            {
                iNextInfoBinding.Dispose();
                iNextInfoBinding = null;
            }
            if (iHasNextBinding != null)
            {
                iHasNextBinding.Dispose();
                iHasNextBinding = null;
            }
        }

        public void Dispose()
        {
            Unbind();
            iContainer.Dispose();
        }
    }
}
