/*
 * Builds and maintains a paged home screen of activity tiles for the current room, and raises
 * SourceSelected with the matching SourceType when most of those tiles are clicked. Bindings on
 * the house and the room set the iHas* flags. Every change goes through TilesChanged, which
 * empties the page, shows a spinner and signals a moderator whose callback is RefreshTiles.
 * RefreshTiles is queued through the topology network's Schedule; it builds the enabled tiles into
 * a pending list, may first read the configured-input presets from the watched snapshot, and then
 * passes the list to AddTiles, which appends a Settings tile and initialises the paged list.
 * Callers set the rooms and a room, Show creates the controls and bindings, and Dispose tears
 * everything down.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Peldevio.KazooLib.Lib;
using Peldevio.KazooLib.Services;
using CyreTro.Os.App;
using Peldevio.KazooLib.Widgets;
using CyreTro.Org;
using Peldevio.KazooLib; // imports Config

namespace Peldevio.KazooLib.Views
{
    /// <summary>
    /// Carries the SourceType of the tile that was clicked when HomeView raises SourceSelected.
    /// </summary>
    public class SourceTypeEventArgs : EventArgs
    {
        public SourceType SourceType { get; set; }
    }
    /// <summary>
    /// Also watches the room's configured-inputs snapshot; ItemOpen, ItemUpdate and ItemClose are
    /// that watcher's callbacks and keep iSnapshot current.
    /// </summary>
    public class HomeView : IControl, IWatcher<IWatchableSnapshot<IMediaPreset>>
    {
        private readonly IStandardHouse iHouse;

        /// <summary>
        /// Three-part layout: Top holds the subtitle, Middle holds the tile holder and the two
        /// paging arrows, and Bottom holds the page indicator.
        /// </summary>
        private JBorderLayout iContainer;
        private Rooms iRooms;
        private ITopologyNetwork iTopologyNetwork;


        /// <summary>
        /// Raised from the tile click handlers; nothing is raised when there are no subscribers.
        /// </summary>
        public event EventHandler<SourceTypeEventArgs> SourceSelected;

        /// <summary>
        /// Availability flags, written only by binding callbacks and read by RefreshTiles to decide
        /// which tiles to build. DisposeBindings leaves them unchanged, so a new room starts from
        /// the previous values until its own bindings report.
        /// </summary>
        private bool iHasBrowse;
        private bool iHasRadio;
        private bool iHasTidal;
        private bool iHasExternal;
        private bool iHasMultiroom;
        private bool iHasQobuz;
        private bool iHasTuneIn;

        private Binding<bool> iBrowseBinding;
        private Binding<bool> iRadioBinding;
        private Binding<bool> iExternalBinding;
        /// <summary>
        /// Binds the unconfigured-inputs snapshot; a non-zero Total turns the Inputs tile on. It is
        /// created and replaced inside the external-enabled callback.
        /// </summary>
        private Binding<IWatchableSnapshot<IMediaPreset>> iHasUnconfiguredExternalBinding;
        private readonly TabHandlers iHandlers;
        private AppTab iAppTab;

        private ILabelControl iSubTitleText;
        private Binding<bool> iHasMultiroomBinding;

        /// <summary>
        /// The configured-inputs snapshot this view is registered on as a watcher; RemoveWatcher
        /// must be called on it before it is replaced or dropped.
        /// </summary>
        private IWatchable<IWatchableSnapshot<IMediaPreset>> iWatchableSnapshot;
        /// <summary>
        /// Latest configured-inputs snapshot received through ItemOpen or ItemUpdate; each of its
        /// presets becomes a tile.
        /// </summary>
        private IWatchableSnapshot<IMediaPreset> iSnapshot;
        private JPagedList iPagedList;

        /// <summary>
        /// Built with RefreshTiles as its callback; TilesChanged signals it instead of calling
        /// RefreshTiles directly.
        /// </summary>
        private ModeratorWaitUntilQuiet iOnChangedModerator;

        /// <summary>
        /// Cancels the preset read started in RefreshTiles; it is cancelled or replaced when the
        /// snapshot changes, when the tiles are rebuilt and when the bindings are disposed.
        /// </summary>
        private CancellationTokenSource iCancellationTokenSource;
        private IContainerControl iCenteredContainer;
        private readonly IAppHandler iAppHandler;
        /// <summary>
        /// True once SetRoom has received a non-null room; it gates the room-dependent tiles and
        /// the creation of bindings in Show.
        /// </summary>
        private bool iHasRoom = false;
        private IContainerControl iIndicatorContainer;
        private IContainerControl iRightInd;
        private IContainerControl iLeftInd;

        /// <summary>
        /// Spinner shown while the tiles are being rebuilt; at most one exists, and it is held in
        /// iCenteredContainer.
        /// </summary>
        private IControl iLoader;

        /// <summary>
        /// Tiles built by the latest RefreshTiles pass that have not yet been handed to AddTiles; a
        /// new pass disposes any still left here.
        /// </summary>
        private IList<ContentItemView.ContentItemMenuTileView> iPendingTiles;

        /// <summary>
        /// Service bindings that need SetRoom after construction, unlike the Binding&lt;bool&gt;
        /// fields.
        /// </summary>
        private IControlBinding iTidalBinding;
        private IControlBinding iQobuzBinding;
        private IControlBinding iTuneInBinding;

        public HomeView(AppTab aAppTab, IStandardHouse aHouse, IAppHandler aAppHandler)
        {
            iAppTab = aAppTab;
            iHouse = aHouse;
            iAppHandler = aAppHandler;

            iHandlers = aAppTab.TabHandler;
            iTopologyNetwork = aAppTab.Network;

            // Fixed 40px top band for the subtitle and 110px bottom band for the page indicator;
            // Middle takes the rest.
            iContainer = (iHandlers.HandlerOhJ.CreateBorderLayout(new JBorderLayoutOptions() { TopHeight = "40px", BottomHeight = "110px" })).WithClass("full-height");

            iOnChangedModerator = new ModeratorWaitUntilQuiet(Config.kDefaultModeratedTimeout, RefreshTiles);

            ((JContainerControl)iContainer).Init();

            // CreateControls must run before RefreshTiles, because the rebuild writes
            // iSubTitleText and adds the spinner to iCenteredContainer.
            CreateControls();

            // iHasRoom is still false here, so this first pass ends in the no-room branch: it
            // shows "Searching for room..." beside the Settings tile, plus Multiroom if that flag
            // is already set.
            RefreshTiles();

            // This binding follows the house rather than a room, so it is created once here and
            // disposed only in Dispose, not in DisposeBindings.
            iHasMultiroomBinding = new Binding<bool>(iHouse.HasMultiroom, delegate (bool hasMultiroom)
            {
                iHasMultiroom = hasMultiroom;
                TilesChanged();
            });
        }

        /// <summary>
        /// Stores the room list and re-shows the view only when a room is already selected and the
        /// container is visible; otherwise the next Show or SetRoom picks the list up.
        /// </summary>
        public void SetRooms(Rooms aRooms)
        {
            iRooms = aRooms;
            if (iRooms != null && iCurrentRoom != null && iContainer.Visible)
            {
                Show();
            }
        }

        private IRoomController iCurrentRoom;

        /// <summary>
        /// Switches the view to another room or to none. The old room's bindings are disposed
        /// first, so the previous room can no longer change the flags.
        /// </summary>
        public void SetRoom(IRoomController aCurrentRoom)
        {
            DisposeBindings();
            iCurrentRoom = aCurrentRoom;
            iHasRoom = aCurrentRoom != null;

            // Both a room list and a room are needed. With a room but no list yet, the else branch
            // still shows the searching message even though iHasRoom is true.
            if (iRooms != null && iHasRoom)
            {
                iSubTitleText.Text = string.Empty;
                if (iContainer.Visible)
                {
                    // Show recreates the controls and binds to the new room; while the view is
                    // hidden, binding waits for the next Show.
                    Show();
                }
            }
            else
            {
                // With no room, no new bindings are made, and the rebuild shows only Multiroom (if
                // enabled) and Settings.
                TilesChanged();

                iSubTitleText.Text = "Searching for room...";
            }
        }

        /// <summary>
        /// Makes the view visible and, when a room is set, rebuilds the controls from scratch and
        /// binds to the room. CreateBindings ends with TilesChanged, so the tiles follow once the
        /// moderator calls back.
        /// </summary>
        public void Show()
        {
            Container.Visible = true;

            if (iHasRoom)
            {
                // Disposing first cancels any preset read and drops the old bindings before their
                // controls are replaced.
                DisposeBindings();

                CreateControls();

                CreateBindings();
            }
        }

        /// <summary>
        /// Replaces the Top and Middle contents with a fresh subtitle label and an empty tile
        /// holder. The spinner and indicator are removed first because they sit in areas about to
        /// be cleared; if iLoader stayed non-null, ShowLoader would never add a spinner to the new
        /// holder.
        /// </summary>
        private void CreateControls()
        {
            HideLoader();

            ClearIndicatorContainer();

            iContainer.Top.Clear();
            iContainer.Middle.Clear();

            iCenteredContainer = iHandlers.Handler.CreateContainer().WithClass("homeview-tiles clearfix full-height");
            var subTitleHolder = iHandlers.Handler.CreateContainer().WithClass("view-menu-subtitle ohjhcenter");
            iSubTitleText = iHandlers.Handler.CreateLabel("");
            subTitleHolder.Add(iSubTitleText);

            iContainer.Top.Add(subTitleHolder);
            iContainer.Middle.Add(iCenteredContainer);
        }

        /// <summary>
        /// Removes the page indicator from Bottom and nulls the field, which AddTiles asserts
        /// before it creates a new indicator.
        /// </summary>
        private void ClearIndicatorContainer()
        {
            if (iIndicatorContainer != null)
            {
                iContainer.Bottom.FindAndRemoveChild(iIndicatorContainer);
                iIndicatorContainer = null;
            }
        }

        /// <summary>
        /// The inner node carries the class that IndicatorSelector in AddTiles points at, so the
        /// paged list finds it by selector once it is in Bottom.
        /// </summary>
        private void CreateIndicatorContainer()
        {
            // indicator container
            iIndicatorContainer = iHandlers.Handler.CreateContainer().WithClass("view-home-indicator-container ohjhcenter");
            var n = iHandlers.Handler.CreateContainer().WithClass("view-home-indicator");
            iIndicatorContainer.Add(n);

            iContainer.Bottom.Add(iIndicatorContainer);
        }

        /// <summary>
        /// Undoes AddTiles: it empties the paged list, removes the arrows from Middle, empties the
        /// tile holder and drops the indicator. This part runs only while iPagedList is set, so a
        /// second call only blanks the subtitle and removes the spinner.
        /// </summary>
        private void ClearTiles()
        {
            if (iSubTitleText != null)
            {
                iSubTitleText.Text = string.Empty;
            }

            HideLoader();

            if (iPagedList != null)
            {
                iPagedList.Clear();

                // CreateControls may have cleared the middle area, arrows and all, already.
                if (iContainer.Middle.Contains(iLeftInd))
                {
                    iContainer.Middle.FindAndRemoveChild(iLeftInd);
                    iContainer.Middle.FindAndRemoveChild(iRightInd);
                }
                iCenteredContainer.Clear();

                ClearIndicatorContainer();

                // Nulling iPagedList is what lets AddTiles pass its assertion on the next rebuild.
                iPagedList = null;
            }
        }

        /// <summary>
        /// Precondition: ClearTiles has run since the last AddTiles, so no paged list or indicator
        /// exists. The tiles arrive with the "invisible" class and are revealed only after Init.
        /// </summary>
        private void AddTiles(IList<ContentItemView.ContentItemMenuTileView> aTiles)
        {
            HideLoader();

            Do.Assert(iPagedList == null);
            Do.Assert(iIndicatorContainer == null);

            // indicator container
            CreateIndicatorContainer();

            // The "view-home-indicator-left" and "-right" classes match PrevBtnSelector and
            // NextBtnSelector below; the arrows stay hidden until the list is initialised.
            iLeftInd = iHandlers.Handler.CreateContainer().WithClass("view-home-indicator-left icon-Arrow-Left common-link ohjcarousel-nav-inactive");
            iLeftInd.Visible = false;
            iContainer.Middle.Add(iLeftInd);

            iRightInd = iHandlers.Handler.CreateContainer().WithClass("view-home-indicator-right icon-Arrow-RIght common-link ohjcarousel-nav-inactive");
            iRightInd.Visible = false;
            iContainer.Middle.Add(iRightInd);

            // Each tile slot is 200 by 200 with an 18 margin and 80 of width padding; the
            // selectors tie the list to the arrows and the indicator created above.
            iPagedList = iHandlers.HandlerOhJ.CreatePagedList(new JPagedListOptions()
            {
                WidthPadding = 80,
                ItemHeight = 200,
                ItemWidth = 200,
                Margin = 18,
                PrevBtnSelector = ".view-home-indicator-left",
                NextBtnSelector = ".view-home-indicator-right",
                IndicatorSelector = ".view-home-indicator",
            }).WithClass("full-height view-home");

            // pagedlist container (holder)
            iCenteredContainer.Add(iPagedList);

            foreach (ContentItemView.ContentItemMenuTileView i in aTiles)
            {
                iPagedList.Add(i);
            }

            // always add settings item, since it is not dependant on loading status
            var settings = new ContentItemView.ContentItemMenuTileView(
                iHandlers,
              "view-menu-tile-primary common-text skin-setting-primary action-settings common-tile common-shadow",
              "",
              "Settings",
              string.Empty,
              true,
              false,
              false);

            settings.Container.AddClass("invisible");
            iPagedList.Add(settings);


            // Init runs while every tile is still invisible; all tiles are then revealed together,
            // for the reason given where the preset tiles are hidden.
            iPagedList.Init();

            foreach (ContentItemView.ContentItemMenuTileView i in aTiles)
            {
                i.Container.RemoveClass("invisible");
            }
            settings.Container.RemoveClass("invisible");

            // The arrows are revealed only after Init, together with the tiles.
            iLeftInd.Visible = true;
            iRightInd.Visible = true;
        }

        /// <summary>
        /// Rebuilds the tile list from the current flags and snapshot. The work is queued through
        /// the topology network's Schedule, so it reads the flags as they are when it runs, not as
        /// they were when the moderator fired.
        /// </summary>
        private void RefreshTiles()
        {
            iTopologyNetwork.Schedule(delegate
            {

                // A read from an earlier pass must not deliver into this one, so it is cancelled
                // first.
                if (iCancellationTokenSource != null)
                {
                    iCancellationTokenSource.Cancel();
                    iCancellationTokenSource = null;
                }

                // Clear pending tiles every time we are adding new to prevent loading twice
                if (iPendingTiles != null)
                {
                    // Only tiles never handed to AddTiles remain here, because each AddTiles call
                    // is followed by clearing the list, so tiles already on screen are not
                    // disposed.
                    foreach (var tile in iPendingTiles)
                    {
                        tile.Dispose();
                    }
                    iPendingTiles.Clear();
                }

                // Captured locally so the read callback can check that it still belongs to the
                // latest pass by comparing it with iPendingTiles.
                var pendingTiles = new List<ContentItemView.ContentItemMenuTileView>();
                iPendingTiles = pendingTiles;


                // Clearing and then showing the spinner leaves the state that the assertions below
                // and AddTiles expect.
                ClearTiles();

                ShowLoader();

                Do.Assert(iPagedList == null);
                Do.Assert(iIndicatorContainer == null);
                // Tile order follows the code: My Music, My Playlists, Tidal, TuneIn, Qobuz,
                // Radio, then Multiroom, Inputs, the configured presets and finally Settings.
                // Example: a room with browse and radio, and no multiroom, inputs or presets, gets
                // My Music, My Playlists, Radio and Settings.
                if (iHasRoom)
                {



                    // Browse enables two tiles, each raising its own SourceType.
                    if (iHasBrowse)
                    {
                        var music = new ContentItemView.ContentItemMenuTileView(
                          iHandlers,
                          "view-menu-tile-primary common-text skin-music-primary common-tile common-shadow",
                          "img/01_Music/Music_Inactive.svg",
                          "My Music",
                          string.Empty, false, true, false);

                        // Hidden until AddTiles has initialised the paged list.
                        music.Container.AddClass("invisible");
                        music.Clicked += (s, e) =>
                        {
                            if (SourceSelected != null)
                            {
                                SourceSelected(this, new SourceTypeEventArgs { SourceType = SourceType.MUSICLIBRARY });
                            }
                        };

                        pendingTiles.Add(music);


                        var playLists = new ContentItemView.ContentItemMenuTileView(
                            iHandlers,
                            "view-menu-tile-primary common-text skin-playlist-primary common-tile common-shadow",
                            "img/01_Music/Music_Inactive.svg",
                            "My Playlists",
                            string.Empty, false, true, false);
                        playLists.Container.AddClass("invisible");
                        playLists.Clicked += (s, e) =>
                        {
                            if (SourceSelected != null)
                            {
                                SourceSelected(this, new SourceTypeEventArgs { SourceType = SourceType.PLAYLISTS });
                            }
                        };

                        pendingTiles.Add(playLists);

                    }

                    if (iHasTidal)
                    {
                        var tidal = new ContentItemView.ContentItemMenuTileView(
                            iHandlers,
                            "view-menu-tile-primary common-text skin-mediaapp-primary common-tile common-shadow",
                            "img/01_Music/Music_Inactive.svg",
                            "Tidal",
                            string.Empty, false, true, false);

                        tidal.Container.AddClass("invisible");
                        tidal.Clicked += (s, e) =>
                        {
                            if (SourceSelected != null)
                            {
                                SourceSelected(this, new SourceTypeEventArgs { SourceType = SourceType.TIDAL });
                            }
                        };

                        pendingTiles.Add(tidal);
                    }

                    if (iHasTuneIn)
                    {
                        var tunein = new ContentItemView.ContentItemMenuTileView(
                            iHandlers,
                            "view-menu-tile-primary common-text skin-mediaapp-primary common-tile common-shadow",
                            "lmc-icon-radio",
                            "TuneIn",
                            string.Empty, true, false, false);

                        tunein.Container.AddClass("invisible");
                        tunein.Clicked += (s, e) =>
                        {
                            if (SourceSelected != null)
                            {
                                SourceSelected(this, new SourceTypeEventArgs { SourceType = SourceType.TUNEIN });
                            }
                        };

                        pendingTiles.Add(tunein);
                    }

                    if (iHasQobuz)
                    {
                        var qobuz = new ContentItemView.ContentItemMenuTileView(
                            iHandlers,
                            "view-menu-tile-primary common-text skin-mediaapp-primary common-tile common-shadow",
                            "img/01_Music/Music_Inactive.svg",
                            "Qobuz",
                            string.Empty, false, true, false);

                        qobuz.Container.AddClass("invisible");
                        qobuz.Clicked += (s, e) =>
                        {
                            if (SourceSelected != null)
                            {
                                SourceSelected(this, new SourceTypeEventArgs { SourceType = SourceType.QOBUZ });
                            }
                        };

                        pendingTiles.Add(qobuz);
                    }

                    if (iHasRadio)
                    {
                        var radio = new ContentItemView.ContentItemMenuTileView(
                            iHandlers,
                            "view-menu-tile-primary common-text skin-radio-primary common-tile common-shadow",
                            "lmc-icon-radio",
                            "Radio",
                            string.Empty, true, false, false);
                        radio.Container.AddClass("invisible");
                        radio.Clicked += (s, e) =>
                        {
                            if (SourceSelected != null)
                            {
                                SourceSelected(this, new SourceTypeEventArgs { SourceType = SourceType.RADIO });
                            }
                        };

                        pendingTiles.Add(radio);
                    }
                }




                // Multiroom is outside the room check, so it can appear while the view is still
                // searching for a room.
                if (iHasMultiroom)
                {
                    var multiroom = new ContentItemView.ContentItemMenuTileView(
                      iHandlers,
                      "view-menu-tile-primary common-text skin-multiroom-primary common-tile common-shadow",
                      "img/04_Senders/Senders_Inactive.svg",
                      "Multiroom",
                      string.Empty, false, true, false);

                    multiroom.Container.AddClass("invisible");
                    multiroom.Clicked += (s, e) =>
                    {
                        if (SourceSelected != null)
                        {
                            SourceSelected(this, new SourceTypeEventArgs() { SourceType = SourceType.MULTIROOM });
                        }
                    };

                    pendingTiles.Add(multiroom);
                }

                if (iHasRoom)
                {
                    // iHasExternal mirrors the unconfigured-inputs snapshot, so Inputs appears
                    // only when that snapshot has at least one item.
                    if (iHasExternal)
                    {
                        var external = new ContentItemView.ContentItemMenuTileView(
                                iHandlers,
                                "view-menu-tile-primary common-text skin-external-primary common-tile common-shadow",
                                "lmc-icon-input",
                                "Inputs",
                                string.Empty, true, false, false);

                        external.Container.AddClass("invisible");
                        external.Clicked += (s, e) =>
                        {
                            if (SourceSelected != null)
                            {
                                SourceSelected(this, new SourceTypeEventArgs { SourceType = SourceType.EXTERNAL });
                            }
                        };

                        pendingTiles.Add(external);
                    }

                    // Presets are read only when a configured-inputs snapshot is present and
                    // non-empty; otherwise the tiles are added at once.
                    if (iSnapshot != null && iSnapshot.Total > 0)
                    {
                        // we can not guarantee that this finishes.
                        // therefore we need to cancel the previous operation is the dataset changes before this operation finishes.

                        iCancellationTokenSource = new CancellationTokenSource();
                        // Reads the whole range from 0 to Total. AddTiles runs from this callback,
                        // so the spinner stays up until the read delivers.
                        iSnapshot.Read(0, iSnapshot.Total, iCancellationTokenSource.Token, delegate (IWatchableFragment<IMediaPreset> fragment)
                        {

                            // Both assertions check that this callback belongs to the latest pass:
                            // a newer RefreshTiles replaces iPendingTiles, and any snapshot change
                            // cancels the token.
                            Do.Assert(pendingTiles == iPendingTiles, "pendingTiles != iPendingTiles");
                            Do.Assert(!iCancellationTokenSource.Token.IsCancellationRequested, "Cancelled token found!");
                            foreach (var preset in fragment.Data)
                            {
                                // An empty logo string selects the generic tile with banner and
                                // ellipsis; otherwise the logo tile is used, without either.
                                var inputSvg = Lib.Helper.GetInputLogo(iAppTab, preset);
                                ContentItemView.ContentItemMenuTileViewPreset presetView = null;
                                // no svg available: show generic
                                if (string.IsNullOrEmpty(inputSvg))
                                {
                                    presetView = new ContentItemView.ContentItemMenuTileViewPreset(
                                            iAppTab,
                                            "view-menu-tile-primary common-text skin-input-primary common-tile common-shadow",
                                            "",
                                            iTopologyNetwork,
                                            preset,
                                            showBanner: true,
                                             useEllipsis: true,
                                            showIcon: true);
                                    presetView.Container.AddClass("view-menu-item-input");
                                }
                                else
                                {
                                    presetView = new ContentItemView.ContentItemMenuTileViewPreset(
                                        iAppTab,
                                        "common-background",
                                        inputSvg,
                                        iTopologyNetwork,
                                        preset,
                                        showBanner: false,
                                        useEllipsis: false,
                                        showIcon: true);

                                }

                                // Preset tiles only record a SelectSource tracking event with the
                                // EXTERNAL type; they do not raise SourceSelected here.
                                presetView.Clicked += delegate
                                {
                                    iAppHandler.Track("SelectSource", new Dictionary<string, string>() { { "SourceType", SourceType.EXTERNAL.ToString() } });
                                };

                                // set visible false, reset after adding all items to prevent very frequent repetion of indicator
                                presetView.Container.AddClass("invisible");
                                // Each preset tile gets an empty label styled as its right-hand
                                // arrow.
                                var rightArrow = iHandlers.Handler.CreateLabel("");
                                rightArrow.WithClass("view-menu-item-input-arrow");
                                presetView.Container.Add(rightArrow);

                                pendingTiles.Add(presetView);

                            } // foreach preset

                            // The list is cleared after AddTiles, so the next RefreshTiles finds
                            // nothing from this pass to dispose.
                            AddTiles(pendingTiles);
                            pendingTiles.Clear();
                        });
                    }
                    else
                    {
                        AddTiles(pendingTiles);
                        pendingTiles.Clear();

                        // empty menu
                        if (!iHasBrowse && !iHasMultiroom && !iHasRadio && !iHasExternal)
                        {
                            iSubTitleText.Text = "No activities available";
                        }
                    }
                }
                else
                {
                    // No room: whatever was built (Multiroom at most) is shown together with
                    // Settings.
                    AddTiles(pendingTiles);
                    pendingTiles.Clear();
                    iSubTitleText.Text = "Searching for room...";
                }
            });
        }


        /// <summary>
        /// Binds each room capability to its flag, and each callback calls TilesChanged. Requires a
        /// non-null iCurrentRoom, which Show ensures by checking iHasRoom.
        /// </summary>
        private void CreateBindings()
        {
            iBrowseBinding = new Binding<bool>(iCurrentRoom.Music.Enabled, delegate (bool enabled)
            {
                iHasBrowse = enabled;
                TilesChanged();
            });

            // The streaming-service bindings receive their room through SetRoom afterwards rather
            // than in the constructor.
            iTidalBinding = new StreamingServiceEnabledBinding(TidalService.kServiceId, delegate (bool enabled)
            {
                iHasTidal = enabled;
                TilesChanged();
            });

            iTidalBinding.SetRoom(iCurrentRoom);

            iQobuzBinding = new StreamingServiceEnabledBinding(QobuzService.kServiceId, delegate (bool enabled)
            {
                iHasQobuz = enabled;
                TilesChanged();
            });

            iQobuzBinding.SetRoom(iCurrentRoom);

            iTuneInBinding = new RadioServiceEnabledBinding(TuneInService.kServiceId, delegate (bool enabled)
            {
                iHasTuneIn = enabled;
                TilesChanged();
            });

            iTuneInBinding.SetRoom(iCurrentRoom);

            iRadioBinding = new Binding<bool>(iCurrentRoom.Radio.Enabled, delegate (bool enabled)
            {
                iHasRadio = enabled;
                TilesChanged();
            });

            // External works on two levels: this callback watches the configured snapshot, which
            // feeds the preset tiles through ItemOpen and ItemUpdate, and binds the unconfigured
            // snapshot, which feeds the Inputs tile.
            iExternalBinding = new Binding<bool>(iCurrentRoom.External.Enabled, delegate (bool enabled)
            {
                // ensure to dispose of existing bindings
                if (iHasUnconfiguredExternalBinding != null)
                {
                    iHasUnconfiguredExternalBinding.Dispose();
                    iHasUnconfiguredExternalBinding = null;

                    // The watcher on the old configured snapshot is removed together with the
                    // binding, since the enabled branch sets both up together.
                    iWatchableSnapshot.RemoveWatcher(this);
                    iWatchableSnapshot = null;
                }

                if (enabled)
                {
                    iWatchableSnapshot = iCurrentRoom.External.Configured;

                    // register watcher selected external sources!
                    iWatchableSnapshot.AddWatcher(this);

                    iHasUnconfiguredExternalBinding = new Binding<IWatchableSnapshot<IMediaPreset>>(iCurrentRoom.External.Unconfigured, delegate (IWatchableSnapshot<IMediaPreset> preset)
                    {
                        // Example: an unconfigured snapshot with Total 2 turns the Inputs tile on;
                        // Total 0 turns it off.
                        iHasExternal = preset.Total != 0;
                        TilesChanged();
                    });
                }
                else
                {
                    // When external is disabled, the Inputs tile is hidden and no new binding is
                    // made.
                    iHasExternal = false;
                    TilesChanged();
                }
            });

            // Requests one rebuild even if no binding callback fires.
            TilesChanged();
        }

        public IContainerControl Container
        {
            get { return iContainer; }
        }

        /// <summary>
        /// Releases everything tied to the current room: the watcher registration, the snapshot,
        /// the pending read and each room binding. The multiroom binding, the flags and the paged
        /// list object remain; the list is only emptied.
        /// </summary>
        private void DisposeBindings()
        {
            if (iWatchableSnapshot != null)
            {
                iWatchableSnapshot.RemoveWatcher(this);
                iWatchableSnapshot = null;
            }

            if (iSnapshot != null)
            {
                iSnapshot = null;
            }

            if (iCancellationTokenSource != null)
            {
                iCancellationTokenSource.Cancel();
                iCancellationTokenSource = null;
            }

            if (iBrowseBinding != null)
            {
                iBrowseBinding.Dispose();
                iBrowseBinding = null;
            }

            if (iTidalBinding != null)
            {
                iTidalBinding.Dispose();
                iTidalBinding = null;
            }

            if (iTuneInBinding != null)
            {
                iTuneInBinding.Dispose();
                iTuneInBinding = null;
            }

            if (iQobuzBinding != null)
            {
                iQobuzBinding.Dispose();
                iQobuzBinding = null;
            }

            if (iRadioBinding != null)
            {
                iRadioBinding.Dispose();
                iRadioBinding = null;
            }

            if (iExternalBinding != null)
            {
                iExternalBinding.Dispose();
                iExternalBinding = null;
            }

            if (iHasUnconfiguredExternalBinding != null)
            {
                iHasUnconfiguredExternalBinding.Dispose();
                iHasUnconfiguredExternalBinding = null;
            }

            if (iPagedList != null)
            {
                iPagedList.Clear();
            }
        }





        public string Id
        {
            get
            {
                return Container.Id;
            }
        }

        /// <summary>
        /// Bindings are disposed before the moderator, so their callbacks stop signalling it before
        /// it goes away.
        /// </summary>
        public void Dispose()
        {

            if (iHasMultiroomBinding != null)
            {
                iHasMultiroomBinding.Dispose();
                iHasMultiroomBinding = null;
            }

            DisposeBindings();

            iOnChangedModerator.Dispose();

            if (iCancellationTokenSource != null)
            {
                iCancellationTokenSource.Cancel();
                iCancellationTokenSource = null;
            }

            iSnapshot = null;

            // ClearTiles runs before the layout areas are emptied and the container is disposed.
            ClearTiles();

            iContainer.Top.Clear();
            iContainer.Middle.Clear();

            iContainer.Dispose();
        }

        /// <summary>
        /// The configured snapshot has gone: any read from it is cancelled and it is forgotten,
        /// without requesting a rebuild.
        /// </summary>
        public void ItemClose(string aId, IWatchableSnapshot<IMediaPreset> aValue)
        {
            if (iCancellationTokenSource != null)
            {
                iCancellationTokenSource.Cancel();
                iCancellationTokenSource = null;
            }
            iSnapshot = null;
        }

        /// <summary>
        /// A new snapshot has arrived; the running read belongs to the old one, so it is cancelled
        /// before the rebuild is requested.
        /// </summary>
        public void ItemOpen(string aId, IWatchableSnapshot<IMediaPreset> aValue)
        {
            if (iCancellationTokenSource != null)
            {
                iCancellationTokenSource.Cancel();
                iCancellationTokenSource = null;
            }
            iSnapshot = aValue;

            TilesChanged();
        }

        /// <summary>
        /// Behaves like ItemOpen; aPrevious is not used.
        /// </summary>
        public void ItemUpdate(string aId, IWatchableSnapshot<IMediaPreset> aValue, IWatchableSnapshot<IMediaPreset> aPrevious)
        {
            if (iCancellationTokenSource != null)
            {
                iCancellationTokenSource.Cancel();
                iCancellationTokenSource = null;
            }
            iSnapshot = aValue;

            TilesChanged();
        }

        /// <summary>
        /// Single entry point for every change: the page is blanked and the spinner shown at once,
        /// then the moderator is left to call RefreshTiles.
        /// </summary>
        private void TilesChanged()
        {
            ClearTiles();
            ShowLoader();
            iOnChangedModerator.Signal();
        }

        /// <summary>
        /// Adds a spinner only if none exists, so repeated TilesChanged calls do not stack
        /// spinners.
        /// </summary>
        private void ShowLoader()
        {
            if (iLoader == null)
            {
                iLoader = new SpinnerWidget(iHandlers, "spinner-lg", true);
                iCenteredContainer.Add(iLoader);
            }
        }

        /// <summary>
        /// Must run before iCenteredContainer is cleared or replaced; otherwise iLoader keeps a
        /// detached spinner and ShowLoader adds none.
        /// </summary>
        private void HideLoader()
        {
            if (iLoader != null)
            {
                iCenteredContainer.FindAndRemoveChild(iLoader);
                iLoader = null;
            }
        }
    }
}
