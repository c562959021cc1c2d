using System;
using System.Collections.Generic;
using CyreTro.Os.App;

namespace CyreTro.Org
{

    /// <summary>
    /// 
    /// JDial options
    /// 
    /// Optional, placeholder class should the need arise to pass additional
    /// paramaters in the future
    /// 
    /// </summary>

    public class JDialOptions
    {
        public JDialOptions()
        {

        }
    }

    /// <summary>
    /// 
    /// JDial control can be used to provide either one-shot click, or
    /// clockwise/anticlockwise continuous events (a dial control with a 1 degree 'gear')
    /// 
    /// </summary>
    public class JDial : JControl
    {
        private EventHandler<EventArgs> iVclick;
        private EventHandler<EventArgs> iClockWiseRotate;
        private EventHandler<EventArgs> iAntiClockWiseRotate;
        private EventHandler<EventArgs> iHandleStart;
        private EventHandler<EventArgs> iHandleEnd;
        private double iAngleDiff;

        /// <summary>
        /// aOptions is accepted but not read; JDialOptions has no members.
        /// </summary>
        internal JDial(IModuleControl aModuleControl, JDialOptions aOptions)
            : base(ControlArgs.DataElement(aModuleControl, "div", new[] { "ohj", "ohjdial" }))
        {
            ControlRegisterEventHandler("vclick", OnVclick);
            ControlRegisterEventHandler("handlestart", OnHandleStart);
            ControlRegisterEventHandler("handleend", OnHandleEnd);
            ControlRegisterEventHandler("clockwiserotate", OnClockWiseRotate);
            ControlRegisterEventHandler("anticlockwiserotate", OnAntiClockWiseRotate);
        }

        #region api methods to increment / decrement angle in resulting event from outside

        /// <summary>
        /// Increments the dial angle through the data('ohj') api
        /// of the html side of this control
        /// </summary>
        public void IncrementAngle(double iBy)
        {
            // The value is passed straight to the client-side incrementAngle method.
            ControlEval(string.Format("{0}.data('ohj').incrementAngle({1});", iSelector, iBy));
        }

        /// <summary>
        /// Decrements the dial angle through the data('ohj') api
        /// of the html side of this control
        /// </summary>
        public void DecrementAngle(double iBy)
        {
            ControlEval(string.Format("{0}.data('ohj').decrementAngle({1});", iSelector, iBy));
        }

        /// <summary>
        /// 
        /// AngleDiff is updated with the change in angle since the drag gesture began on 
        /// the control
        /// 
        /// </summary>
        public double AngleDiff { get { return iAngleDiff; } }

        #endregion

        #region Event handlers

        private void OnVclick(IDictionary<string, string> aProperties)
        {
            // Clicks are ignored while the dial is disabled or hidden, even if handlers are
            // attached.
            if (iVclick != null && !Disabled && Visible)
            {
                iVclick(this, new EventArgs());
            }
        }

        private void OnHandleStart(IDictionary<string, string> aProperties)
        {
            if (iHandleStart != null && !Disabled && Visible)
            {
                iHandleStart(this, new EventArgs());
            }
        }

        private void OnHandleEnd(IDictionary<string, string> aProperties)
        {
            if (iHandleEnd != null && !Disabled && Visible)
            {
                iHandleEnd(this, new EventArgs());
            }
        }

        /// <summary>
        /// Attach event triggered on a mouse click or a touch event on the knob portion
        /// of the dial
        /// </summary>
        public event EventHandler<EventArgs> Vclick
        {
            add
            {
                // The client-side listener is bound only for the first subscriber, so the server
                // is sent one event per click however many handlers there are.
                if (iVclick == null)
                {
                    ControlEval(string.Format("{0}.on('vclick',function(e) {{ xappforms.tx('{1}', 'vclick',[]); $.fn.stopEvent(e); }}); ", iSelector, Id));
                }

                iVclick += value;
            }
            remove
            {
                iVclick -= value;

                // The client-side listener is unbound once the last subscriber is removed, so the
                // client stops sending events nobody handles.
                if (iVclick == null)
                {
                    ControlEval(string.Format("{0}.off('vclick');", iSelector));
                }
            }
        }

        /// <summary>
        /// 
        /// Event triggered on initial touch event on the knob portion
        /// of the dial
        /// 
        /// </summary>

