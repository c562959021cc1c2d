/*
 * A page-level div that reports browser window resizes to server-side subscribers and sends
 * one-off script for focus signalling, forced relayout and image or CSS preloading. Subscribing to
 * Resize binds a window handler in the page, which calls xappforms.tx with this control's Id and
 * 'resize'. That call reaches the "resize" handler registered in the constructor, which raises the
 * event. The other methods only emit script and keep no state.
 */
using System;
using System.Collections.Generic;
using CyreTro.Os.App;

namespace CyreTro.Org
{
    public class JBody : Control
    {
        private EventHandler<EventArgs> iResize;

        /// <summary>
        /// The server-side "resize" handler is registered at once, but it receives nothing until
        /// the Resize event's add accessor has bound the window handler that sends the message.
        /// </summary>
        internal JBody(IModuleControl aModuleControl) : base(ControlArgs.DataElement(aModuleControl, "div", new string[0]))
        {
            ControlRegisterEventHandler("resize", onResize);
        }

        #region EventingHooks

        /// <summary>
        /// The client sends an empty property list, so aProperties is not read.
        /// </summary>
        private void onResize(IDictionary<string, string> aProperties)
        {
            if(iResize != null)
            {
                iResize(this, new EventArgs());
            }
        }

        public event EventHandler<EventArgs> Resize
        {
            add
            {
                if ( iResize == null )
                {
                    // The binding is on the window under a namespace of its own, so only the first
                    // subscriber adds it.
                    ControlEval(string.Format("$(window).on('resize.jbody{0}', function(event) {{ xappforms.tx('{0}', 'resize',[]); }});", Id));
                }
                iResize += value;
            }
            remove
            {
                iResize -= value;
                // A null delegate after removal means the last subscriber has left, so the page
                // binding is no longer needed.
                if ( iResize == null )
                {
                    // off with this body's namespace removes only its own window resize handler,
                    // leaving ones from other controls in place.
                    ControlEval(string.Format("$(window).off('resize.jbody{0}');", Id));
                }
            }
        }
        #endregion  EventingHooks

        public void SetFocused(bool aFocus)
        {
            // The flag is written as a JavaScript boolean literal, so window 'vfocus' listeners
            // get true or false as their extra argument.
            ControlEval(string.Format("$(window).trigger('vfocus', [{0}]);", (aFocus)?"true":"false"));
        }
        
        public void Refresh()
        {
            // A plain 'resize' trigger on window runs every resize handler, including this body's
            // namespaced one, so the Resize event is raised too while anyone is subscribed.
            ControlEval("$(window).trigger('resize');");
        }

        public void PreloadImages(params string[] aUris)
        {
            // With no arguments no script is sent.
            if (aUris.Length > 0)
            {
                var uris = new JsonArray();
                foreach (var uri in aUris)
                {
                    uris.Add(new JsonString(uri));
                }
                // The array is serialised to JSON text and then passed through EncodeJsonString,
                // so it is embedded as a string literal that JSON.parse turns back into an array
                // in the page.
                ControlEval(string.Format("$.fn.preloadImages(JSON.parse({0}));", uris.Serialise().EncodeJsonString()));
            }
        }

        public void PreloadCss(params string[] aClasses)
        {
            if (aClasses.Length > 0)
            {
                var classes = new JsonArray();
                foreach(var klass in aClasses)
                {
                    classes.Add(new JsonString(klass));
                }
                ControlEval(string.Format("$.fn.preloadCss(JSON.parse({0}));", classes.Serialise().EncodeJsonString()));
            }
        }
    }
}
