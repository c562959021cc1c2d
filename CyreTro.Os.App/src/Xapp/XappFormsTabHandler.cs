using System;
using System.Collections.Generic;

namespace CyreTro.Os.App
{
    /// <summary>
    /// One browser tab: gives each control an id, sends the controls' statements to the tab in
    /// order and hands each event the browser sends back to the handler its control registered.
    /// The core module supplies the core controls.
    /// </summary>
    public abstract class XappFormsTabHandler : IXappFormsTabHandler
    {
        /// <summary>
        /// Hidden element that holds every control's element until it is added to a parent, so
        /// statements can find it by id.
        /// </summary>
        internal const string kPool = "$('#xappforms-pool')";

        private readonly IXappSender iSender;
        private readonly uint iTab;
        private readonly IWatchableThread iWatchableThread;
        private readonly Dictionary<string, Dictionary<string, Action<IDictionary<string, string>>>> iHandlers;
        private uint iNextId;

        protected XappFormsTabHandler(IXappSender aSender, uint aTab, IWatchableThread aWatchableThread)
        {
            iSender = aSender;
            iTab = aTab;
            iWatchableThread = aWatchableThread;
            iHandlers = new Dictionary<string, Dictionary<string, Action<IDictionary<string, string>>>>();
            Eval("$('body').append('<div id=\"xappforms-pool\" style=\"display:none\"></div>')");
        }

        public abstract IContainerControl CreateContainer();
        public abstract ILabelControl CreateLabel(string aText);
        public abstract IObservableImageControl CreateImage(string aUri);
        public abstract IButtonControl CreateButton(string aText);
        public abstract IImageScheduler CreateImageScheduler();

        public void Eval(string aJavascript)
        {
            iSender.Send(iTab, aJavascript);
        }

        public void SetRoot(IContainerControl aRoot)
        {
            Eval(string.Format("$('body').prepend($('#{0}'))", aRoot.Id));
        }

        public IWatchableThread WatchableThread
        {
            get { return iWatchableThread; }
        }

        /// <summary>
        /// Takes one event as the browser sends it, {"id":control,"event":name,"props":[[key,value],...]},
        /// and runs the control's handler on the watchable thread. An event for a control or name
        /// with no handler is dropped; a value that is not a string arrives as its JSON text.
        /// </summary>
        public void Receive(string aJson)
        {
            var message = (JsonObject)JsonParser.Parse(aJson);
            string id = message["id"].ToString();
            string name = message["event"].ToString();
            var properties = new EventProperties();
            var props = message["props"] as JsonArray;
            if (props != null)
            {
                foreach (JsonArray pair in props)
                {
                    var values = new List<JsonValue>(pair);
                    properties[values[0].ToString()] = values[1] is JsonNull ? null : values[1].ToString();
                }
            }
            iWatchableThread.Schedule(() =>
            {
                Action<IDictionary<string, string>> handler = null;
                lock (iHandlers)
                {
                    Dictionary<string, Action<IDictionary<string, string>>> events;
                    if (iHandlers.TryGetValue(id, out events))
                    {
                        events.TryGetValue(name, out handler);
                    }
                }
                if (handler != null)
                {
                    handler(properties);
                }
            });
        }

        internal IModuleControl CreateModuleControl()
        {
            lock (iHandlers)
            {
                return new ModuleControl(this, "c" + ++iNextId);
            }
        }

        private void Register(string aId, string aEvent, Action<IDictionary<string, string>> aHandler)
        {
            lock (iHandlers)
            {
                Dictionary<string, Action<IDictionary<string, string>>> events;
                if (!iHandlers.TryGetValue(aId, out events))
                {
                    events = new Dictionary<string, Action<IDictionary<string, string>>>();
                    iHandlers.Add(aId, events);
                }
                events[aEvent] = aHandler;
            }
        }

        private void Unregister(string aId)
        {
            lock (iHandlers)
            {
                iHandlers.Remove(aId);
            }
        }

        /// <summary>
        /// A key the browser did not send reads as null.
        /// </summary>
        private class EventProperties : Dictionary<string, string>, IDictionary<string, string>
        {
            string IDictionary<string, string>.this[string aKey]
            {
                get
                {
                    string value;
                    TryGetValue(aKey, out value);
                    return value;
                }
                set { this[aKey] = value; }
            }
        }

        private class ModuleControl : IModuleControl
        {
            private readonly XappFormsTabHandler iTab;
            private readonly string iId;

            public ModuleControl(XappFormsTabHandler aTab, string aId)
            {
                iTab = aTab;
                iId = aId;
            }

            public string Id
            {
                get { return iId; }
            }

            public void Eval(string aJavascript)
            {
                iTab.Eval(aJavascript);
            }

            public void RegisterEventHandler(string aEvent, Action<IDictionary<string, string>> aHandler)
            {
                iTab.Register(iId, aEvent, aHandler);
            }

            public void Dispose()
            {
                iTab.Unregister(iId);
            }
        }
    }
}
