/*
 * Builds and runs the main tab of the app: a header, a home view of sources, one view per music
 * source, a full-screen now playing overlay and a registration dialog, all placed under one root
 * container. The constructor's order matters. CreateControls makes the layout first, the Init
 * methods then add each source view to it, and only after that is Rooms created, because its
 * room-change callback passes the selected room to every view. A source can be chosen from the
 * home view, from the settings saved at startup or from the query options, and each path ends in
 * SelectSource. The Registration object and its bindings are created in ItemOpen, through the
 * watcher on the next-contact option. Dispose tears everything down, ending with the root.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;

using Peldevio.KazooLib.Lib;
using Peldevio.KazooLib.Services;
using Peldevio.KazooLib.Views;
using Peldevio.KazooLib.Widgets;

using ohLog;

using CyreTro.Org;
using CyreTro.Os.App;
using CyreTro.Runner.Framework;

namespace Peldevio.KazooLib
{
    /// <summary>
    /// Implements IWatcher&lt;string&gt; so it can be registered on the next-registration-contact
    /// option. Of the three watcher methods, only ItemOpen has a body.
    /// </summary>
    public class MainTab : IXappFormsTab, IDisposable, IWatcher<string>
    {
        /// <summary>
        /// Each Init method and CreateControls runs inside Lock(), and the focus callback goes
        /// through WhenNotDisposed. Dispose disposes this handler right after notifying the owner.
        /// </summary>
        readonly DisposeHandler iDisposeHandler;
        readonly AppTab iAppTab;
        readonly ILog iLog;
        readonly IPlatformRunnerOptions iPlatformRunnerOptions;
        readonly IImageScheduler iImageScheduler;
        readonly TabHandlers iHandlers;
        readonly IStandardHouse iStandardHouse;
        readonly StandardMedia iStandardMedia;
        /// <summary>
        /// Not readonly: ItemOpen creates it and Dispose clears it. Until ItemOpen runs it stays
        /// null.
        /// </summary>
        Registration iRegistration;
        readonly IAppVersion iAppVersion;
        readonly Rooms iRooms;
        /// <summary>
        /// Turns the "select" and "view" query options into source changes and now playing changes.
        /// It is disposed in Dispose.
        /// </summary>
        readonly Binding<IQueryOptions> iQueryTileBinding;
        readonly IMediaEndpointFavouritesManager iFavouritesManager;

        //Controls
        IContainerControl iMain;
        /// <summary>
        /// Apart from the playlists view, every source view is built by the constructor's Init
        /// calls. The music view lives inside iLayoutMediaView; the others sit directly in the
        /// layout's Middle.
        /// </summary>
        MusicView iMediaView;
        RadioView iRadioView;
        StreamingServiceView iTuneInView;
        StreamingServiceView iTidalView;
        StreamingServiceView iQobuzView;
        /// <summary>
        /// Built lazily on the first PLAYLISTS selection, so it can be null and every use checks
        /// for that.
        /// </summary>
        PlaylistsView iPlaylistsView;
        ExternalView iExternalView;
        JBorderLayout iLayoutMain;
        IContainerControl iLayoutMediaView;
        /// <summary>
        /// Non-null only while the now playing overlay is shown, and always set and cleared
        /// together with iPlayingView.
        /// </summary>
        IContainerControl iFullscreenContainer;
        SettingsView iSettingsView;
        IRoomController iRoomController;
        /// <summary>
        /// Set by the server callback in the settings view and passed on to the music view.
        /// </summary>
        IProxyMediaEndpoint iCurrentServer;
        HeaderWidget iHeaderWidget;

        /// <summary>
        /// The room callback clears these three flags. The next selection of the matching source
        /// then calls SetRoom again with the current room and sets the flag; later selections only
        /// show the view.
        /// </summary>
        bool iHasRadioBrowser;
        bool iHasExternalBrowser;
        bool iHasTuneInBrowser;

        HomeView iHomeView;
        MultiRoomView iMultiRoomView;
        NowPlayingView iPlayingView;
        /// <summary>
        /// This binding and the next one are created in ItemOpen and disposed and nulled in
        /// Dispose.
        /// </summary>
        Binding<Job> iActionBinding;
        Binding<DateTime> iNextContactBinding;
        /// <summary>
        /// Non-null while the registration dialog is on screen, so ShowRegistrationDialog never
        /// stacks a second one.
        /// </summary>
        RegistrationView iRegistrationView;

        readonly string iName;
        readonly string iPlatform;
        IAppHandler iAppHandler;

        /// <summary>
        /// One controller shared by the music, streaming and playlists views, disposed in Dispose.
        /// </summary>
        readonly PlaylistsController iPlaylists;

        TidalRegistrationController iTidalRegistrationController;

        /// <summary>
        /// The owner's callback. Dispose calls it first, passing this tab.
        /// </summary>
        readonly Action<IXappFormsTab> iDisposed;

        //CONSTRUCTOR
        public MainTab(IAppHandler aAppHandler, TabHandlers aHandlers, IStandardHouse aStandardHouse, string aName, IAppVersion aAppVersion, string aPlatform, IPlatformRunnerOptions aPlatformRunnerOptions, ILog aLog, KazooSettings aSettings, Action<IXappFormsTab> aDisposed)
        {
            iAppHandler = aAppHandler;
            iDisposeHandler = new DisposeHandler();
            iHandlers = aHandlers;
            iStandardHouse = aStandardHouse;
            iName = aName;
            iPlatform = aPlatform;
            iDisposed = aDisposed;
            iAppVersion = aAppVersion;
            iPlatformRunnerOptions = aPlatformRunnerOptions;
            // Supplies the music endpoints list that InitServerSelectorView passes to the settings
            // view.
            iStandardMedia = new StandardMedia(iAppHandler.TopologyNetwork, aLog);

            // This scheduler is handed to AppTab. It allows at most 10 requests with a zero sleep
            // period, and Dispose disposes it.
            iImageScheduler = iHandlers.Handler.CreateImageScheduler();
            iImageScheduler.EnableRequests = true;
            iImageScheduler.MaxRequests = 10;
            iImageScheduler.SleepPeriod = TimeSpan.FromMilliseconds(0);

            iLog = aLog;

            // CreateControls makes this the handler's root. The layout is its first child; the
            // overlays (now playing, registration, messages) are added after it as later children.
            iMain = iHandlers.Handler.CreateContainer().WithClass("full-height common-background view-modal-container");
            // AppTab must exist before CreateControls and the Init methods, which all read its
            // settings, network and handlers.
            iAppTab = new AppTab(aHandlers, iAppHandler.TopologyNetwork, iLog, iImageScheduler, aSettings, aPlatformRunnerOptions);
            iFavouritesManager = new MediaEndpointFavouritesManager();

            iPlaylists = new PlaylistsController(iAppTab.Network, iAppTab.Log,
                                                 iAppHandler.FolderWatcherManager, iAppHandler.DataRoot,
                                                 iAppTab.Network.TagManager, iFavouritesManager);

            // Has to run before the Init calls, because they add into iLayoutMain.Middle and
            // iLayoutMediaView, which it creates.
            CreateControls();

            // Registering here means ItemOpen receives the stored next-contact value and builds
            // the Registration.
            iPlatformRunnerOptions.WatchableNextRegistrationContactOption.AddWatcher(this);

            // The music view and the streaming views take iPlaylists and iFavouritesManager, so
            // both are created above.
            InitMediaView();
            InitRadioView();
            InitTuneInView();
            InitExternalView();
            InitMultiroomView();
            // Creates the settings view, whose server callback sets the server on the music view.
            InitServerSelectorView();
            InitQobuzView();
            InitTidalView();



            // The callback handles each room change, including a null room. It resets the browser
            // flags and calls SetRoom on every view that exists.
            iRooms = new Rooms(aStandardHouse, (IRoomController room) =>
            {
                if (room != null)
                {
                    iLog.Write("Room selected: {0}\n", room.Name);
                }
                else
                {
                    iLog.Write("No room selected\n");
                }

                iRoomController = room;

                iHasRadioBrowser = false;
                iHasTuneInBrowser = false;
                iHasExternalBrowser = false;

                iMediaView.SetRoom(room);
                iRadioView.SetRoom(room);
                iTidalView.SetRoom(room);
                iQobuzView.SetRoom(room);
                iTuneInView.SetRoom(room);
                // The playlists view may not be built yet; SelectSource calls SetRoom on it when
                // it creates it.
                if (iPlaylistsView != null)
                {
                    iPlaylistsView.SetRoom(room);
                }
                iExternalView.SetRoom(room);
                iHomeView.SetRoom(room);
                iHeaderWidget.SetRoom(room);

                // The now playing view exists only while the overlay is shown, and ShowNowPlaying
                // sets its room when it builds it.
                if (iPlayingView != null)
                {
                    iPlayingView.SetRoom(iRoomController);
                }
            }, iPlatformRunnerOptions, aLog);

            // Header and home view get the Rooms object only now, since it is built after them.
            iHeaderWidget.SetRooms(iRooms);
            iHomeView.SetRooms(iRooms);

            // Going home saves CurrentSourceType NONE, so the next start also opens on the home
            // view.
            iHeaderWidget.Home += (s, e) =>
            {
                GoHome();
                // Builds a new settings value from the current one with only CurrentSourceType
                // changed, then stores it.
                iAppTab.Settings.MainTabSettings.Update(new MainTabSettings(iAppTab.Settings.MainTabSettings.Settings.Value)
                {
                    CurrentSourceType = SourceType.NONE
                });
            };
            // The overlay opens only once a room is selected; otherwise the click does nothing.
            iHeaderWidget.NowPlayingClicked += (s, e) =>
            {
                if (iRoomController != null)
                {
                    ShowNowPlaying();
                    iAppTab.Settings.MainTabSettings.Update(new MainTabSettings(iAppTab.Settings.MainTabSettings.Settings.Value)
                    {
                        NowPlayingView = true
                    });
                }
            };

            // Body must be set before the focus callback and PreloadCss below use it.
            iAppTab.Body = iHandlers.HandlerOhJ.CreateBody();

            iPlatformRunnerOptions.FocusChanged = aFocus =>
            {
                System.Console.WriteLine("FocusChanged: " + aFocus);

                // Need to ensure MainTab is disposing or has been disposed before
                // manually accessing Body.  Otherwise a race condition could occur
                // if disposing MainTab on a different thread.
                iDisposeHandler.WhenNotDisposed(() =>
                {
                    iAppTab.Body.SetFocused(aFocus);
                });
            };

            // Preloads the style classes for each volume dial state before any dial is shown.
            iAppTab.Body.PreloadCss(
                "volumedial-background-preload",
                "volumedial-mask-preload",
                "volumedial-handle-active-preload",
                "volumedial-handle-disabled-preload",
                "volumedial-handle-hover-preload",
                "volumedial-handle-pressed-preload",
                "volumedial-inner-enabled-preload",
                "volumedial-inner-disabled-preload",
                "volumedial-leftprogress-enabled-preload",
                "volumedial-leftprogress-hover-preload",
                "volumedial-leftprogress-pressed-preload",
                "volumedial-leftprogress-disabled-preload",
                "volumedial-rightprogress-enabled-preload",
                "volumedial-rightprogress-hover-preload",
                "volumedial-rightprogress-pressed-preload",
                "volumedial-rightprogress-disabled-preload"
            );

            // Restores the source saved at startup. NONE leaves the home view showing. Restored
            // selections are not saved again.
            SourceType currentSource = aSettings.MainTabSettings.Settings.Value.CurrentSourceType;
            if (currentSource != SourceType.NONE)
            {
                SelectSource(currentSource);
            }

            // The overlay is restored after the source, so it opens above the restored view.
            if (aSettings.MainTabSettings.Settings.Value.NowPlayingView)
            {
                ShowNowPlaying();
            }

            // Values are lowercased before matching, so select=Radio picks RADIO. Empty or unknown
            // values change nothing. Unlike home view selections, these are not written to
            // settings.
            iQueryTileBinding = new Binding<IQueryOptions>(aPlatformRunnerOptions.WatchableQueryOption, (aQuery) =>
            {
                if (aQuery.Contains("select"))
                {
                    string select = aQuery["select"].ToLowerInvariant();
                    if (select != String.Empty)
                    {
                        switch (select)
                        {
                            case "music":
                                SelectSource(SourceType.MUSICLIBRARY);
                                break;
                            case "playlists":
                                SelectSource(SourceType.PLAYLISTS);
                                break;
                            case "radio":
                                SelectSource(SourceType.RADIO);
                                break;
                            case "tunein":
                                SelectSource(SourceType.TUNEIN);
                                break;
                            case "tidal":
                                SelectSource(SourceType.TIDAL);
                                break;
                            case "qobuz":
                                SelectSource(SourceType.QOBUZ);
                                break;
                            case "multiroom":
                                SelectSource(SourceType.MULTIROOM);
                                break;
                            // The query value "inputs" maps to the EXTERNAL source.
                            case "inputs":
                                SelectSource(SourceType.EXTERNAL);
                                break;
                        }
                    }
                }
                // "view" is read after "select", so one query can pick a source and open or close
                // the overlay.
                if (aQuery.Contains("view"))
                {
                    string view = aQuery["view"].ToLowerInvariant();
                    if (view != String.Empty)
                    {
                        switch (view)
                        {
                            case "fullscreenheaderinfo":
                                ShowNowPlaying();
                                break;
                            case "main":
                                HideNowPlaying();
                                break;
                        }
                    }
                }
            });
        }

        /// <summary>
        /// Calls HideNowPlaying first, so a second show replaces the overlay instead of adding
        /// another. Each show builds a fresh container, close button and view.
        /// </summary>
        void ShowNowPlaying()
        {
            HideNowPlaying();
            iFullscreenContainer = iHandlers.Handler.CreateContainer().WithClass("full-screen common-background nowplaying-dialog");
            JButton hideButton = iAppTab.TabHandler.HandlerOhJ.CreateButton(string.Empty).WithClass("hide-button icon-Close common-link");
            // Closing with the button also saves NowPlayingView false, so the overlay is not
            // restored at the next start.
            hideButton.Vclick += (s2, e2) =>
            {
                HideNowPlaying();
                iAppTab.Settings.MainTabSettings.Update(new MainTabSettings(iAppTab.Settings.MainTabSettings.Settings.Value)
                {
                    NowPlayingView = false
                });
            };

            iFullscreenContainer.Add(hideButton);
            iMain.Add(iFullscreenContainer);

            // A new now playing view is built on every show, and HideNowPlaying disposes it;
            // the Rooms callback reaches it only while it is shown.
            iPlayingView = new NowPlayingView(iAppTab, iFavouritesManager);
            // A Hide raised by the view itself is handled the same way as the close button.
            iPlayingView.Hide += (s, e) =>
            {
                HideNowPlaying();
                iAppTab.Settings.MainTabSettings.Update(new MainTabSettings(iAppTab.Settings.MainTabSettings.Settings.Value)
                {
                    NowPlayingView = false
                });
            };
            iFullscreenContainer.Add(iPlayingView);
            // Uses the room held at show time; later changes arrive through the Rooms callback
            // while the overlay exists.
            iPlayingView.SetRoom(iRoomController);
        }

        /// <summary>
        /// Does nothing when no overlay is shown. Otherwise it removes the container from iMain and
        /// disposes and clears the view, so both fields return to null together.
        /// </summary>
        void HideNowPlaying()
        {
            if (iFullscreenContainer != null)
            {
                Helper.FindAndRemoveChild(iMain, iFullscreenContainer);
                iFullscreenContainer = null;
                iPlayingView.Dispose();
                iPlayingView = null;
            }
        }

        /// <summary>
        /// Hides the media container and every source view, then shows the home view. The now
        /// playing overlay is left as it is.
        /// </summary>
        void GoHome()
        {
            iLayoutMediaView.Visible = false;
            iMediaView.Hide();
            iRadioView.Hide();
            iTuneInView.Hide();
            iTidalView.Hide();
            iQobuzView.Hide();
            if (iPlaylistsView != null)
            {
                iPlaylistsView.Hide();
            }
            iExternalView.Hide();
            iMultiRoomView.Hide();
            iHomeView.Show();

            // Refreshes Body once, after all visibility changes are made.
            iAppTab.Body.Refresh();
        }

        /// <summary>
        /// Shows the dialog only when none is on screen. Closing it removes it from iMain and
        /// clears the field so the next call builds a new one.
        /// </summary>
        void ShowRegistrationDialog()
        {
            if (iRegistrationView == null)
            {
                iRegistrationView = new RegistrationView(iAppTab, iRegistration);
                iMain.Add(iRegistrationView);

                iRegistrationView.Dialog.Close += (ds, de) =>
                {
                    Helper.FindAndRemoveChild(iMain, iRegistrationView);
                    iRegistrationView = null;
                };
            }
        }

        //__________________________________________________________________________________________________________________

        public void CreateControls()
        {
            // Builds the frame: the header in Top, and the home view plus a hidden media container
            // in Middle. The source views are added to Middle later.
            using (iDisposeHandler.Lock())
            {
                // The top region is fixed at 65px for the header, and SpeedMs is 0.
                iLayoutMain = iHandlers.HandlerOhJ.CreateBorderLayout(new JBorderLayoutOptions
                {
                    SpeedMs = 0,
                    TopHeight = "65px"
                })
                .WithClass("full-height wrapper");


                iHeaderWidget = new HeaderWidget(iAppTab, iPlatformRunnerOptions, iLog);
                // AppTab keeps a reference to the header so other parts that hold AppTab can reach
                // it.
                iAppTab.HeaderWidget = iHeaderWidget;
                iLayoutMain.Top.Add(iHeaderWidget);

                //Set up home view
                iHomeView = new HomeView(iAppTab, iStandardHouse, iAppHandler);
                iLayoutMain.Middle.Add(iHomeView);

                iLayoutMediaView = iHandlers.Handler.CreateContainer().WithClass("full-height");
                // Stays hidden until MUSICLIBRARY is selected, since it only holds the music view.
                iLayoutMediaView.Visible = false;
                iLayoutMain.Middle.Add(iLayoutMediaView);

                // iMain becomes the root before the layout is added into it.
                iHandlers.Handler.SetRoot(iMain);
                iMain.Add(iLayoutMain);

                // Selections from the home view are saved as CurrentSourceType, so they are
                // restored at startup.
                iHomeView.SourceSelected += (s, e) =>
                {
                    SelectSource(e.SourceType);

                    // Update settings
                    iAppTab.Settings.MainTabSettings.Update(new MainTabSettings(iAppTab.Settings.MainTabSettings.Settings.Value)
                    {
                        CurrentSourceType = e.SourceType
                    });
                };

                // Initialised after both regions have their children.
                iLayoutMain.Init();
            }
        }

        /// <summary>
        /// Checks that the views it needs exist, logs a SelectSource event, hides the home view and
        /// every source view, then shows only the chosen one. For example, RADIO the first time
        /// after a room change calls SetRoom on the radio view, then shows it.
        /// </summary>
        void SelectSource(SourceType aSourceType)
        {
            Do.Assert(iHeaderWidget != null, "Bug #1312: iHeaderWidget is null");
            Do.Assert(iHomeView != null, "Bug #1312: iHomeView is null");
            Do.Assert(iHomeView.Container != null, "Bug #1312: iHomeView.Container is null");
            Do.Assert(iLayoutMediaView != null, "Bug #1312: iLayoutMediaView is null");
            Do.Assert(iMediaView != null, "Bug #1312: iMediaView is null");
            Do.Assert(iRadioView != null, "Bug #1312: iRadioView is null");
            Do.Assert(iExternalView != null, "Bug #1312: iExternalView is null");
            Do.Assert(iMultiRoomView != null, "Bug #1312: iMultiRoomView is null");
            Do.Assert(iLayoutMain != null, "Bug #1312: iLayoutMain is null");

            // The event records the enum name as the SourceType value, for example "TIDAL".
            iAppHandler.Track("SelectSource", new Dictionary<string, string> { { "SourceType", aSourceType.ToString() } });

            // Enables the header's home control now that a source is showing.
            iHeaderWidget.EnableHome();

            iHomeView.Container.Visible = false;
            // Hidden here too; only the MUSICLIBRARY case shows it again.
            iLayoutMediaView.Visible = false;
            iMediaView.Hide();
            iRadioView.Hide();
            iTuneInView.Hide();
            iTidalView.Hide();
            iQobuzView.Hide();
            if (iPlaylistsView != null)
            {
                iPlaylistsView.Hide();
            }
            iExternalView.Hide();
            iMultiRoomView.Hide();

            switch (aSourceType)
            {
                case SourceType.MUSICLIBRARY:
                    iLayoutMediaView.Visible = true;
                    iMediaView.Show();
                    break;
                case SourceType.PLAYLISTS:
                    // First PLAYLISTS selection builds the view and gives it the current room,
                    // which may be null.
                    if (iPlaylistsView == null)
                    {
                        InitPlaylistsView();
                        iPlaylistsView.SetRoom(iRoomController);
                    }
                    iPlaylistsView.Show();
                    break;
                case SourceType.RADIO:
                    if (!iHasRadioBrowser)
                    {
                        iHasRadioBrowser = true;
                        iRadioView.SetRoom(iRoomController);
                    }
                    iRadioView.Show();
                    break;
                case SourceType.TUNEIN:
                    if (!iHasTuneInBrowser)
                    {
                        iHasTuneInBrowser = true;
                        iTuneInView.SetRoom(iRoomController);
                    }
                    iTuneInView.Show();
                    break;
                // Tidal and Qobuz receive rooms only from the Rooms callback, so they have no
                // flag.
                case SourceType.TIDAL:
                    iTidalView.Show();
                    break;
                case SourceType.QOBUZ:
                    iQobuzView.Show();
                    break;
                case SourceType.EXTERNAL:
                    if (!iHasExternalBrowser)
                    {
                        iHasExternalBrowser = true;
                        iExternalView.SetRoom(iRoomController);
                    }
                    iExternalView.Show();
                    break;
                case SourceType.MULTIROOM:
                    // The multiroom case passes the current Rooms object to the multiroom view.
                    iMultiRoomView.SetRooms(iRooms);
                    break;
            }
        }

        public void InitMediaView()
        {
            using (iDisposeHandler.Lock())
            {
                iMediaView = new MusicView(iAppTab, iAppTab.Settings.MusicViewSettings, iPlatformRunnerOptions, "view-media", "Find Music", iPlaylists, iFavouritesManager, false);
                // Added to the media container, so hiding iLayoutMediaView hides it along with the
                // container.
                iLayoutMediaView.Add(iMediaView);
            }
        }
        public void InitRadioView()
        {
            using (iDisposeHandler.Lock())
            {
                iRadioView = new RadioView(iAppTab);
                iLayoutMain.Middle.Add(iRadioView);
            }
        }

        public void InitTuneInView()
        {
            using (iDisposeHandler.Lock())
            {
                TuneInService tuneInService = new TuneInService(iAppTab, iLog);
                // TuneIn gets no registration controller (null), unlike Tidal.
                iTuneInView = new StreamingServiceView(iAppTab, iAppTab.Settings.TuneInViewSettings, iPlatformRunnerOptions, iPlaylists, tuneInService, null, iFavouritesManager);
                iLayoutMain.Middle.Add(iTuneInView);
            }
        }

        public void InitPlaylistsView()
        {
            using (iDisposeHandler.Lock())
            {
                iPlaylistsView = new PlaylistsView(iAppTab, iAppTab.Settings.PlaylistsMusicViewSettings, iPlatformRunnerOptions, iPlaylists, iFavouritesManager);
                iLayoutMain.Middle.Add(iPlaylistsView);
            }
        }

        public void InitTidalView()
        {
            using (iDisposeHandler.Lock())
            {
                // The same install id goes to the Tidal service and to its registration
                // controller.
                string installId = iPlatformRunnerOptions.InstallId;
                TidalService tidalService = new TidalService(iAppTab, installId, iLog);

                // The version string is "Major.Minor.Build", for example 4.2.17, and ItemOpen
                // builds the same endpoint values.
                iTidalRegistrationController = new TidalRegistrationController(iAppTab, installId, iStandardHouse,
                                                                       new RegistrationEndpointPeldevio(iName, string.Format("{0}.{1}.{2}", iAppVersion.Major, iAppVersion.Minor, iAppVersion.Build), iPlatform));

                iTidalView = new StreamingServiceView(iAppTab, iAppTab.Settings.TidalMusicViewSettings, iPlatformRunnerOptions, iPlaylists, tidalService, iTidalRegistrationController, iFavouritesManager);
                iLayoutMain.Middle.Add(iTidalView);
            }
        }

        public void InitQobuzView()
        {
            using (iDisposeHandler.Lock())
            {
                string installId = iPlatformRunnerOptions.InstallId;
                QobuzService qobuzService = new QobuzService(iAppTab, iLog);

                iQobuzView = new StreamingServiceView(iAppTab, iAppTab.Settings.QobuzMusicViewSettings, iPlatformRunnerOptions, iPlaylists, qobuzService, null, iFavouritesManager);
                iLayoutMain.Middle.Add(iQobuzView);
            }
        }

        public void InitExternalView()
        {
            using (iDisposeHandler.Lock())
            {
                iExternalView = new ExternalView(iAppTab);
                iLayoutMain.Middle.Add(iExternalView);
            }
        }

        public void InitMultiroomView()
        {
            using (iDisposeHandler.Lock())
            {
                // Choosing an entry in the multiroom view returns home and saves NONE, just as the
                // header's home control does.
                iMultiRoomView = new MultiRoomView(iAppTab, iStandardHouse.HasMultiroom, iLog);
                iMultiRoomView.Selected += (s, e) =>
                {
                    GoHome();
                    iAppTab.Settings.MainTabSettings.Update(new MainTabSettings(iAppTab.Settings.MainTabSettings.Settings.Value)
                    {
                        CurrentSourceType = SourceType.NONE
                    });
                };
                iLayoutMain.Middle.Add(iMultiRoomView);
            }
        }

        public void InitServerSelectorView()
        {
            using (iDisposeHandler.Lock())
            {
                // The server callback stores the chosen server and passes it straight to the music
                // view.
                iSettingsView = new SettingsView(iAppTab,
                                                 iAppHandler.MediaNetwork.Subnets, iAppHandler.MediaNetwork.Adapter,
                                                 iStandardMedia, iAppVersion, iPlatformRunnerOptions,
                                                 iStandardMedia.MusicEndpoints, (server) =>
                {
                    iCurrentServer = server;
                    iMediaView.SetServer(iCurrentServer);
                }, iAppHandler);

                // Opens the registration dialog and then calls Refresh(true, ...). A false result
                // adds a message to iMain, and the message removes itself through its callback.
                iSettingsView.RegisterClicked += (s, e) =>
                {
                    ShowRegistrationDialog();
                    iRegistration.Refresh(true, (result) =>
                    {
                        if (!result)
                        {
                            var message = new MessageWidget(iAppTab, "Unable to register at this time.  Please try again later.", (m) =>
                            {
                                Helper.FindAndRemoveChild(iMain, m);
                                m = null;
                            });
                            iMain.Add(message);
                        }
                    });
                };
            }
        }

        //_____________________________________________________________
        public void Dispose()
        {
            // Order matters: notify the owner, stop the dispose handler and Rooms so no more focus
            // or room callbacks reach views, drop the bindings and watcher, then remove views,
            // shared services, Body, layout and root.
            iLog.Write("MainTab Disposed\n");

            iDisposed(this);

            iDisposeHandler.Dispose();

            // Disposed before the views are nulled, so no room callback reaches a cleared field.
            iRooms.Dispose();

            if (iQueryTileBinding != null)
            {
                iQueryTileBinding.Dispose();
            }
            if (iMultiRoomView != null)
            {
                Helper.FindAndRemoveChild(iLayoutMain.Middle, iMultiRoomView);
                iMultiRoomView = null;
            }
            if (iRegistrationView != null)
            {
                Helper.FindAndRemoveChild(iMain, iRegistrationView);
                iRegistrationView = null;
            }
            if (iActionBinding != null)
            {
                iActionBinding.Dispose();
                iActionBinding = null;
            }
            if (iNextContactBinding != null)
            {
                iNextContactBinding.Dispose();
                iNextContactBinding = null;
            }
            // Undoes the AddWatcher call in the constructor.
            iPlatformRunnerOptions.WatchableNextRegistrationContactOption.RemoveWatcher(this);

            if (iRegistration != null)
            {
                iRegistration.Dispose();
                iRegistration = null;
            }
            // The settings view is not guarded by a null check, since the constructor always
            // creates it.
            iSettingsView.Dispose();
            iSettingsView = null;
            Helper.FindAndRemoveChild(iLayoutMain.Middle, iHomeView);
            iHomeView = null;
            // Same steps as HideNowPlaying, for an overlay still open at dispose time.
            if (iFullscreenContainer != null)
            {
                Helper.FindAndRemoveChild(iMain, iFullscreenContainer);
                iPlayingView.Dispose();
                iPlayingView = null;
                iFullscreenContainer = null;
            }
            // The music view is removed from the media container before the container leaves
            // Middle.
            Helper.FindAndRemoveChild(iLayoutMediaView, iMediaView);
            iMediaView = null;
            Helper.FindAndRemoveChild(iLayoutMain.Middle, iLayoutMediaView);
            Helper.FindAndRemoveChild(iLayoutMain.Middle, iRadioView);
            iRadioView = null;
            Helper.FindAndRemoveChild(iLayoutMain.Middle, iTuneInView);
            iTuneInView = null;
            Helper.FindAndRemoveChild(iLayoutMain.Middle, iTidalView);
            iTidalView = null;
            iTidalRegistrationController.Dispose();
            iTidalRegistrationController = null;
            Helper.FindAndRemoveChild(iLayoutMain.Middle, iQobuzView);
            iQobuzView = null;
            if (iPlaylistsView != null)
            {
                Helper.FindAndRemoveChild(iLayoutMain.Middle, iPlaylistsView);
                iPlaylistsView = null;
            }
            Helper.FindAndRemoveChild(iLayoutMain.Top, iHeaderWidget);
            iHeaderWidget = null;
            Helper.FindAndRemoveChild(iLayoutMain.Middle, iExternalView);
            iExternalView = null;
            // The shared controller and favourites manager are disposed only after every view that
            // uses them is removed.
            iPlaylists.Dispose();
            iFavouritesManager.Dispose();
            iImageScheduler.Dispose();

            iStandardMedia.Dispose();

            // Body is cleared on AppTab as well, after the focus callback has been cut off by the
            // dispose handler.
            iAppTab.Body.Dispose();
            iAppTab.Body = null;
            iLayoutMain.Dispose();
            iLayoutMain = null;

            // The root goes last, after every child it held has been removed.
            iMain.Dispose();
            iMain = null;
        }

        public void ItemClose(string aId, string aValue)
        {
            
        }

        /// <summary>
        /// Builds the Registration from the stored next-contact text, parsed with the "r" (RFC
        /// 1123) format. A null or empty value sets the contact to seven days from now; text in any
        /// other format makes ParseExact throw.
        /// </summary>
        public void ItemOpen(string aId, string aValue)
        {
            DateTime nextContact;
            if (!string.IsNullOrEmpty(aValue))
            {
                nextContact = DateTime.ParseExact(aValue, "r", CultureInfo.InvariantCulture);
            }
            else
            {
                nextContact = DateTime.Now.AddDays(7); // one week from now
            }

            // The endpoint uses the same name, "Major.Minor.Build" version and platform as the
            // Tidal registration controller.
            iRegistration = new Registration(iStandardHouse,
                                 new RegistrationEndpointPeldevio(iName, string.Format("{0}.{1}.{2}", iAppVersion.Major, iAppVersion.Minor, iAppVersion.Build), iPlatform),
                                 nextContact, false, iPlatformRunnerOptions.InstallId);

            // Whenever the registration action carries a URL, the dialog is shown; it is never
            // stacked.
            iActionBinding = new Binding<global::Peldevio.KazooLib.Lib.Job>(iRegistration.Action, (action) =>
            {
                if (action.Url != null)
                {
                    ShowRegistrationDialog();
                }
            });

            // Each new contact time is written back in the same "r" format that ItemOpen parses,
            // so the stored value can be read again at the next open.
            iNextContactBinding =
                new Binding<DateTime>(iRegistration.NextContact,
                                                      datetime =>
                {
                    iPlatformRunnerOptions.SetNextRegistrationContactOption(datetime.ToString("r"));
                    iLog.Write("Next registration contact date: {0}\n", datetime.ToString("r"));
                });
        }

        public void ItemUpdate(string aId, string aValue, string aPrevious)
        {
        }
    }
}
