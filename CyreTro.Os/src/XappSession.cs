using System;
using System.Collections.Generic;
using System.Linq;

using CyreTro.Os.App;

namespace CyreTro.Os
{
    /// <summary>
    /// The tabs one browser has open, and the user it logged in as (null until then). Used on
    /// the watchable thread only.
    /// </summary>
    public class XappSession : IDisposable
    {
        private readonly string iId;
        private readonly Dictionary<uint, XappTabHandler> iTabs;

        public XappSession(string aId)
        {
            iId = aId;
            iTabs = new Dictionary<uint, XappTabHandler>();
        }

        public IWatchable<IUser> User { get; internal set; }

        public void AddTab(XappTabHandler aTab)
        {
            iTabs.Add(aTab.Id, aTab);
        }

        /// <summary>
        /// An unknown tab is ignored.
        /// </summary>
        public void RemoveTab(uint aTab)
        {
            XappTabHandler tab;
            if (iTabs.Remove(aTab, out tab))
            {
                tab.Dispose();
            }
        }

        public void RemoveApp(string aAppId)
        {
            foreach (var tab in iTabs.Values.Where(t => t.App == aAppId).ToList())
            {
                RemoveTab(tab.Id);
            }
        }

        /// <summary>
        /// An event for a tab this session does not have calls aRemoveTab.
        /// </summary>
        public void Receive(uint aTab, string aJson, Action aRemoveTab)
        {
            XappTabHandler tab;
            if (iTabs.TryGetValue(aTab, out tab))
            {
                tab.Receive(aJson);
            }
            else
            {
                aRemoveTab();
            }
        }

        public void Dispose()
        {
            foreach (uint tab in iTabs.Keys.ToList())
            {
                RemoveTab(tab);
            }
        }
    }
}