        public event EventHandler<EventArgs> HandleStart
        {
            add
            {
                // The client-side listener is bound once for the first subscriber, as with Vclick.
                if (iHandleStart == null)
                {
                    ControlEval(string.Format("{0}.on('handlestart',function(e) {{ xappforms.tx('{1}', 'handlestart',[]); }}); ", iSelector, Id));
                }

                iHandleStart += value;
            }
            remove
            {
                iHandleStart -= value;

                if (iHandleStart == null)
                {
                    ControlEval(string.Format("{0}.off('handlestart'); ", iSelector));
                }
            }
        }

        /// <summary>
        /// 
        /// Event triggered at the end of a drag event on the knob portion of the control
        /// 
        /// </summary>
        public event EventHandler<EventArgs> HandleEnd
        {
            add
            {
                // The client-side listener is bound once for the first subscriber, as with Vclick.
                if (iHandleEnd == null)
                {
                    ControlEval(string.Format("{0}.on('handleend',function(e) {{ xappforms.tx('{1}', 'handleend',[]); }}); ", iSelector, Id));
                }

                iHandleEnd += value;
            }
            remove
            {
                iHandleEnd -= value;

                if (iHandleEnd == null)
                {
                    ControlEval(string.Format("{0}.off('handleend'); ", iSelector));
                }
            }
        }

        /// <summary>
        /// 
        /// Event triggered in the clockwise direction after the angle has moved by >1 degree
        /// 
        /// This is a bubbled event from the underlying JQuery Mobile infrastructure. 
        /// 
        /// This event updates the property AngleDiff
        /// 
        /// </summary>
        private void OnClockWiseRotate(IDictionary<string, string> aProperties)
        {
            double anglediff;

            // If the value cannot be parsed, the previous AngleDiff is kept.
            if (!string.IsNullOrEmpty(aProperties["anglediff"]) && double.TryParse(aProperties["anglediff"], out anglediff))
            {
                // AngleDiff is updated even when the dial is disabled or hidden; only raising the
                // event is gated.
                iAngleDiff = anglediff;
            }

            if (iClockWiseRotate != null && !Disabled && Visible)
            {
                iClockWiseRotate(this, new EventArgs());
            }
        }

        public event EventHandler<EventArgs> ClockWiseRotate
        {
            add
            {
                if (iClockWiseRotate == null)
                {
                    // The angle difference sent with the client event is forwarded as 'anglediff',
                    // which OnClockWiseRotate parses.
                    ControlEval(string.Format("{0}.on('clockwiserotate',function(e,anglediff) {{ xappforms.tx('{1}', 'clockwiserotate',[['anglediff',anglediff]]); $.fn.stopEvent(e); }}); ", iSelector, Id));
                }

                iClockWiseRotate += value;
            }
            remove
            {
                iClockWiseRotate -= value;

                if (iClockWiseRotate == null)
                {
                    ControlEval(string.Format("{0}.off('clockwiserotate');", iSelector)); 
                }
            }
        }

        private void OnAntiClockWiseRotate(IDictionary<string, string> aProperties)
        {
            double anglediff;

            // If the value cannot be parsed, the previous AngleDiff is kept, as for clockwise
            // rotation.
            if (!string.IsNullOrEmpty(aProperties["anglediff"]) && double.TryParse(aProperties["anglediff"], out anglediff))
            {
                iAngleDiff = anglediff;
            }

            if (iAntiClockWiseRotate != null && !Disabled && Visible)
            {
                iAntiClockWiseRotate(this, new EventArgs());
            }
        }

        /// <summary>
        /// 
        /// Event triggered in the anti-clockwise direction after the angle has moved by >1 degree
        /// 
        /// This is a bubbled event from the underlying JQuery Mobile infrastructure.
        ///     
        /// This event updates the property AngleDiff
        /// 
        /// </summary>
        public event EventHandler<EventArgs> AntiClockWiseRotate
        {
            add
            {
                if (iAntiClockWiseRotate == null)
                {
                    // The angle difference is forwarded as 'anglediff', which
                    // OnAntiClockWiseRotate parses.
                    ControlEval(string.Format("{0}.on('anticlockwiserotate',function(e,anglediff) {{ xappforms.tx('{1}', 'anticlockwiserotate',[['anglediff',anglediff]]); $.fn.stopEvent(e); }}); ", iSelector, Id));
                }

                iAntiClockWiseRotate += value;
            }
            remove
            {
                iAntiClockWiseRotate -= value;

                if (iAntiClockWiseRotate == null)
                {
                    ControlEval(string.Format("{0}.off('anticlockwiserotate');", iSelector)); 
                }
            }
        }
        #endregion
    }
}
