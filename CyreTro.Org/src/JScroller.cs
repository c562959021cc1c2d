/*
 * Wraps a client-side scrolling widget and keeps a server copy of its scroll position and viewport
 * size. The constructor asks for an "ohjscroller" element and registers server handlers for
 * "scrollstart", "scrollend" and "resize". It also installs client script that posts scroll
 * positions back, and places a "content" container inside the scroller. Add, Insert, Move, Clear
 * and Remove act on that content container, while the Container* methods act on the scroller's own
 * children. Incoming messages update the stored position and size before any subscriber is called,
 * and Init and Refresh fire a window "vresize" event namespaced with this Id so the client
 * remeasures.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CyreTro.Os.App;

namespace CyreTro.Org
{
    public class JScroller : JContainerControl, IScroller
    {
        /// <summary>
        /// Last known scroll offset, written by Position and by any incoming message with a
        /// parseable "pos"; it starts at 0.
        /// </summary>
        private int iScrollPosition;
        private bool iScrollerDestroyed;
        private bool iScrollerDisabled;
        /// <summary>
        /// Viewport size as last reported by a "resize" message; both values stay 0 until one
        /// arrives.
        /// </summary>
        private int iHeight;
        private int iWidth;
        private JContainer iContent;

        internal JScroller(IModuleControl aModuleControl,
                           JModuleTabHandler aJModuleTabHandler,
                           JScrollerOptions aOptions
            )
            : base(ControlArgs.DataElement(aModuleControl, "div", "ohj", "ohjscroller",
                                           "scrolltype", (aOptions.ScrollType == ScrollType.Vertical) ? "vertical" : "horizontal",
                                           "touchscroller", aOptions.TouchScroller,
                                           "pointerscroller", aOptions.PointerScroller))
        {
            // Both scroll events share Update and differ only in which event it raises; the
            // lambdas read the event field when a message arrives, so subscribers added later are
            // still reached.
            ControlRegisterEventHandler("scrollend", (props) => Update(props, ScrollEnd));
            ControlRegisterEventHandler("scrollstart", (props) => Update(props, ScrollStart));
            ControlRegisterEventHandler("resize", OnResize);

            // These client handlers forward the widget's position under the key "pos", the key
            // Update parses; the event names must match the ones registered above.
            ControlEval(string.Format("{0}.on('scrollend',function(e, pos) {{ xappforms.tx('{1}', 'scrollend',[['pos', pos]]); }});", iSelector, Id));
            ControlEval(string.Format("{0}.on('scrollstart',function(e, pos) {{ xappforms.tx('{1}', 'scrollstart',[['pos', pos]]); }});", iSelector, Id));

            // Everything added through Add, Insert and the other content methods lands in this one
            // container.
            iContent = aJModuleTabHandler.CreateContainer().WithClass("content");

            ControlAdd(iContent);
        }

        public event EventHandler<ScrollerEventArgs> ScrollStart;

        public event EventHandler<ScrollerEventArgs> ScrollEnd;

        private event EventHandler<ViewportEventArgs> iViewportUpdate;

        public event EventHandler<ViewportEventArgs> ViewportUpdate
        {
            add
            {
                iViewportUpdate += value;
                // A new subscriber is called at once with the current height, width and position,
                // so it need not wait for the next resize; before any resize it gets 0 and 0 for
                // the size.
                value(this, new ViewportEventArgs(iHeight, iWidth, this.iScrollPosition));
            }
            remove { iViewportUpdate -= value; }
        }

        public int Position
        {
            get { return iScrollPosition; }
            set
            {
                // Init runs first so the widget exists before setPosition is sent, and the local
                // value is stored only after the action.
                Init();
                DoOhjAction("setPosition", value);
                iScrollPosition = value;
            }
        }

        public bool ScrollerDestroy
        {
            get { return iScrollerDestroyed; }
            set
            {
                // Sends the same "disable" and "enable" actions as ScrollerDisabled, but without
                // the extra "true" argument.
                iScrollerDestroyed = value;
                if (value)
                {
                    DoOhjAction("disable");
                }
                else
                {
                    DoOhjAction("enable");
                }
            }
        }

        public bool ScrollerDisabled
        {
            get { return iScrollerDisabled; }
            set
            {
                iScrollerDisabled = value;
                if (value)
                {
                    DoOhjAction("disable", "true");
                }
                else
                {
                    DoOhjAction("enable", "true");
                }
            }
        }

        public IContainerControl ScrollerContent
        {
            get { return iContent; }
        }


        public void Refresh()
        {
            // A resize is triggered either way: Init fires it itself when it reports true, and
            // otherwise this branch fires it, both before the scroller is refreshed.
            if (!this.Init())
            {
                TriggerResize();
            }
            DoOhjAction("refreshScroller");
        }

        public void ScrollToElement(IControl aControl)
        {
            // The control is addressed by the jQuery selector built from its Id.
            DoOhjAction("scrollToElement", aControl.Id.JquerySelector());
        }

        public void ScrollVerticallyBy(int aDeltaScroll, int aAnimateSpeed)
        {
            DoOhjAction("scrollVerticallyBy", aDeltaScroll, aAnimateSpeed);
        }

        public override void Dispose()
        {
            // Unbinds the window "vresize" handler namespaced with this Id, the same event
            // TriggerResize fires, before the base class tears the control down.
            ControlEval(string.Format("$(window).off('vresize.{0}');", this.Id));
            base.Dispose();
        }

        public override bool Init()
        {
            if (base.Init())
            {
                TriggerResize();
                return true;
            }
            return false;
        }
        public void Add(IControl aControl)
        {
            iContent.Add(aControl);
        }

        public void ContainerAdd(IControl aControl)
        {
            ControlAdd(aControl);
        }

        public void ContainerRemove(IControl aControl)
        {
            // Pairs each item the scroller enumerates with its position, so that a match can be
            // removed by index.
            var s = this.Select((control, index) => new { control = control, index = index });

            // Matching uses == on an interface type, which compares references, and the first
            // match wins.
            var t = s.FirstOrDefault(x => x.control == aControl);

            if (t == null)
            {
                // A control that is not found raises ArgumentException, and nothing is removed.
                throw new ArgumentException("Parent container does not contain specified child.");
            }

            ControlRemove((uint)t.index);
        }

        public void Move(uint aFrom, uint aTo)
        {
            iContent.Move(aFrom, aTo);
        }

        public void Clear()
        {
            iContent.Clear();
        }

        public void Insert(IControl aControl, uint aIndex)
        {
            iContent.Insert(aControl, aIndex);
        }

        public void ContainerInsert(IControl aControl, uint aIndex)
        {
            ControlInsert(aControl, aIndex);
        }

        public void Remove(uint aIndex)
        {
            iContent.Remove(aIndex);
        }

        private void OnResize(IDictionary<string, string> aProperties)
        {
            // pos is only a parse target; the stored position changes only when a parseable value
            // arrives.
            int pos = 0;
            if (aProperties.ContainsKey("height") && !string.IsNullOrEmpty(aProperties["height"]))
            {
                // TryParse writes its out argument even on failure, so a non-empty but unparsable
                // height or width resets the stored size to 0; a missing or empty key leaves it as
                // it was.
                int.TryParse(aProperties["height"], out iHeight);
            }
            if (aProperties.ContainsKey("width") && !string.IsNullOrEmpty(aProperties["width"]))
            {
                int.TryParse(aProperties["width"], out iWidth);
            }
            if (aProperties.ContainsKey("pos") && !string.IsNullOrEmpty(aProperties["pos"]))
            {
                if (int.TryParse(aProperties["pos"], out pos))
                {
                    iScrollPosition = pos;
                }
            }
            // Subscribers get the merged state: for example, a message with only height "480"
            // yields height 480 with the previous width and position.
            if (iViewportUpdate != null)
            {
                iViewportUpdate(this, new ViewportEventArgs(iHeight, iWidth, iScrollPosition));
            }
        }

        private void Update(IDictionary<string, string> aProperties, EventHandler<ScrollerEventArgs> aHandler)
        {
            int pos = 0;
            int velocity = 0;
            // Only a parseable "pos" updates the stored position; otherwise it keeps its last
            // value.
            if (aProperties.ContainsKey("pos") && !string.IsNullOrEmpty(aProperties["pos"]))
            {
                if (int.TryParse(aProperties["pos"], out pos))
                {
                    iScrollPosition = pos;
                }
            }
            if (aProperties.ContainsKey("velocity") && !string.IsNullOrEmpty(aProperties["velocity"]))
            {
                int.TryParse(aProperties["velocity"], out velocity);
            }

            if (aHandler != null)
            {
                // The event reports the parsed values, not the stored ones: with "pos" missing,
                // the args carry position 0 and velocity 0, while Position still returns the last
                // known offset.
                aHandler(this, new ScrollerEventArgs(pos, velocity));
            }
        }

        private void TriggerResize()
        {
            // Fires the window event namespaced with this Id; Dispose removes the handler for it.
            ControlEval(string.Format("$(window).trigger('vresize.{0}');", this.Id));
        }
    }
}
