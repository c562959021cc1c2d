/*
 * Reports this house's products to a registration service under the "tidal" context and turns the
 * reply into a Job. RoomsWatcher copies the house's registrations, filtered to one manufacturer,
 * into iRegistration. A contact is started either by the timer after the startup wait or by
 * Refresh. It runs on the network thread, builds the JSON body from that list and posts it. The
 * reply is read back on the network thread: its callback and banner strings replace the watched
 * Job, and the caller's callback gets true, while a failed post gives false. Timer contacts report
 * to the callback given to the constructor; Refresh contacts report to the one given to Refresh.
 */
using System;
using System.Collections.Generic;
using CyreTro.Os.App;
using System.Threading.Tasks;

namespace Peldevio.KazooLib.Lib
{
    /// <summary>
    /// Registration check-in for the "tidal" context: it contacts the service once after a startup
    /// delay and never reschedules itself.
    /// </summary>
    public class TidalRegistration : IRegistration
    {
        private readonly DisposeHandler iDisposeHandler;
        private readonly IRegistrationEndpoint iRegistrationEndpoint;
        private readonly Watchable<Job> iJob;
        private readonly Watchable<DateTime> iNextContact;
        private readonly SafeTimer iTimer;
        private readonly IStandardHouse iHouse;
        private readonly RoomsWatcher iWatcher;
        private readonly ITopologyNetwork iNetwork;
        private readonly string iInstallId;
        /// <summary>
        /// Replaced as a whole by SetRegistration, and read by Contact and ProcessResponse on the
        /// network thread.
        /// </summary>
        private IEnumerable<ITopologyRegistration> iRegistration;
        /// <summary>
        /// Receives the results of timer contacts only.
        /// </summary>
        private Action<bool> iCallback;
        
        private static readonly string kManufacturerPeldevio = "Peldevio";

        public TidalRegistration(IStandardHouse aHouse, IRegistrationEndpoint aRegistrationEndpoint, DateTime aNextContact, string aInstallId, Action<bool> aCallback)
        {
            iDisposeHandler = new DisposeHandler();
            iCallback = aCallback;
            iHouse = aHouse;
            iNetwork = aHouse.Network;
            iRegistrationEndpoint = aRegistrationEndpoint;
            iInstallId = aInstallId;

            // Starts as Job.Empty and is reset at each contact and replaced by each object reply.
            iJob = new Watchable<Job>(aHouse.Network, "Job", Job.Empty);
            // Holds aNextContact; nothing in this class changes it afterwards.
            iNextContact = new Watchable<DateTime>(aHouse.Network, "NextContact", aNextContact);
            iWatcher = new RoomsWatcher(iHouse, this);
            // SafeTimer calls the parameterless Contact, which reports to iCallback.
            iTimer = new SafeTimer(Contact);
            // Fires once; nextCheckin replies are not read here, so the timer is never set again.
            iTimer.FireIn(Config.kTidalRegistrationDialogStartupWait);
        }

        public void Dispose()
        {
            iDisposeHandler.Dispose();
            // The watcher removes itself from the house through the network thread.
            iWatcher.Dispose();
            // The timer is cancelled before it is disposed, so a pending startup contact does not
            // fire.
            iTimer.Cancel();
            iTimer.Dispose();
            iJob.Dispose();
            iNextContact.Dispose();
        }

        public IWatchable<Job> Action
        {
            get
            {
                // The lock guards only the read of the field; the watchable itself is returned and
                // used outside it.
                using (iDisposeHandler.Lock())
                {
                    return (iJob);
                }
            }
        }

        public IWatchable<DateTime> NextContact
        {
            get
            {
                using (iDisposeHandler.Lock())
                {
                    return (iNextContact);
                }
            }
        }

        public void Refresh(bool aForceContact, Action<bool> aCallback)
        {
            using (iDisposeHandler.Lock())
            {
                // Cancelling the timer stops a pending startup contact from following this one.
                // The result goes to aCallback, not to the constructor's callback.
                iTimer.Cancel();
                Contact(aCallback);
            }
        }

        public bool RemindMeLater()
        {
            // This context does not offer remind-me-later.
            return (false);
        }

        private void Contact()
        {
            // Timer-driven results go to the callback given to the constructor.
            Contact(result => { iCallback(result); });
        }

