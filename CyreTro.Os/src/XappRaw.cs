/*
 * An Xapp with no content of its own. Each tab is a plain XappTabHandler built from the tab
 * number, app name and session. Index and resource lookups return null for every LRI. No user is
 * needed, and Suspend, Resume and Dispose do nothing.
 */
using CyreTro.Os.App;

namespace CyreTro.Os
{
    /// <summary>
    /// An app that serves its tabs itself. The framework offers it no page, files or events: its
    /// tabs are bare.
    /// </summary>
    public class XappRaw : Xapp
    {
        private readonly IXappSender iSender;
        private readonly IXappRaw iXapp;

        public XappRaw(IXappSender aSender, IXappRaw aXapp)
        {
            iSender = aSender;
            iXapp = aXapp;
        }

        public override XappTabHandler CreateTab(uint aTab, string aApp, XappSession aSession, ILri aLri, Framework aFramework)
        {
            // Only the tab number, app name and session go into the handler.
            return new XappTabHandler(aTab, aApp, aSession);
        }

        public override IXappResource GetIndex(ILri aLri)
        {
            // The same null for every LRI, as for the other resource lookups.
            return null;
        }

        public override IXappResource GetResource(ILri aLri)
        {
            return null;
        }

        public override IXappResource GetModuleResource(string aModuleId, ILri aLri)
        {
            return null;
        }

        public override bool RequiresUser
        {
            // Tabs of this app open without a user.
            get { return false; }
        }

        public override void Suspend()
        {
        }

        public override void Resume()
        {
        }

        public override void Dispose()
        {
        }
    }
}
