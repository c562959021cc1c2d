/*
 * Collects watchable settings objects of different types, keeps them as one JsonObject keyed by
 * each setting's Id, and reports that object through a callback driven by a ModeratorMaxRate. Each
 * added setting is wrapped in a JsonSettingsAdapter that exposes it as ISerialisableSettings, and
 * a binding on the adapter signals the moderator when its value changes. When the moderator fires,
 * the work is scheduled on the watchable thread, where all registered settings are serialised
 * afresh and passed to the callback. Saved values from the initial JsonObject can be loaded into a
 * setting as it is added.
 */
using System;
using System.Collections.Generic;

using CyreTro.Os.App;

namespace Peldevio.KazooLib.Lib
{
    public class ModeratedJsonSettings : IDisposable
    {
        /// <summary>
        /// Adapts a typed settings object to the non-generic ISerialisableSettings form so that
        /// settings of different T can share one dictionary. It mirrors the wrapped value into its
        /// own watchable and casts back to T on update and serialisation.
        /// </summary>
        private class JsonSettingsAdapter<T> :
            IWatchableJsonSettings<ISerialisableSettings>,
            IJsonSerialiser<ISerialisableSettings>, IDisposable
            where T : ISerialisableSettings
        {
            private IWatchableJsonSettings<T> iWrappedObject;
            private Binding<T> iBinding;
            private Watchable<ISerialisableSettings> iWatchableSettings;

            public JsonSettingsAdapter(IWatchableThread aWatchableThread, IWatchableJsonSettings<T> aWrappedObject)
            {
                iWrappedObject = aWrappedObject;
                iWatchableSettings = new Watchable<ISerialisableSettings>(aWatchableThread, string.Format("{0}.Adapter", aWrappedObject.Settings.Id), aWrappedObject.Settings.Value);
                // The binding copies each new value of the wrapped settings into the adapter's
                // watchable, which the outer class binds to. Dispose releases this binding.
                iBinding = new Binding<T>(aWrappedObject.Settings, (T settings) => { iWatchableSettings.Update(settings); });
            }

            public IWatchableJsonSettings<T> WrappedObject
            {
                get
                {
                    return iWrappedObject;
                }
            }

            #region IWatchableJsonSettings<ISerialisableSettings> Members

            public string Id
            {
                get
                {
                    return iWrappedObject.Id;
                }
            }

            public IWatchable<ISerialisableSettings> Settings
            {
                get { return iWatchableSettings; }
            }

            public void Update(ISerialisableSettings aSettings)
            {
                // Callers must pass a value of the wrapped type; otherwise the cast below throws
                // InvalidCastException.
                Do.Assert(aSettings is T);
                iWrappedObject.Update((T)aSettings);
            }

            public IJsonSerialiser<ISerialisableSettings> Serialiser
            {
                get { return this; }
            }

            #endregion

            #region IJsonSerialiser<ISerialisableSettings> Members

            public JsonObject Serialise(ISerialisableSettings aSettings)
            {
                Do.Assert(aSettings is T);
                return iWrappedObject.Serialiser.Serialise((T)aSettings);
            }

            public ISerialisableSettings Deserialise(JsonObject aData)
            {
                return (ISerialisableSettings)iWrappedObject.Serialiser.Deserialise(aData);
            }

            #endregion

            #region IDisposable Members

            public void Dispose()
            {
                iBinding.Dispose();
            }

            #endregion
        }

        private IWatchableThread iWatchableThread;
        private IDictionary<string, IWatchableJsonSettings<ISerialisableSettings>> iSerialisableSettings;
        private IDictionary<string, Binding<ISerialisableSettings>> iBindings;
        private ModeratorMaxRate iModerator;
        private bool iDisposed;
        private JsonObject iCurrentSettings;
        private Action<JsonObject> iSettingsChanged;