        private void Contact(Action<bool> aCallback)
        {
            iNetwork.Schedule(() =>
            {
                // Unlike Registration, this contacts the service even when the product list is
                // empty.
                iJob.Update(Job.Empty);
                // Body example:
                // {"products":[{"sn":"…","roomName":"…","productName":"…","productImageUri":"…"}],"context":"tidal","installId":"…"},
                // with one entry per product in iRegistration.
                JsonObject outerRoot = new JsonObject();
                JsonArray products = new JsonArray();
                foreach (ITopologyRegistration tr in iRegistration)
                {
                    JsonObject jo = new JsonObject();
                    JsonString sn = new JsonString(tr.ProductId);
                    jo.Add("sn", sn);
                    jo.Add("roomName", tr.Room);
                    jo.Add("productName", tr.ModelName);
                    jo.Add("productImageUri", tr.ProductImageUri);
                    products.Add(jo);
                }
                outerRoot.Add("products", products);
                outerRoot.Add("context", "tidal");
                outerRoot.Add("installId", iInstallId);

                // The post runs off the network thread. Its continuation hands the reply to
                // ProcessResponse, which schedules the parsing back onto the network thread.
                Task<JsonValue> task = iRegistrationEndpoint.Post(outerRoot);
                task.ContinueWith(t =>
                {
                    try
                    {
                        // t.Result throws an AggregateException when the post failed, and the
                        // catch below handles it.
                        ProcessResponse(t.Result, aCallback);
                    }
                    catch (AggregateException ex)
                    {
                        // The callback gets false before the failure is handled; exception types
                        // other than these two are thrown again from the continuation.
                        aCallback(false);
                        ex.Handle(e =>
                        {
                            // Only web and argument errors are logged here and counted as handled.
                            if (e is System.Net.WebException || e is ArgumentException)
                            {
                                UserLog.Instance.Write("Registration contact failed " + e.Message);
                                return (true);
                            }
                            return (false);
                        });
                    }
                });
            });
        }

        private void ProcessResponse(JsonValue aJsonResponse, Action<bool> aCallback)
        {
            iNetwork.Schedule(() =>
            {
                Dictionary<string, ITopologyRegistration> dict = new Dictionary<string, ITopologyRegistration>();
                foreach (ITopologyRegistration tr in iRegistration)
                {
                    if (!dict.ContainsKey(tr.ProductId))
                    {
                        dict.Add(tr.ProductId, tr);
                    }
                }
                // A reply that is not an object leaves the job empty yet still reports success.
                if (aJsonResponse is JsonObject)
                {
                    JsonObject root = aJsonResponse as JsonObject;
                    String callback = null;
                    String banner = null;
                    foreach (KeyValuePair<string, JsonValue> jv in root)
                    {
                        if (jv.Key == "callback")
                        {
                            JsonString value = jv.Value as JsonString;
                            // Example: {"callback":"x","banner":""} gives callback "x" and banner
                            // null, because empty strings and non-string values are skipped.
                            if (value != null && !String.IsNullOrEmpty(value.Value))
                            {
                                callback = value.Value;
                            }
                        }
                        // Not chained with else: each key is checked on its own, and the last
                        // non-empty value wins.
                        if (jv.Key == "banner")
                        {
                            JsonString value = jv.Value as JsonString;
                            if (value != null && !String.IsNullOrEmpty(value.Value))
                            {
                                banner = value.Value;
                            }
                        }
                    }
                    // The job is replaced even when both values are null, so a reply with neither
                    // key yields a job holding no URLs rather than Job.Empty.
                    iJob.Update(new Job(callback, banner));
                }
                // Reached for every reply, whether or not it was an object.
                aCallback(true);
            });
        }

        private string GetStringValue(JsonObject aValue, string aKey)
        {
            JsonValue jv = aValue[aKey];
            if (jv != null)
            {
                JsonString jsonString = jv as JsonString;
                if (jsonString != null)
                {
                    return (jsonString.Value);
                }
            }
            return (null);
        }

        internal void SetRegistration(IEnumerable<ITopologyRegistration> aRegistration)
        {
            // A new list is built each time, so iRegistration never shares the caller's
            // collection.
            List<ITopologyRegistration> reg = new List<ITopologyRegistration>();
            foreach (ITopologyRegistration tr in aRegistration)
            {
                // Only players from this manufacturer are included.
                if (tr.ManufacturerName == kManufacturerPeldevio)
                {
                    // The match is exact and case-sensitive, so "peldevio" would be left out.
                    reg.Add(tr);
                }
            }
            iRegistration = reg;
        }

        /// <summary>
        /// Keeps the registration list in step with the house; a close empties it.
        /// </summary>
        private class RoomsWatcher : IWatcher<IEnumerable<ITopologyRegistration>>, IDisposable
        {
            private readonly DisposeHandler iDisposeHandler;
            private readonly TidalRegistration iRegistration;
            private readonly IStandardHouse iHouse;

            public RoomsWatcher(IStandardHouse aHouse, TidalRegistration aRegistration)
            {
                iDisposeHandler = new DisposeHandler();
                iHouse = aHouse;
                iRegistration = aRegistration;
                iHouse.Registrations.AddWatcher(this);
            }

            public void Dispose()
            {
                iDisposeHandler.Dispose();
                // Removal runs through the network's Execute, so it happens on the network thread.
                iHouse.Network.Execute(() => iHouse.Registrations.RemoveWatcher(this));
            }

            public void ItemOpen(string aId, IEnumerable<ITopologyRegistration> aValue)
            {
                // Both open and update replace the whole list with a filtered copy of aValue.
                iRegistration.SetRegistration(aValue);
            }

            public void ItemUpdate(string aId, IEnumerable<ITopologyRegistration> aValue, IEnumerable<ITopologyRegistration> aPrevious)
            {
                iRegistration.SetRegistration(aValue);
            }

            public void ItemClose(string aId, IEnumerable<ITopologyRegistration> aValue)
            {
                // An empty list means the next contact still posts, just with no products.
                iRegistration.SetRegistration(new List<ITopologyRegistration>());
            }
        }
    }
}
