/*
 * Binds to a snapshot provider and renders every item as a tile in a scrolling column layout, or
 * shows a message when there is nothing to render. The constructor attaches a DataBindingWidget
 * that delivers each snapshot to SetDataProvider. SetDataProvider cancels the previous read's
 * token, disposes the old scroller, then either builds a new list and reads all items or shows one
 * of two messages, and finally invokes the data-changed callback. iScrollPosition holds the wanted
 * offset across reloads and hides. It is reapplied whenever a scroller is created or data arrives,
 * and the live position is reported when scrolling starts.
 */
using CyreTro.Os.App;
using CyreTro.Org;
using System;
using System.Threading;
using Peldevio.KazooLib.Lib;
using Peldevio.KazooLib.Views.ContentView;
using Peldevio.KazooLib.Widgets;

namespace Peldevio.KazooLib.Views.MediaView.ContentView
{
    public class ViewColumnLayout<T> : ContainerWrapper<IContainerControl>, IView
    {
        private JColumnLayout iList;
        private TabHandlers iHandlers;
        private NoDataWidget iNoDataWidget;
        private JScroller iScroller;
        private ISnapshotProvider<T> iContentData;
        private Func<T, IControl> iTileControl;
        private string iNoDataText;
        private string iNotAvailableText;
        private AppTab iAppTab;
        /// <summary>
        /// Replaced for every snapshot so a read still delivering fragments for an older snapshot
        /// can be signalled to stop.
        /// </summary>
        private CancellationTokenSource iCancellationTokenSource;
        /// <summary>
        /// Desired offset, applied after each fragment and when a scroller is built; stored even
        /// while no scroller exists.
        /// </summary>
        private int iScrollPosition;
        private Action iDataChanged;
        private Action<int> iScrollPositionChanged;
        private DataBindingWidget<T> iDataBindingWidget;

        public ViewColumnLayout(AppTab aAppTab, ISnapshotProvider<T> aContentData, Func<T, IControl> aTileControl, string aNoDataText, string aNotAvailableText, Action aDataChanged, int aScrollPosition, Action<int> aScrollPositionChanged)
        {
            iAppTab = aAppTab;
            iHandlers = iAppTab.TabHandler;

            iContentData = aContentData;
            iTileControl = aTileControl;
            iDataChanged = aDataChanged;
            iContainer = iHandlers.HandlerOhJ
                                  .CreateContainer()
                                  .WithClass("full-height view-common");
            iNoDataText = aNoDataText;
            iNotAvailableText = aNotAvailableText;

            iDataBindingWidget = new DataBindingWidget<T>(aAppTab, true);
            iContainer.Add(iDataBindingWidget);
            // From here SetDataProvider is the single entry point for new data from iContentData.
            iDataBindingWidget.Bind(iContentData, SetDataProvider);

            iScrollPosition = aScrollPosition;
            iScrollPositionChanged = aScrollPositionChanged;
        }

        public void Refresh()
        {
            // Reapplies the stored offset, for example the one captured by
            // PreserveScrollPositionBeforeHide before the view was hidden.
            ScrollPosition = iScrollPosition;
        }

        private void SetDataProvider(IWatchableSnapshot<T> aWatchableSnapshot)
        {
            // The token of the previous Read is cancelled before a new source is made, so
            // fragments from the old snapshot are told to stop.
            if (iCancellationTokenSource != null)
            {
                iCancellationTokenSource.Cancel();
            }

            iCancellationTokenSource = new CancellationTokenSource();

            // Destroy list if it exists
            if (iScroller != null)
            {
                // The previous scroller, which holds the previous list, is disposed before any new
                // content is built.
                iScroller.Dispose();
            }

            if (aWatchableSnapshot != null)
            {
                // Three outcomes: Total above zero builds the list, Total zero shows iNoDataText,
                // and a null snapshot shows iNotAvailableText; for DiscView these are "No disc
                // found" and "Disc not available".
                if (aWatchableSnapshot.Total > 0)
                {
                    HideNoData();
                    CreateListControl(aWatchableSnapshot);
                }
                else
                {
                    ShowNoData(iNoDataText);
                }
            }
            else
            {
                ShowNoData(iNotAvailableText);
            }

            // Runs after every snapshot, whichever branch was taken.
            iDataChanged();
        }

        private void ShowNoData(string aMessage)
        {
            // Removing any existing message first keeps at most one NoDataWidget in the container.
            HideNoData();
            iNoDataWidget = new NoDataWidget(iHandlers, aMessage);
            iContainer.Add(iNoDataWidget);
        }

        public void HideNoData()
        {
            if (iNoDataWidget != null)
            {
                iNoDataWidget.Dispose();
                iNoDataWidget = null;
            }
        }

        private void CreateListControl(IWatchableSnapshot<T> aValue)
        {
            // Create
            iScroller = iHandlers.HandlerOhJ.CreateScroller(new JScrollerOptions());


            iList = iHandlers.HandlerOhJ
                .CreateColumnLayout(new JColumnLayoutOptions
                {
                    ColWidth = 220,
                    Margin = 25
                })
                .WithClass("full-height full-width");

            // Requests the whole range from 0 to Total at once. Each fragment appends its tiles,
            // refreshes the scroller and restores iScrollPosition so the offset holds as content
            // grows.
            aValue.Read(0, aValue.Total, iCancellationTokenSource.Token, fragment =>
                                                                             {
                                                                                 foreach (var data in fragment.Data)
                                                                                 {
                                                                                     iList.Add(iTileControl(data));
                                                                                 }
                                                                                 iScroller.Refresh();
                                                                                 iScroller.Position = iScrollPosition;
                                                                                 iList.RefreshUI(true);
                                                                             });
            iScroller.Add(iList);
            iContainer.Add(iScroller);
            iScroller.Refresh();
            iScroller.Position = iScrollPosition;
            // Reports the position at the moment scrolling starts; DiscView persists it only while
            // visible.
            iScroller.ScrollStart += (s, e) =>
            {
                iScrollPositionChanged(iScroller.Position);
            };
        }

        public void PreserveScrollPositionBeforeHide()
        {
            iScrollPosition = ScrollPosition;
        }

        public int ScrollPosition
        {
            get
            {
                // With no scroller the position reads as 0, so preserving before any list exists
                // stores 0.
                if (iScroller == null)
                    return 0;
                return iScroller.Position;
            }
            set
            {
                // The value is kept even without a scroller so the next CreateListControl applies
                // it.
                iScrollPosition = value;
                if (iScroller != null)
                    iScroller.Position = value;
            }
        }
        
		public override void Dispose()
		{
			base.Dispose();
			
			// Cancelling the pending read signals it to stop before the container is disposed
			// below.
			if (iCancellationTokenSource != null)
			{
				iCancellationTokenSource.Cancel();
				iCancellationTokenSource = null;
			}
			
			iContainer.Dispose();
		}

    }
}
