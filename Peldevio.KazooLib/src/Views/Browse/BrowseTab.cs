/*
 * Represents one named browse tab. It registers the tab on a tab widget and asks for a media
 * session. When a session arrives, it builds a snapshot provider for that session, and it
 * navigates the shared tab browser to that data once the tab has been opened. Navigation also
 * happens when the tab is clicked, or when Open is called while a session exists. Each new session
 * disposes the one before it, and a session that arrives after Dispose is disposed at once.
 */
using System;

using ohApp = CyreTro.Os.App;
using Peldevio.KazooLib.Lib;
using Peldevio.KazooLib.Widgets;
using Peldevio.KazooLib.Views.ContentView;

namespace Peldevio.KazooLib.Views.Browse
{
    public class BrowseTab : IDisposable
    {
        private readonly ContentTabBrowser iContentTabBrowser;
        private readonly string iName;
        private ohApp.IMediaEndpointSession iSession; 
        private ISnapshotProvider<ohApp.IMediaDatum> iData;
        /// <summary>
        /// This is set by Open and never cleared, so every later session also navigates straight
        /// away.
        /// </summary>
        private bool iOpen;

        private bool iDisposed;
        private Action<string> iTabSelected;
        private TabWidget iTabWidget;

        public BrowseTab(AppTab aAppTab, TabWidget aTabWidget, ohApp.IProxyMediaEndpoint aMediaEndpoint, ContentTabBrowser aContentTabBrowser, string aName, 
            Action<string> aTabSelected, CreateSessionActionWidget aCreateSessionActionWidget, 
            Func<ohApp.IMediaEndpointSession, ISnapshotProvider<ohApp.IMediaDatum>> aCreateSnapshotProvider)
        {
            iContentTabBrowser = aContentTabBrowser;
            iTabWidget = aTabWidget;
            iName = aName;
            iTabSelected = aTabSelected;
            iDisposed = false;
            iOpen = false;

            aCreateSessionActionWidget.Create("BrowseTab.BrowseTab", delegate(ohApp.IMediaEndpointSession session)
            {
                if (!iDisposed)
                {
                    if (iSession != null)
                    {
                        // The previous session is disposed before its replacement and the new
                        // snapshot provider are stored.
                        iSession.Dispose();
                        iSession = null;
                    }

                    iSession = session;
                    iData = aCreateSnapshotProvider(iSession);

                    if (iOpen)
                    {
                        Navigate();
                    }
                }
                else
                {
                    // After Dispose no tab holds this session, so it is released here.
                    session.Dispose();
                }
            });

            aTabWidget.CreateTab(aName, delegate
            {
                if (!iDisposed)
                {
                    Navigate();
                }

                // The selection callback runs whether or not the tab has been disposed.
                aTabSelected(aName);
            });
        }

        private void Navigate()
        {
            // This saves the scroll position of the currently visible tab before the browser
            // switches to this one.
            iContentTabBrowser.PreserveVisibleTabScrollPosition();
            iContentTabBrowser.NavigateTab(iName, iData);
        }

        public string Name
        {
            get
            {
                return iName;
            }
        }

        public void Open()
        {
            iOpen = true;
            if (iSession != null)
            {
                Navigate();
            }
            // The tab strip highlights this tab even when no session has arrived yet and
            // navigation is deferred.
            iTabWidget.SetSelectedTab(iName);
        }

        public void Dispose()
        {
            // The flag is set first so that the session and click callbacks ignore any later work.
            iDisposed = true;
            if (iSession != null)
            {
                iSession.Dispose();
                iSession = null;
            }
        }
    }
}
