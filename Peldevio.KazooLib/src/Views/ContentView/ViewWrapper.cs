/*
 * Base for views that wrap another IView: every member forwards straight to iView, with Dispose
 * left virtual for subclasses to extend.
 */
using CyreTro.Org;
using CyreTro.Os.App;
using Peldevio.KazooLib.Lib;

namespace Peldevio.KazooLib.Views.ContentView
{
    public abstract class ViewWrapper<T> : IView where T : IView
    {
        protected T iView;

        /// <summary>
        /// Leaves iView null, so a subclass using this constructor must assign iView before any
        /// forwarded member is called.
        /// </summary>
        public ViewWrapper() {}

        public ViewWrapper(T aView)
        {
            iView = aView;
        }

        public void Refresh()
        {
            iView.Refresh();
        }

        // scrollyness
        public int ScrollPosition { get { return iView.ScrollPosition; } set { iView.ScrollPosition = value; } }
        public void PreserveScrollPositionBeforeHide() { iView.PreserveScrollPositionBeforeHide(); }
        // end scrollyness

        public void AddClass(params string[] aClasses) { iView.AddClass(aClasses); }

        public bool Disabled { get { return iView.Disabled; } set { iView.Disabled = value; } }

        public uint FadeIn { get { return iView.FadeIn; } set { iView.FadeIn = value; } }
        public uint FadeOut { get { return iView.FadeOut; } set { iView.FadeOut = value; } }

        public void RemoveClass(params string[] aClasses) { iView.RemoveClass(aClasses); }

        public bool Visible { get { return iView.Visible; } set { iView.Visible = value; } }

        public string Id { get { return iView.Id; } }
        /// <summary>
        /// An override that does not call this leaves the wrapped view undisposed.
        /// </summary>
        public virtual void Dispose() { iView.Dispose(); }

    }
}
