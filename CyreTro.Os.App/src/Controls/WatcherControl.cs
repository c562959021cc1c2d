namespace CyreTro.Os.App
{
    /// <summary>
    /// A control built from a watchable's value: Open creates it from the current value and each
    /// later value updates it. The control's id is this control's id.
    /// </summary>
    public abstract class WatcherControl<T> : IControl, IWatcher<T>
    {
        private readonly IWatchable<T> iWatchable;
        private IControl iControl;

        protected WatcherControl(IWatchable<T> aWatchable)
        {
            iWatchable = aWatchable;
        }

        protected void Open()
        {
            iWatchable.AddWatcher(this);
        }

        protected abstract IControl CreateControl(T aValue);
        protected abstract void UpdateControl(T aValue, T aPrevious);

        public string Id
        {
            get { return iControl.Id; }
        }

        public void ItemOpen(string aId, T aValue)
        {
            iControl = CreateControl(aValue);
        }

        public void ItemUpdate(string aId, T aValue, T aPrevious)
        {
            UpdateControl(aValue, aPrevious);
        }

        public void ItemClose(string aId, T aValue)
        {
        }

        public void Dispose()
        {
            iWatchable.RemoveWatcher(this);
            iControl.Dispose();
        }
    }
}
