/*
 * Wraps a container that can show a large spinner until data arrives from a snapshot provider. It
 * then hands each snapshot to a caller-supplied action. Bind stores the action and registers
 * CheckForErrors as the provider's callback. Each callback first tries to remove the spinner and
 * then forwards the snapshot. Spinner removal goes through a DisposeHandler, and iLoader is nulled
 * after the first removal, so later callbacks find nothing to remove.
 */
using System;
using CyreTro.Os.App;
using CyreTro.Os.Platform;
using CyreTro.Org;
using Peldevio.KazooLib.Lib;
using Peldevio.KazooLib.Views;

namespace Peldevio.KazooLib.Widgets
{
    public class DataBindingWidget<T> : IControl
    {
        private const int MIN_WAIT_RETRY_TIMER = 1500;

        AppTab iAppTab;
        Action<IWatchableSnapshot<T>> iAction;

        private IContainerControl iContainer;
        private IContainerControl iErrorContainer;
        

        private SpinnerWidget iLoader;

        private readonly DisposeHandler iDisposeHandler;

        /// <summary>
        /// The spinner is added only when aHasInitSpinner is true; otherwise the container starts
        /// empty.
        /// </summary>
        public DataBindingWidget(AppTab aAppTab, bool aHasInitSpinner)
        {
            this.iAppTab = aAppTab;
            this.iContainer = aAppTab.TabHandler.Handler.CreateContainer();
            this.iDisposeHandler = new DisposeHandler();
            if (aHasInitSpinner)
            {
                this.ShowSpinner();
            }
        }

        #region Public Functions

        /// <summary>
        /// The action is stored before registering with the provider, so a callback made during
        /// registration already finds it. A later Bind replaces the action that every callback
        /// uses.
        /// </summary>
        public void Bind(Views.ContentView.ISnapshotProvider<T> aContentData, Action<IWatchableSnapshot<T>> aAction)
        {
            this.iAction = aAction;
            aContentData.Bind(CheckForErrors);
        }

        #endregion Public Functions

        #region public Properties
        public string Id 
        { 
            get
            {
                return this.iContainer.Id;
            }
        }
        #endregion Public Properties
        #region Loading Bar

        void ShowSpinner() 
        {
            this.iLoader = new SpinnerWidget(this.iAppTab.TabHandler, "spinner-lg", true);
            this.iContainer.Add(this.iLoader);
        }

        /// <summary>
        /// The removal runs through iDisposeHandler.WhenNotDisposed, and iLoader is set to null, so
        /// a second call does nothing.
        /// </summary>
        void HideSpinner() 
        {
            iDisposeHandler.WhenNotDisposed(() =>
            {
                if (this.iLoader != null)
                {
                    this.iLoader.Visible = false;
                    this.iContainer.FindAndRemoveChild(this.iLoader);
                    this.iLoader = null;
                }
            });
        }
        
        #endregion Loading Bar

        #region Error Label

        void HideError()
        {
            if (this.iErrorContainer != null)
            {
                this.HideSpinner();
                this.iErrorContainer.Visible = false;
                this.iContainer.FindAndRemoveChild(this.iErrorContainer);
                this.iErrorContainer = null;
            }
        }

        #endregion Error Label

        #region Data Binding
        /// <summary>
        /// Each snapshot first removes any spinner, then goes to the action stored by Bind.
        /// </summary>
        void CheckForErrors(IWatchableSnapshot<T> aWatchableSnapshot)
        {
            this.HideSpinner();
            this.iAction(aWatchableSnapshot);
        }

        #endregion Data Binding

        #region Dispose Methods

        /// <summary>
        /// The container is disposed first, and then the dispose handler that guards HideSpinner.
        /// </summary>
        public void Dispose()
        {
            iContainer.Dispose();
            this.iDisposeHandler.Dispose();
        }

        #endregion Dispose Methods
    }
}
