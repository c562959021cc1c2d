using System;
using System.Collections.Generic;
using CyreTro.Os.App;

namespace CyreTro.Org 
{
    /// <summary>
    /// The options used for configuring an <see cref="CyreTro.Org.JAutoScroll"/>
    /// </summary>
    public class JAutoScrollOptions
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="CyreTro.Org.JAutoScrollOptions"/> class.
        /// </summary>
        public JAutoScrollOptions ()
        {
            // The boundary is 25% of the region height at each edge, and the timer is checked
            // every 150 ms.
            AutoScrollBoundarySizePercent = 0.25;
            ScrollSpeedMultipler = 1;
            StartOnMouseDown = true;
            FireMouseMoveOnScroll =true;
            AutoscrollInterval = 150;
            ScrollTime = 0;
        }
        
        /// <summary>
        /// Gets or sets the size of the auto scroll boundary.
        /// </summary>
        /// <value>
        /// The size of the auto scroll boundary.
        /// </value>
        public double AutoScrollBoundarySizePercent {
            get;
            set;
        }
        
        /// <summary>
        /// Gets or sets the multipler used in calculating the scroll speed
        /// </summary>
        /// <value>
        /// The scroll speed multipler.
        /// </value>
        public int ScrollSpeedMultipler {
            get;
            set;
        }
        
        /// <summary>
        /// Gets or sets a value indicating whether the auto-scroller should start  its timer <see cref="CyreTro.Os.App.WatchableTimer"/>
        /// when the element is clicked (<see cref="CyreTro.Org.JAutoScroll.Start"/> should be called manually when this is false)
        /// </summary>
        /// <value>
        /// <c>true</c> if to start the timer when the element is clicked; otherwise, <c>false</c>.
        /// </value>
        public bool StartOnMouseDown {
            get;
            set;
        }
        
        /// <summary>
        /// Gets or sets a value indicating whether the container should fire a fake mousemove event when it scrolls
        /// to update auto-scroller accordingly. 
        /// </summary>
        /// <value>
        /// <c>true</c> if the a FireMouseMoveOnScroll should be fired; otherwise, <c>false</c>.
        /// </value>
        public bool FireMouseMoveOnScroll {
            get;
            set;
        }
        
        /// <summary>
        /// Gets or sets the autoscroll interval used to check if a scroll action is required (in milliseconds)
        /// </summary>
        /// <value>
        /// The autoscroll interval.
        /// </value>
        public uint AutoscrollInterval {
            get;
            set;
        }
        
