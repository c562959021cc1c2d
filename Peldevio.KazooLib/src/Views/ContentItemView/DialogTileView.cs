/*
 * Abstract tile that shows an artwork image with a title and a subtitle label inside a "view-tile"
 * container, and opens the content browser on its media datum when clicked. The constructor stores
 * the tab, room watchable and parent tag, then builds the controls. Subclasses fill in iMediaDatum
 * and the label text through SetContent. The click handler reads iMediaDatum at click time, so it
 * navigates to whatever SetContent last assigned, or passes null if SetContent has not run yet.
 */
using System;
using CyreTro.Os.App;
using CyreTro.Org;
using CyreTro.Runner.Framework;
using Peldevio.KazooLib.Lib;
using Peldevio.KazooLib.Views.ControlProviders;

namespace Peldevio.KazooLib.Views.ContentItemView
{
	public abstract class DialogTileView : IMediaDatumContentControl
	{
		private IContainerControl iContainer;
		protected const uint kImageSize = 200;
		protected IObservableImageControl iArtworkImage;
		protected ILabelControl iTitleLabel;
		protected ILabelControl iSubtitleLabel;

		protected IMediaDatum iMediaDatum;
		protected AppTab iAppTab;
		protected IVisualControl iVisual;
		protected IWatchable<IRoomController> iWatchableCurrentRoom;
		protected ITag iParentTag;

		public DialogTileView(AppTab aAppTab, 
			IContentBrowser aBrowser, 
			IWatchable<IRoomController> aWatchableCurrentRoom, 
			ITag aParentTag)   
		{
			iAppTab = aAppTab;
			iWatchableCurrentRoom = aWatchableCurrentRoom;
			iParentTag = aParentTag;
			// Runs after the fields are assigned because CreateControls uses
			// iAppTab.ImageScheduler, and the click handler captures iParentTag.
			CreateControls(aAppTab.TabHandler, aBrowser);
		}

		private void CreateControls(TabHandlers aHandlers, IContentBrowser aContentBrowser)
		{
			iVisual = aHandlers.HandlerOhJ.CreateVisual();
			iContainer = aHandlers.HandlerOhJ.CreateContainer().WithClass("view-tile");

			IContainerControl artworkContainer = aHandlers.Handler.CreateContainer();
			iArtworkImage = iAppTab.ImageScheduler.CreateImage(Config.kDefaultAlbumImage).WithClass("view-tile-preview");
			iArtworkImage.Error += (_, __) =>
			{
				// If the error image itself fails, Uri already equals kDefaultErrorImage, so this
				// check stops a repeating error loop. An empty or null Uri is not logged or
				// replaced.
				if (iArtworkImage.Uri != Config.kDefaultErrorImage && !string.IsNullOrEmpty(iArtworkImage.Uri))
				{
					UserLog.Instance.Write("Album tile view failed artwork request: " + iArtworkImage.Uri);
					iArtworkImage.Uri = Config.kDefaultErrorImage;
				}
			};										
			artworkContainer.Add(iArtworkImage);
			iContainer.Add(artworkContainer);

			iTitleLabel = aHandlers.HandlerOhJ.CreateVisualLabel(iVisual).WithClass("ellipsis view-tile-title common-text");
			iContainer.Add(iTitleLabel);

			iSubtitleLabel = aHandlers.HandlerOhJ.CreateVisualLabel(iVisual).WithClass("ellipsis view-tile-subtitle common-text");
			iContainer.Add(iSubtitleLabel);	

			((JContainer)iContainer).Vclick += (_, __) => aContentBrowser.NavigateToMedia(iMediaDatum, iParentTag, 0);	
		}

		public abstract void SetContent(IMediaDatum aData);
		#region IMediaDatumControl implementation

		public string Id 
		{
			get 
			{ 
				return iContainer.Id;
			}
		}

		/// <summary>
		/// Disposes the container first and then the visual that the labels were created from.
		/// </summary>
		public void Dispose ()
		{
			iContainer.Dispose ();
			iVisual.Dispose ();
		}

		#endregion
	}
}
