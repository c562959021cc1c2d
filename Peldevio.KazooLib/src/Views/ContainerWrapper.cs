/*
 * Base for controls that wrap a container. Each IBasicControl member forwards to the protected
 * iContainer. A subclass may use the parameterless constructor and assign iContainer later, as
 * ArtistView does. Dispose disposes the container and is virtual, so subclasses can add their own
 * clean-up and call the base.
 */
using ohApp = CyreTro.Os.App;

namespace Peldevio.KazooLib.Views
{
    public class ContainerWrapper<C> : ohApp.IBasicControl where C : ohApp.IContainerControl
	{
        protected C iContainer;

        /// <summary>
        /// This leaves iContainer at its default, so the members below work only after a subclass
        /// assigns it.
        /// </summary>
        public ContainerWrapper()
        {
        }

        public ContainerWrapper(C aContainer)
        {
            iContainer = aContainer;
        }

        public string Id
        {
            get { return iContainer.Id; }
        }

        public void AddClass(params string[] aClasses)
        {
            iContainer.AddClass(aClasses);
        }

        public bool Disabled
        {
            get { return iContainer.Disabled; }
            set { iContainer.Disabled = value; }
        }

        public uint FadeIn
        {
            get { return iContainer.FadeIn; }
            set { iContainer.FadeIn = value; }
        }

        public uint FadeOut
        {
            get { return iContainer.FadeOut; }
            set { iContainer.FadeOut = value; }
        }

        public void RemoveClass(params string[] aClasses)
        {
            iContainer.RemoveClass(aClasses);
        }

        public bool Visible
        {
            get { return iContainer.Visible; }
            set { iContainer.Visible = value; }
        }

        /// <summary>
        /// Overrides should call this, or the wrapped container is never disposed.
        /// </summary>
        public virtual void Dispose()
        {
            iContainer.Dispose();
        }
    }
}
