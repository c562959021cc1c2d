/*
 * Abstract base for views wrapping a JDynamicList. It keeps a scroll position that survives iList
 * or its scroller being absent, and forwards scroll changes to a callback supplied at
 * construction. Subclasses report changes through RaiseScrollPositionChanged.
 */
using System;
using CyreTro.Org;
using CyreTro.Os.App;
using Peldevio.KazooLib.Lib;

namespace Peldevio.KazooLib.Views.MediaView.ContentView
{
    public abstract class DynamicView<K, V, C> : ContainerWrapper<C>
        where C : IContainerControl
    {
        protected JDynamicList<K, V> iList;
        /// <summary>
        /// Cached value; the setter pushes it to the scroller only when both the list and its
        /// scroller exist.
        /// </summary>
        protected int iScrollPosition;

        private event EventHandler<ScrollerEventArgs> iScrollPositionChanged;
        public DynamicView(Action<int> aScrollPositionChanged)
        {
            // Unwraps the event args so the callback receives only the integer position.
            iScrollPositionChanged += (_, e) => aScrollPositionChanged(e.Position);
        }
        
        public int ScrollPosition
        {
            get
            {
                return iScrollPosition;
            }

            set
            {
                iScrollPosition = value;

                if(iList != null && iList.Scroller != null)
                {
                    iList.Scroller.Position = iScrollPosition;
                }
            }
        }

        protected void RaiseScrollPositionChanged(ScrollerEventArgs aArgs)
        {
            if (iScrollPositionChanged != null)
            {
                iScrollPositionChanged(this, aArgs);
            }
        }

        /// <summary>
        /// Does nothing by default; subclasses override it to capture their position before hiding.
        /// </summary>
        public virtual void PreserveScrollPositionBeforeHide(){}
    }
}