        /// <summary>
        /// A null aSettings starts from an empty object. aModeratorTimeout configures the single
        /// ModeratorMaxRate that every registered setting signals.
        /// </summary>
        public ModeratedJsonSettings(IWatchableThread aWatchableThread, uint aModeratorTimeout, JsonObject aSettings, Action<JsonObject> aSettingsChanged)
        {
            iWatchableThread = aWatchableThread;
            iSerialisableSettings = new Dictionary<string, IWatchableJsonSettings<ISerialisableSettings>>();
            iBindings = new Dictionary<string, Binding<ISerialisableSettings>>();
            iCurrentSettings = aSettings;
            if (iCurrentSettings == null)
            {
                iCurrentSettings = new JsonObject();
            }
            iSettingsChanged = aSettingsChanged;
            iModerator = new ModeratorMaxRate(aModeratorTimeout,
                () =>
                {
                    // Serialising and the callback run on the watchable thread. The iDisposed
                    // check stops work scheduled before Dispose from running after it.
                    iWatchableThread.Schedule(() =>
                        {
                            if (!iDisposed)
                            {
                                iCurrentSettings = Serialise();
                                iSettingsChanged(iCurrentSettings);
                            }
                        });
                });
        }

        public IWatchableJsonSettings<T> Get<T>(string aId) where T : ISerialisableSettings
        {
            if (iSerialisableSettings.ContainsKey(aId))
            {
                // Returns the original typed object, not the adapter, or null for an unknown Id. T
                // must match the type used in Add, or the as-cast yields null.
                return (iSerialisableSettings[aId] as JsonSettingsAdapter<T>).WrappedObject;
            }
            return null;
        }

        public void Add<T>(IWatchableJsonSettings<T> aSettings) where T : ISerialisableSettings
        {
            Add<T>(aSettings, true);
        }

        public void Add<T>(IWatchableJsonSettings<T> aSettings, bool aLoadSavedValue) where T : ISerialisableSettings
        {
            var adapter = new JsonSettingsAdapter<T>(iWatchableThread, aSettings);
            // Saved JSON for this Id, if present, is deserialised and applied before registration.
            // Passing false keeps the setting's current value.
            if (aLoadSavedValue && iCurrentSettings[aSettings.Id] != null)
            {
                aSettings.Update(aSettings.Serialiser.Deserialise(iCurrentSettings[aSettings.Id] as JsonObject));
            }
            // Dictionary.Add throws ArgumentException if a setting with the same Id is already
            // registered.
            iSerialisableSettings.Add(adapter.Id, adapter);
            // Any value change on the adapter signals the moderator, which leads to a full
            // re-serialisation on the watchable thread.
            iBindings.Add(adapter.Id, new Binding<ISerialisableSettings>(adapter.Settings, (settings) =>
            {
                iModerator.Signal();
            }));
        }

        public void Remove<T>(IWatchableJsonSettings<T> aSettings) where T : ISerialisableSettings
        {
            // Disposes and forgets the adapter and binding for this Id, then signals so that the
            // saved object is rebuilt without it. An unknown Id only signals.
            if (iSerialisableSettings.ContainsKey(aSettings.Id))
            {
                iSerialisableSettings[aSettings.Id].Dispose();
            }
            iSerialisableSettings.Remove(aSettings.Id);
            if (iBindings.ContainsKey(aSettings.Id))
            {
                iBindings[aSettings.Id].Dispose();
            }
            iBindings.Remove(aSettings.Id);
            iModerator.Signal();
        }

        /// <summary>
        /// Builds the object from current values only. Ids in the original saved object that were
        /// never added are therefore absent from the next callback.
        /// </summary>
        private JsonObject Serialise()
        {
            JsonObject json = new JsonObject();
            foreach (var setting in iSerialisableSettings.Values)
            {
                json.Add(setting.Id, setting.Serialiser.Serialise(setting.Settings.Value));
            }
            return json;
        }

        #region IDisposable Members

        public void Dispose()
        {
            // The flag is set first so that work the moderator has already scheduled does nothing
            // once it runs.
            iDisposed = true;
            iModerator.Dispose();

            foreach (var setting in iSerialisableSettings.Values)
            {
                setting.Dispose();
            }
            iSerialisableSettings.Clear();

            foreach (var binding in iBindings.Values)
            {
                binding.Dispose();
            }
            iBindings.Clear();
        }

        #endregion

        public void ItemOpen(string aId, ISerialisableSettings aValue)
        {
        }

        public void ItemClose(string aId, ISerialisableSettings aValue)
        {
        }

        /// <summary>
        /// Signals the moderator in the same way as a binding change; ItemOpen and ItemClose do
        /// nothing.
        /// </summary>
        public void ItemUpdate(string aId, ISerialisableSettings aValue, ISerialisableSettings aPrevious)
        {
            iModerator.Signal();
        }
    }
}
