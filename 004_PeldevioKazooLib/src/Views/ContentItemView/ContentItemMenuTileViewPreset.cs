using System;
using CyreTro.Os.App;
using Peldevio.KazooLib.Lib;
using Peldevio.KazooLib.Views.PresetView;
using Peldevio.KazooLib.Views.MediaView;
using Peldevio.KazooLib.Widgets;

namespace Peldevio.KazooLib.Views.ContentItemView
{
    /// <summary>
    /// Tile for one saved radio preset; tracks whether that preset is playing or buffering and
    /// starts playback when its play control is clicked.
    /// </summary>
    public class ContentItemMenuTileViewPreset : ContentItemMenuTileView
    {
        private readonly DisposeHandler iDisposeHandler;
        private IMediaPreset iMediaPreset;
        private IMediaPresetState iMediaPresetState;
        private Binding<bool> iPlayingBinding;
        private Binding<bool> iBufferingBinding;
        private ILabelControl iPlaying;
        private IContainerControl iLoaderContainer;

        public override void Dispose()
        {
            // The dispose handler goes first, then each binding, then the preset state, then the
            // base tile, so no watcher callback lands on a half-torn-down tile.
            iDisposeHandler.Dispose();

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

            // Unlike the bindings this has no null check, so it must already be set by the time
            // the tile is disposed.
            iMediaPresetState.Dispose();

            base.Dispose();
        }

        private void OnPlayClicked(object s, System.EventArgs e)
        {
            iMediaPreset.Play();
        }

    }
}
