/*
 * Creates a fixed row of skip back, play and skip forward buttons once. A TransportBinding then
 * drives them for whichever room SetRoom supplies. The buttons carry only CSS icon classes and no
 * text. The binding is built right after the buttons exist and lives as long as the widget.
 */
#region Using Directives

using System;

using Peldevio.KazooLib.Lib;

using CyreTro.Os.App;
using CyreTro.Org;

#endregion

namespace Peldevio.KazooLib.Widgets
{
    /// <summary>
    /// Purpose of this view is create skip and play/pause buttons static and bind values when
    /// current room has a valid transport
    /// </summary>
    class TransportControlsWidget : IControl, IControlBinding, IDisposable
    {
        private AppTab iAppTab;
        private IContainerControl iContainer;

        private JButton iSkipBackBtn;
        private JButton iSkipForwardBtn;
        private JButton iPlayBtn;
        /// <summary>
        /// Created once in the constructor, so SetRoom can be called at any time after
        /// construction.
        /// </summary>
        IControlBinding iTransportBinding;

        public TransportControlsWidget(AppTab aAppTab)
        {
            iAppTab = aAppTab;

            CreateControls();
            CreateBindings();
        }

        public void SetRoom(IRoomController aCurrentRoom)
        {
            iTransportBinding.SetRoom(aCurrentRoom);
        }

        #region Create Controls

        private void CreateControls()
        {
            iContainer = iAppTab.TabHandler.Handler.CreateContainer().WithClass("right");

            iSkipBackBtn = iAppTab.TabHandler.HandlerOhJ.CreateButton(string.Empty)
                .WithClass("common-link icon-Rewind header-widget-icon-transport");
            // The play button starts with the icon-Stop class.
            iPlayBtn = iAppTab.TabHandler.HandlerOhJ.CreateButton(string.Empty)
                .WithClass("common-link icon-Stop header-widget-icon-transport");
            iSkipForwardBtn = iAppTab.TabHandler.HandlerOhJ.CreateButton(string.Empty)
                .WithClass("common-link icon-Fast-Forward header-widget-icon-transport");

            // Buttons are added in the order back, play, forward.
            iContainer.Add(iSkipBackBtn);
            iContainer.Add(iPlayBtn);
            iContainer.Add(iSkipForwardBtn);
        }

        private void CreateBindings()
        {
            // The arguments go forward, back, play, which differs from the order the buttons were
            // created and added.
            iTransportBinding = new TransportBinding(iSkipForwardBtn, iSkipBackBtn, iPlayBtn);
        }


        #endregion

        #region IControl Implementation

        public string Id
        {
            get { return iContainer.Id; }
        }

        public IContainerControl Container
        {
            get { return iContainer; }
        }

        public void Dispose()
        {
            // The binding is disposed before the container that holds its buttons.
            iTransportBinding.Dispose();
            iContainer.Dispose();
        }

        #endregion
    }
}