        /// <summary>
        /// Gets or sets the scroll time. 
        /// </summary>
        /// <value>
        /// The time in milliseconds to scroll by
        /// </value>
        public int ScrollTime {
            get;
            set;
        }
    }

    /// <summary>
    /// A component that automatically scrolls shrunken scroll regions when their bounds are reached.
    /// </summary>
    public class JAutoScroll:
        IControl, IDisposable
    {
        private IModuleControl iModuleControl;
        private IScroller iScroller;
        private WatchableTimer iWatchableTimer;
        private int iPosY;
        private int iHeight;
        private JAutoScrollOptions iOptions;
        private int iAutoScrollBoundarySize;
        private bool iAutoScrolling;
        
        
        /// <summary>
        /// The timer is not started here. The first mouse move arms it, and the timer callback then
        /// keeps re-arming itself.
        /// </summary>
        internal JAutoScroll(IModuleControl aModuleControl, IWatchableThread aWatchableThread, IScroller aScroller, JAutoScrollOptions aOptions)
        {
            iModuleControl = aModuleControl;
            iScroller = aScroller;
            iOptions = aOptions;
            
            iModuleControl.Eval(@"new $.ohj.autoscroll('#" +aScroller.Id + @"', { boundary: " + aOptions.AutoScrollBoundarySizePercent.ToString(System.Globalization.CultureInfo.InvariantCulture) + " });");
            iModuleControl.RegisterEventHandler("mousemove",OnMouseMove);
            iModuleControl.RegisterEventHandler("mousedown",OnMouseDown);
            iModuleControl.RegisterEventHandler("mouseup",OnMouseUp);
            
            iWatchableTimer = new WatchableTimer(
                aWatchableThread,
                () =>
                {
                    // Near the top edge the region scrolls up, near the bottom edge it scrolls
                    // down, and elsewhere it only clears the flag. The timer is rescheduled every
                    // AutoscrollInterval in all three cases until Stop cancels it.
                    double scrollfactor = 0;
                    
                    if (iPosY < iAutoScrollBoundarySize)
                    {
                        // A position of 0 is treated as 1. With a boundary of 100 and posY 20:
                        // (100-20)/100*100 = 80, giving a scroll of -80 times the multiplier. At
                        // posY 0 the result is 99.
                        double posY = iPosY == 0? 1:iPosY;
                        scrollfactor = ((iAutoScrollBoundarySize - posY) / 100) * iAutoScrollBoundarySize;
                        int newpos = -1 * (int)(scrollfactor) * iOptions.ScrollSpeedMultipler;                        
                        
                        iAutoScrolling = true;
                        iScroller.ScrollVerticallyBy(newpos,aOptions.ScrollTime);
                        
                    }
                    else if (iPosY > iHeight - iAutoScrollBoundarySize)
                    {
                        // The speed grows linearly into the bottom zone. With height 400 and
                        // boundary 100, posY 350 gives 350-300 = 50, so the region scrolls down by
                        // 50 times the multiplier.
                        scrollfactor = iPosY - (iHeight - iAutoScrollBoundarySize);
                        iAutoScrolling = true;
                        iScroller.ScrollVerticallyBy((int)(scrollfactor) * iOptions.ScrollSpeedMultipler,aOptions.ScrollTime);
                    }
                    else
                    {
                        iAutoScrolling = false;
                    }
                    
                    iWatchableTimer.FireIn(aOptions.AutoscrollInterval);
                }
            );
            
            if (aOptions.StartOnMouseDown)
            {
                // A vclick on the scroller is sent back as "mousedown", which calls Start.
                iModuleControl.Eval(@"$('#" + iScroller.Id + @"').on('vclick', function(e) { xappforms.tx('" + iModuleControl.Id + @"', 'mousedown',[]); });");
            }

        }
        
        /// <summary>
        /// Gets the identifier.
        /// </summary>
        /// <value>
        /// The identifier.
        /// </value>
        public string Id {
            get {
                return iModuleControl.Id;
            }
        }
        
        /// <summary>
        /// Gets a value indicating whether this instance is scrolling.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance is scrolling; otherwise, <c>false</c>.
        /// </value>
        public bool IsScrolling
        {
            get
            {
                return iAutoScrolling;
            }
        }


        /// <summary>
        /// Starts the auto-scroller if mouse down has already been received
        /// 
        /// You should use this when setting <see cref="CyreTro.Org.JAutoScrollOptions.StartOnMouseDown">StartOnMouseDown</see>
        /// to false
        /// </summary>
        /// <seealso cref="Stop"/>
        public void Start()
        {
            if (iOptions.FireMouseMoveOnScroll)
            {
                // Scroll positions are forwarded as mousemove so the position and height stay
                // current while content moves under a still pointer.
                iModuleControl.Eval(@"$('#" + iScroller.Id + @"').on('scrolling', function(e, top, height) { xappforms.tx('" + iModuleControl.Id + @"', 'mousemove',[['top',top],['height',height]]); });");                
            }

            // The body mouseup handler is namespaced with the scroller id, so Stop and Dispose
            // unbind only this instance's handler.
            iModuleControl.Eval(@"$('body').on('vmouseup." + iScroller.Id + @"', function(e) { xappforms.tx('" + iModuleControl.Id + @"', 'mouseup',[]); });");
        }
        
        /// <summary>
        /// Stops the auto-scroller if already started (can be called when mouseup event has be received)
        /// 
        /// You should use this when setting <see cref="CyreTro.Org.JAutoScrollOptions.StartOnMouseDown">StartOnMouseDown</see>
        /// to false
        /// </summary>
        /// <seealso cref="Start"/>
        public void Stop()
        {
            if (iOptions.FireMouseMoveOnScroll)
            {
                iModuleControl.Eval(@"$('#" + iScroller.Id + @"').off('scrolling');");
            }
            iModuleControl.Eval(@"$('body').off('vmouseup." + iScroller.Id + @"');");
            
            //Stop autoscrolling
            iWatchableTimer.Cancel();
            
            // Clearing the flag lets the next mouse move arm the timer again.
            iAutoScrolling = false;
        }
        
        
        private void OnMouseDown (IDictionary<string, string> aProperties)
        {
            Start();
        }
        
        private void OnMouseUp (IDictionary<string, string> aProperties)
        {
            Stop();
        }
        
        private void OnMouseMove(IDictionary<string,string> aProperties)
        {
            // The first move after a stop arms the timer for 100 ms. The flag prevents re-arming
            // on every move.
            if (!iAutoScrolling){
                iWatchableTimer.FireIn(100);                
                iAutoScrolling = true;
            }
            
            double lTop, lHeight;
            // The geometry is updated only when both values parse; otherwise the previous values
            // are kept. Example: height 400 times 0.25 gives a boundary of 100, truncated to int.
            if (!String.IsNullOrEmpty(aProperties["top"]) &&
                Double.TryParse(aProperties["top"], out lTop) &&
                !String.IsNullOrEmpty(aProperties["height"]) &&
                Double.TryParse(aProperties["height"], out lHeight))
            {  
                iHeight = (int)lHeight;                
                iAutoScrollBoundarySize = (int)(iHeight * iOptions.AutoScrollBoundarySizePercent);
                iPosY = (int)lTop;
            }
        }

        /// <summary>
        /// Releases unmanaged resources and performs other cleanup operations before the
        /// <see cref="CyreTro.Org.JAutoScroll"/> is reclaimed by garbage collection.
        /// </summary>
        public void Dispose()
        {
            iModuleControl.Eval(@"$('#" + iScroller.Id + @"').off('vmousedown');");
            iModuleControl.Eval(@"$('#" + iScroller.Id + @"').off('vmousedownmove');");
            iWatchableTimer.Cancel();
            iModuleControl.Eval(@"$('body').off('vmouseup." + iScroller.Id + @"');");
        }
    }
}
