/*
 * A menu tile for one media preset. The constructor passes the preset's title and quality to the
 * base tile, then adds a hidden playing label and a hidden spinner container. Their visibility is
 * bound to the Playing and Buffering values of a state object created from the preset. A click
 * calls Play on the preset. Dispose takes down the dispose handler first, then the two bindings
 * and the state, and finally the base tile.
 */
using System;
using CyreTro.Os.App;
using Peldevio.KazooLib.Lib;
using Peldevio.KazooLib.Views.PresetView;
using Peldevio.KazooLib.Views.MediaView;
using Peldevio.KazooLib.Widgets;

namespace Peldevio.KazooLib.Views.ContentItemView
{
    public class ContentItemMenuTileViewPreset : ContentItemMenuTileView
    {
        /// <summary>
        /// Both binding callbacks run their UI updates through this handler's WhenNotDisposed.
        /// Dispose disposes it before anything else.
        /// </summary>
        private readonly DisposeHandler iDisposeHandler;
        /// <summary>
        /// Kept only so a click can call Play on it.
        /// </summary>
        private IMediaPreset iMediaPreset;
        /// <summary>
        /// Created by this tile from the preset and disposed in Dispose, so the tile owns its
        /// lifetime.
        /// </summary>
        private IMediaPresetState iMediaPresetState;
        private Binding<bool> iPlayingBinding;
        private Binding<bool> iBufferingBinding;
        private ILabelControl iPlaying;
        private IContainerControl iLoaderContainer;

        /// <summary>
        /// Shows the preset's image (aIcon, when showIcon and not empty) with its title and quality;
        /// a playing mark and a spinner follow the preset's state. showBanner and useEllipsis only
        /// add the tile classes that style the text as a banner or let it wrap.
        /// </summary>
        public ContentItemMenuTileViewPreset(AppTab aAppTab, string aCssClass, string aIcon, ITopologyNetwork aNetwork, IMediaPreset aMediaPreset, bool showBanner, bool useEllipsis, bool showIcon)
            : base(aAppTab.TabHandler, aCssClass, aIcon, Helper.GetPresetTitle(aNetwork, aMediaPreset), Helper.GetPresetQuality(aNetwork.TagManager, aMediaPreset.Metadata), false, showIcon && !string.IsNullOrEmpty(aIcon), true)
        {
            // These two flags only add CSS classes. Neither one changes the controls that are
            // built below.
            if (showBanner)
            {
                Container.AddClass("view-menu-tile-banner");
            }
            if (!useEllipsis)
            {
                Container.AddClass("view-menu-tile-wrap");
            }
            iDisposeHandler = new DisposeHandler();
            iMediaPreset = aMediaPreset;
            // Each tile gets its own state object. The bindings below read Playing and Buffering
            // from it.
            iMediaPresetState = aMediaPreset.CreateState();

            // The label has no text. The icon-Play class alone shows the playing mark, and it
            // starts hidden until the Playing binding says otherwise.
            iPlaying = aAppTab.TabHandler.Handler.CreateLabel(string.Empty).WithClass("icon-Play view-menu-tile-playing");
            iPlaying.Visible = false;
            Container.Add(iPlaying);
            iLoaderContainer = aAppTab.TabHandler.Handler.CreateContainer().WithClass("view-menu-tile-loader");
            // The spinner sits inside its own container. Buffering toggles the container, not the
            // spinner.
            iLoaderContainer.Add(new SpinnerWidget(aAppTab.TabHandler, "spinner-sm", false));
            iLoaderContainer.Visible = false;
            Container.Add(iLoaderContainer);

            // Both controls already exist and are in Container, so the bindings' first values can
            // set their visibility.
            iPlayingBinding = new Binding<bool>(iMediaPresetState.Playing, aPlaying => iDisposeHandler.WhenNotDisposed(() => iPlaying.Visible = aPlaying));
            iBufferingBinding = new Binding<bool>(iMediaPresetState.Buffering, aBuffering => iDisposeHandler.WhenNotDisposed(() => iLoaderContainer.Visible = aBuffering));
            Clicked += OnPlayClicked;
        }

        public override void Dispose()
        {
            // Disposed first, so any Playing or Buffering callback that arrives during teardown
            // goes through WhenNotDisposed on an already disposed handler.
            iDisposeHandler.Dispose();

            // Each binding is set to null after disposal, so a second call skips it.
            if (iPlayingBinding != null)
            {
                iPlayingBinding.Dispose();
                iPlayingBinding = null;
            }

            if (iBufferingBinding != null)
            {
                iBufferingBinding.Dispose();
                iBufferingBinding = null;
            }

            // Only after both bindings that read from it are gone.
            iMediaPresetState.Dispose();

            base.Dispose();
        }

        private void OnPlayClicked(object s, System.EventArgs e)
        {
            iMediaPreset.Play();
        }

    }
}
