/*
 * Renders a clickable now-playing header that shows artwork, title, subtitle, a progress bar, a
 * sending icon and a time label for the current room. CreateControls builds the layout along with
 * the sending and time bindings. CreateBindings then wires the artwork, progress and info
 * bindings. InfoBinding receives this widget as its IInfoControl, so its text reaches the labels
 * through Title and Subtitle1. SetRoom hands the same room to all five bindings and disables the
 * header when the room is null. Clicking raises NowPlayingClicked.
 */
using System;

using CyreTro.Os.App;
using CyreTro.Av;

using Peldevio.KazooLib.Lib;
using static Peldevio.KazooLib.Lib.InfoBinding;
using CyreTro.Os.Av;
using CyreTro.Org;
using CyreTro.Runner.Framework;

using IControl = CyreTro.Os.App.IControl;

namespace Peldevio.KazooLib.Widgets
{
    class NowPlayingHeaderWidget : IControl, IInfoControl
    {
        /// <summary>
        /// Requested artwork size, passed to ArtworkBinding together with the default small album
        /// image.
        /// </summary>
        private const uint kImageSize = 38;

        private readonly AppTab iAppTab;
        private readonly TabHandlers iHandlers;

        private JButtonContainer iContainer;
        private IContainerControl iArtworkContainer;
        private IControlBinding iArtworkBinding;
        private IControlBinding iProgressBinding;
        private IControlBinding iInfoBinding;
        private JProgress iProgress;
        private IObservableImageControl iArtwork;
        private ILabelControl iLabelHeading;
        private ILabelControl iLabelSubHeading;

        public event EventHandler<EventArgs> NowPlayingClicked;

        private SendingBinding iSendingBinding;
        private TimeSingleBinding iTimeBinding;

        public NowPlayingHeaderWidget(AppTab aAppTab)
        {
            iAppTab = aAppTab;
            iHandlers = aAppTab.TabHandler;

            CreateControls();
            CreateBindings();
        }

        /// <summary>
        /// The container starts disabled in CreateControls and is enabled only when a non-null room
        /// arrives. Passing null again disables it.
        /// </summary>
        public void SetRoom(IRoomController aCurrentRoom)
        {
            iContainer.Disabled = aCurrentRoom == null;
            iArtworkBinding.SetRoom(aCurrentRoom);
            iProgressBinding.SetRoom(aCurrentRoom);
            iInfoBinding.SetRoom(aCurrentRoom);
            iSendingBinding.SetRoom(aCurrentRoom);
            iTimeBinding.SetRoom(aCurrentRoom);
        }

        private void CreateControls()
        {
            iContainer = iHandlers.HandlerOhJ.CreateButtonContainer().WithClass("header-nowplaying-container");
            iContainer.Disabled = true;

            // The border layout reserves a fixed left column for the artwork and a narrow right
            // column. Init runs only after the layout has been added to the container.
            var header = iHandlers.HandlerOhJ.CreateBorderLayout(new JBorderLayoutOptions(){ LeftWidth = "45px", RightWidth = "10px" }).WithClass("header-widget-container");

            //artwork
            iArtworkContainer = iHandlers.Handler.CreateContainer().WithClass("header-nowplaying-artwork");
            iArtwork = iHandlers.HandlerOhJ.CreateImage(Config.kDefaultSmallAlbumImage);
            // On a failed load the image switches once to the error image. Because the error URI
            // is excluded, a failing error image is not reassigned again. An empty URI is neither
            // logged nor replaced.
            iArtwork.Error += (s, e) =>
            {
                if (iArtwork.Uri != Config.kDefaultSmallErrorImage && !String.IsNullOrEmpty(iArtwork.Uri))
                {
                    UserLog.Instance.Write("Now Playing failed artwork request: " + iArtwork.Uri);
                    iArtwork.Uri = Config.kDefaultSmallErrorImage;
                }
            };
            iArtworkContainer.Add(iArtwork);
            header.Left.Add(iArtworkContainer);

            //middle content
            var content = iHandlers.Handler.CreateContainer().WithClass("header-nowplaying-content");

            //heading
            iLabelHeading = iHandlers.Handler.CreateLabel("").WithClass("header-nowplaying-title common-text-strong common-text ellipsis");
            content.Add(iLabelHeading);

            //subheading and play info
            var nowplaying_content = iHandlers.HandlerOhJ.CreateTable(1, 2).WithClass("header-nowplaying-table");
            var subheading = iHandlers.HandlerOhJ.CreateTable(1, 1).WithClass("header-nowplaying-subtable");
            iLabelSubHeading = iHandlers.Handler.CreateLabel(string.Empty).WithClass("header-nowplaying-subtitle common-text ellipsis");
            subheading.Cells[0][0].Add(iLabelSubHeading);
            nowplaying_content.Cells[0][0].Add(subheading);
            var nowplaying_spacer = iHandlers.Handler.CreateLabel(string.Empty).WithClass("common-text header-nowplaying-subtitle");
            nowplaying_content.Cells[0][1].Add(nowplaying_spacer);
            content.Add(nowplaying_content);

            //progress bar
            iProgress = iHandlers.HandlerOhJ.CreateProgress(new JProgressOptions { MaxValue = 100, Value = 0, Circular = false }).WithClass("header-nowplaying-progress");
            content.Add(iProgress);

            header.Middle.Add(content);

            iContainer.Vclick += (s, e) =>
            {
                // The event is raised only when there are subscribers, with this widget as sender.
                if (NowPlayingClicked != null)
                {
                    NowPlayingClicked(this, new EventArgs());
                }
            };

            // The icon starts hidden and is handed to SendingBinding.
            var iconContainer = iHandlers.HandlerOhJ.CreateContainer().WithClass("icon-Senders header-widget-icon-zone common-text-active");
            iconContainer.Visible = false;
            iSendingBinding = new SendingBinding(iconContainer);
            iTimeBinding = new TimeSingleBinding(nowplaying_spacer);

            header.Middle.Add(iconContainer);

            iContainer.Add(header);
            header.Init();
        }

        /// <summary>
        /// Runs after CreateControls because each binding takes controls built there.
        /// </summary>
        private void CreateBindings()
        {
            iProgressBinding = new ProgressBinding(iProgress, true);
            iArtworkBinding = new ArtworkBinding(iAppTab, iArtwork, Config.kDefaultSmallAlbumImage, kImageSize);
            iInfoBinding = new InfoBinding(iAppTab, this);
        }

        public string Title
        {
            // Null becomes an empty string, so the label never receives null.
            set { iLabelHeading.Text = String.IsNullOrEmpty(value) ? string.Empty : value; }
        }

        public string Subtitle1
        {
            // Applies the same null-to-empty rule to the subheading label.
            set { iLabelSubHeading.Text = String.IsNullOrEmpty(value) ? string.Empty : value; }
        }

        public string Subtitle2
        {
            set
            {
            }
        }

        public string Quality
        {
            set
            {
            }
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
        /// All bindings are disposed before the container that holds their controls.
        /// </summary>
        public void Dispose()
        {
            iTimeBinding.Dispose();
            iProgressBinding.Dispose();
            iArtworkBinding.Dispose();
            iInfoBinding.Dispose();
            iSendingBinding.Dispose();
            iContainer.Dispose();
        }

        public IMediaMetadata Metadata
        {
            set { }
        }
    }
}
