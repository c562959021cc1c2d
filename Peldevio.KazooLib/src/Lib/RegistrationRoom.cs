/*
 * Keeps a scheduled conversation with a registration endpoint about the manufacturer's products
 * found in a house. A nested watcher follows the house's registration list and keeps a filtered
 * copy of it. A timer, Refresh, or the "refresh" command triggers Contact, which runs on the
 * network's scheduler, posts the products as JSON and passes the reply to ProcessResponse. The
 * reply can publish a Job (a URL for the user to act on) and move the next contact time. Both
 * values are exposed as watchables, and ProcessResponse uses that next-contact time to re-arm the
 * timer.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using CyreTro.Os.App;
using System.Threading.Tasks;

namespace Peldevio.KazooLib.Lib
{
    /// <summary>
    /// Describes an action for the user: a URL plus an optional banner URL. The protected
    /// constructor exists only to build Empty, whose fields are both null.
    /// </summary>
    public class Job
    {
        protected Job()
        {
            iUrl = null;
            iBannerUrl = null;
        }

        public Job(string aUrl, string aBannerUrl)
        {
            iUrl = aUrl;
            iBannerUrl = aBannerUrl;
        }

        public string Url { get { return iUrl; } }
        public string BannerUrl { get { return iBannerUrl; } }

        private readonly string iUrl;
        private readonly string iBannerUrl;

        /// <summary>
        /// Shared sentinel meaning "no action". Contact resets the watchable to it before each
        /// request.
        /// </summary>
        public static readonly Job Empty = new Job();
    }

    public class Registration : IRegistration, IMockable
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
        /// Filtered snapshot that SetRegistration replaces through the watcher. Contact,
        /// ProcessResponse and RemindMeLater all read it.
        /// </summary>
        private IEnumerable<ITopologyRegistration> iRegistration;
        
        /// <summary>
        /// SetRegistration keeps only registrations whose ManufacturerName equals this string
        /// exactly (ordinal, case-sensitive).
        /// </summary>
        private static readonly string kManufacturerPeldevio = "Peldevio";

        /// <summary>
        /// The order matters. The watchables exist before the watcher subscribes, and the timer
        /// exists before SetNextContact arms it. When aForceContact is true, the first contact is
        /// made after the startup wait whatever aNextContact says.
        /// </summary>
        public Registration(IStandardHouse aHouse, IRegistrationEndpoint aRegistrationEndpoint, DateTime aNextContact, bool aForceContact, string aInstallId)
        {
            iDisposeHandler = new DisposeHandler();
            iHouse = aHouse;
            iNetwork = aHouse.Network;
            iRegistrationEndpoint = aRegistrationEndpoint;
            iInstallId = aInstallId;

            iJob = new Watchable<Job>(aHouse.Network, "Job", Job.Empty);
            iNextContact = new Watchable<DateTime>(aHouse.Network, "NextContact", aNextContact);
            iWatcher = new RoomsWatcher(iHouse, this);
            // When the timer fires, it calls the parameterless Contact, which never overrides the
            // empty-list check and ignores the outcome.
            iTimer = new SafeTimer(Contact);
            SetNextContact(aForceContact, aNextContact);
        }

        /// <summary>
        /// The timer is cancelled before it is disposed, so no Contact is queued while the
        /// watchables are being disposed.
        /// </summary>
        public void Dispose()
        {
            iDisposeHandler.Dispose();
            iWatcher.Dispose();
            iTimer.Cancel();
            iTimer.Dispose();
            iJob.Dispose();
            iNextContact.Dispose();
        }

        public IWatchable<Job> Action
        {
            get
            {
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

        /// <summary>
        /// Any pending timer is cancelled first, so a manual contact replaces the scheduled one.
        /// The timer is re-armed only by the paths inside Contact and ProcessResponse.
        /// aForceContact becomes the overrideIgnore flag that is both sent to the service and used
        /// to bypass the empty-list check.
        /// </summary>
        public void Refresh(bool aForceContact, Action<bool> aCallback)
        {
            using (iDisposeHandler.Lock())
            {
                iTimer.Cancel();
                Contact(aForceContact, aCallback);
            }
        }

        public bool RemindMeLater()
        {
            return(iRegistrationEndpoint.RemindMeLater(iRegistration, iInstallId));
        }

        private void SetNextContact(DateTime aNextContact)
        {
            SetNextContact(false, aNextContact);
        }

        /// <summary>
        /// Publishes the new time first, then arms the timer. If the time has already passed, or a
        /// contact is forced, it fires after Config.kRegistrationDialogStartupWait. Otherwise it
        /// fires after the remaining milliseconds: a time 90 seconds ahead gives FireIn(90000).
        /// </summary>
        private void SetNextContact(bool aForceContact, DateTime aNextContact)
        {
            iNextContact.Update(aNextContact);
            TimeSpan delta = aNextContact.Subtract(DateTime.Now);
            if (delta.TotalMilliseconds < 0 || aForceContact)
            {
                iTimer.FireIn(Config.kRegistrationDialogStartupWait);
            }
            else
            {
                iTimer.FireIn((uint)delta.TotalMilliseconds);
            }
        }

        private void Contact()
        {
            Contact(false, result => { });
        }

        /// <summary>
        /// Runs on the network scheduler so that it reads iRegistration on the same thread that
        /// updates it. With no products and no override, it just re-arms the timer with the startup
        /// wait and reports false without calling the endpoint.
        /// </summary>
        private void Contact(bool aOverrideIgnore, Action<bool> aCallback)
        {
            iNetwork.Schedule(() =>
            {
                if (iRegistration.Count() == 0 && !aOverrideIgnore)
                {
                    iTimer.FireIn(Config.kRegistrationDialogStartupWait);
                    aCallback(false);
                    return;
                }
                // The previous Job is cleared before the request, so watchers stop showing a stale
                // action while the reply is pending.
                iJob.Update(Job.Empty);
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
                // The payload looks like
                // {"products":[{"sn","roomName","productName","productImageUri"}...],"overrideIgnore":bool,"installId":string},
                // with one product object per filtered registration.
                outerRoot.Add("overrideIgnore", aOverrideIgnore);
                outerRoot.Add("installId", iInstallId);

                Task<JsonValue> task = iRegistrationEndpoint.Post(outerRoot);
                // If Post's task faulted, reading t.Result throws AggregateException. The callback
                // then gets false, and only WebException and ArgumentException are logged and
                // treated as handled.
                task.ContinueWith(t =>
                {
                    try
                    {
                        ProcessResponse(t.Result, aCallback);
                    }
                    catch (AggregateException ex)
                    {
                        aCallback(false);
                        // Handle throws a new AggregateException for any inner exception whose
                        // predicate returns false, so other failures surface from this
                        // continuation.
                        ex.Handle(e =>
                        {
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

        /// <summary>
        /// Applies the reply on the network scheduler. A non-object reply changes nothing. Even so,
        /// the callback always gets true once this code runs, because true means "the service
        /// answered", not "it asked for something".
        /// </summary>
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
                if (aJsonResponse is JsonObject)
                {
                    JsonObject root = aJsonResponse as JsonObject;
                    foreach (KeyValuePair<string, JsonValue> jv in root)
                    {
                        if (jv.Key == "callback")
                        {
                            JsonString value = jv.Value as JsonString;
                            if (value != null && !String.IsNullOrEmpty(value.Value))
                            {
                                // A non-empty "callback" string becomes the new Job URL, with no
                                // banner. Anything else, including a non-string value, resets the
                                // Job to Empty.
                                iJob.Update(new Job(value.Value, null));
                            }
                            else
                            {
                                iJob.Update(Job.Empty);
                            }
                        }
                        else if (jv.Key == "nextCheckin")
                        {
                            JsonString value = jv.Value as JsonString;
                            if (value != null)
                            {
                                if (!String.IsNullOrEmpty(value.Value))
                                {
                                    try
                                    {
                                        // The "r" pattern is the RFC 1123 date format, parsed
                                        // culture-invariantly. On success, the timer is re-armed
                                        // for that time without forcing. A malformed date is
                                        // ignored, and the previous schedule is left as it was.
                                        DateTime dt = DateTime.ParseExact(value.Value, @"r", System.Globalization.CultureInfo.InvariantCulture);
                                        SetNextContact(dt);
                                    }
                                    catch { }
                                }
                            }
                        }
                    }
                }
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

        /// <summary>
        /// Builds a new list instead of keeping the caller's sequence, so later reads see a stable
        /// snapshot.
        /// </summary>
        internal void SetRegistration(IEnumerable<ITopologyRegistration> aRegistration)
        {
            List<ITopologyRegistration> reg = new List<ITopologyRegistration>();
            foreach (ITopologyRegistration tr in aRegistration)
            {
                if (tr.ManufacturerName == kManufacturerPeldevio)
                {
                    reg.Add(tr);
                }
            }
            iRegistration = reg;
        }

        /// <summary>
        /// Only the first element is checked, after lowercasing, so "Refresh" and "REFRESH" both
        /// match. An empty sequence makes First throw, and any other command throws
        /// NotSupportedException.
        /// </summary>
        public void Execute(IEnumerable<string> aValue)
        {
            string value = aValue.First().ToLowerInvariant();

            if (value == "refresh")
            {
                // A forced refresh whose callback cancels the timer once the contact finishes.
                // That includes a timer re-armed by the reply, so after this command no automatic
                // contact stays scheduled.
                Refresh(true, result => { iTimer.Cancel(); });
            }
            else
            {
                throw new NotSupportedException();
            }
        }

        /// <summary>
        /// Forwards changes to the house's registration list into SetRegistration. Subscribing in
        /// the constructor means the owner starts receiving updates as soon as the watcher exists.
        /// </summary>
        private class RoomsWatcher : IWatcher<IEnumerable<ITopologyRegistration>>, IDisposable
        {
            private readonly DisposeHandler iDisposeHandler;
            private readonly Registration iRegistration;
            private readonly IStandardHouse iHouse;

            public RoomsWatcher(IStandardHouse aHouse, Registration aRegistration)
            {
                iDisposeHandler = new DisposeHandler();
                iHouse = aHouse;
                iRegistration = aRegistration;
                iHouse.Registrations.AddWatcher(this);
            }

            public void Dispose()
            {
                iDisposeHandler.Dispose();
                // Unsubscribing goes through the network's Execute, so it happens on the network
                // thread rather than the disposing one.
                iHouse.Network.Execute(() => iHouse.Registrations.RemoveWatcher(this));
            }

            public void ItemOpen(string aId, IEnumerable<ITopologyRegistration> aValue)
            {
                iRegistration.SetRegistration(aValue);
            }

            public void ItemUpdate(string aId, IEnumerable<ITopologyRegistration> aValue, IEnumerable<ITopologyRegistration> aPrevious)
            {
                iRegistration.SetRegistration(aValue);
            }

            public void ItemClose(string aId, IEnumerable<ITopologyRegistration> aValue)
            {
                // When the list closes, an empty snapshot is stored, so Contact then skips the
                // endpoint unless overridden.
                iRegistration.SetRegistration(new List<ITopologyRegistration>());
            }
        }
    }
}
