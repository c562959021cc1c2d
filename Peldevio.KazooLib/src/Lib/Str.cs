/*
 * Holds the text that users see as constants on one class, plus a static table that maps auto-lock
 * dropdown labels to EAutoLock values. The constants are grouped by the screen or feature they
 * label, such as playlists, settings, search, feedback reports and track details. Several are
 * composite format strings with a {0} slot that a caller fills through string.Format, and some
 * contain line-break tags for views that render them. Because the members are const, other
 * assemblies hold a copy of each value and see a change only after they are rebuilt.
 */
using System;
using System.Collections.Generic;
using CyreTro.Runner.Framework;

namespace Peldevio.KazooLib.Lib
{
    public class Str
    {
        /// <summary>
        /// Every member is static or const, so an instance carries no state of its own.
        /// </summary>
        public Str()
        {
        }

        /// <summary>
        /// The keys are the exact label texts of the auto-lock dropdown, so looking up the chosen
        /// label returns its value. For example, "When Charging" maps to EAutoLock.eCharging. The
        /// three keys are distinct, and renaming a label changes the key that a lookup must use.
        /// </summary>
        public static Dictionary<string, EAutoLock> kSettingsAutoLockDropdownLabels = new Dictionary<string, EAutoLock>
        {
            { "Never" , EAutoLock.eNever },
            { "When Charging" , EAutoLock.eCharging },
            { "Always" , EAutoLock.eAlways }
        };

        /// <summary>
        /// Two-state labels for toggles and yes/no prompts.
        /// </summary>
        public const string kOn = "On";
        public const string kOff = "Off";
        public const string kYes = "Yes";
        public const string kNo = "No";

        /// <summary>
        /// Button captions shared across dialogs. The ellipsis in kMore is part of the text itself.
        /// </summary>
        public const string kClose = "Close";
        public const string kCancel = "Cancel";
        public const string kDone = "Done";
        public const string kSave = "Save";
        public const string kUndo = "Undo";
        public const string kMore = "More...";
        public const string kEdit = "Edit";
        public const string kRetry = "Retry";
        public const string kOkay = "OK";
        public const string kDelete = "Delete";

        /// <summary>
        /// Text for clearing, loading, naming, saving and deleting playlists.
        /// </summary>
        public const string kQueueClear = "Remove All";
        public const string kQueueClearSelected = "Remove";
        public const string kClearingPlaylist = "Clearing Playlist";
        public const string kDeletePlaylist = "Delete Playlist";
        public const string kPlaylistModifiedExternally = "Someone else has modified this item!";
        public const string kLoadingPlaylist = "Loading Playlist";
        public const string kPlaylistTitle = "Playlist name";
        public const string kNewPlaylist = "New Playlist";
        /// <summary>
        /// One-slot format inside literal single quotes: string.Format(kPlaylistDeleted, "Jazz")
        /// gives "Deleted 'Jazz'."
        /// </summary>
        public const string kPlaylistDeleted = "Deleted '{0}'.";

        /// <summary>
        /// Destination prompts. Both end in an ellipsis that is part of the text.
        /// </summary>
        public const string kTuneInAddToFolder = "Select TuneIn favourites folder...";
        public const string kAddToPlaylist = "Add to...";

        /// <summary>
        /// Titles for each content source. kSourcePlaylistTitle and kUserPlaylists hold the same
        /// text as separate constants, so editing one leaves the other unchanged.
        /// </summary>
        public const string kSourceMusicTitle = "My Music";
        public const string kSourceRadioTitle = "Radio";
        public const string kSourceTuneInTitle = "TuneIn";
        public const string kSourceTidalTitle = "Tidal";
        public const string kSourceQobuzTitle = "Qobuz";
        public const string kSourceExternalTitle = "Inputs";
        public const string kSourceSenderTitle = "Senders";
        public const string kSourceSettingsTitle = "Settings";
        public const string kSourceMultiroom = "Multiroom";
        public const string kSourcePlaylistTitle = "My Playlists";

        /// <summary>
        /// Titles for the top level of two browse hierarchies.
        /// </summary>
        public const string kMusicRootTitle = "Music";
        public const string kTuneInRootTitle = "TuneIn";

        /// <summary>
        /// Album-level play actions. kPlayAllNext and kPlayAllLater further down repeat two of
        /// these texts under separate names.
        /// </summary>
        public const string kAlbumPlayNow = "Play All Now";
        public const string kAlbumPlayNext = "Play All Next";
        public const string kAlbumPlayLater = "Play All Later";

        /// <summary>
        /// Track-level play actions and the label for a selected track.
        /// </summary>
        public const string kTrackSelected = "Selected";
        public const string kTrackPlayNow = "Play Now";
        public const string kTrackPlayNext = "Play Next";
        public const string kTrackPlayLater = "Play Later";

        public const string kLinkedRooms = "Linked Rooms";

        /// <summary>
        /// Labels for the rows of the settings screen. kSettingsReportLabel has the same text as
        /// kSend, but each can change without the other.
        /// </summary>
        public const string kSettingsTitle = "Settings";
        public const string kSettingsNetworkLabel = "Network";
        public const string kSettingsMediaLabel = "Media Server";
        public const string kSettingsBetaLabel = "Participate in the Beta programme?";
        public const string kSettingsThemeLabel = "Theme";
        public const string kSettingsForceCrashLabel = "Force Crash";
        public const string kSettingsAutoLockLabel = "Prevent Auto Lock";
        public const string kSettingsReportLabel = "Report to Peldevio";
        public const string kSettingsLogLabel = "Verbose logging";

        /// <summary>
        /// Group label and the badge texts for four quality levels.
        /// </summary>
        public const string kGroup = "Group";
        public const string kQualityHigh = "HD";
        public const string kQualityMedium = "CD";
        public const string kQualityLow = "";
        public const string kQualityUnknown = "";

        /// <summary>
        /// Labels for version information and the update check.
        /// </summary>
        public const string kMaster = "Master";
        public const string kVersion = "Version";
        public const string kCheckForUpdates = "Check For Updates";

        public const string kRefreshDevices = "Rescan Network";

        /// <summary>
        /// Product registration prompt, action link and heading.
        /// </summary>
        public const string kRegistration = "Get the latest news and offers";
        public const string kRegistrationAction = "Register your products now";
        public const string kRegistrationTitle = "Register your Peldevio Products";

        /// <summary>
        /// Messages shown when a list comes back empty. The longer ones put a hint after two
        /// line-break tags, so they need a view that renders those tags instead of printing them.
        /// </summary>
        public const string kNoData = "No results returned";
        public const string kNoDataBrowse = "No results returned<br><br>Have you added your music to your media server?";
        public const string kNoDataPlaylists = "You don't have any playlists<br><br>To add a playlist click save in the Playlist dialog";
        public const string kNoDataStreamingServiceSearch = "No results returned<br><br>Try a less specific search term?";
        public const string kNoDataStreamingServiceBrowse = "No results returned";

        /// <summary>
        /// Placeholders shown while no room has been found or no volume is available.
        /// </summary>
        public const string kNoRoom = "Searching for room...";
        public const string kNoVolume = "Volume not available";

        /// <summary>
        /// Empty-list messages for each source. kNoDataMusic is worded as a search still in
        /// progress rather than a final result.
        /// </summary>
        public const string kNoDataExternals = "No unconfigured inputs";
        public const string kNoDataRadio = "No radio stations found";
        public const string kNoDataSenders = "No senders found";
        public const string kNoDataDisc = "No disc found";
        public const string kNoDataQueue = "Playlist is empty";
        public const string kNoDataRooms = "No rooms found";
        public const string kNoDataMusic = "Searching for music library...";
        public const string kNoDataActivities = "No activities available";
        public const string kNoDataTracks = "No tracks available";

        /// <summary>
        /// One-slot format: string.Format(kNoMediaServer, "Lounge") gives "Lounge (not available)".
        /// </summary>
        public const string kNoMediaServer = "{0} (not available)";
        public const string kErrorRetrievingData = "There was a problem retrieving your content";

        /// <summary>
        /// Empty messages for the four favourites lists. Each has the same two-paragraph shape:
        /// what is missing, then how to add items.
        /// </summary>
        public const string kNoFavouriteAlbums = "You don't have any favourite albums<br><br>To add albums as favourites click the star next to the album name";
        public const string kNoFavouriteArtists = "You don't have any favourite artists<br><br>To add artists as favourites click the star next to the artist name";
        public const string kNoFavouritePlaylists = "You don't have any favourite playlists<br><br>To add playlists as favourites click the star next to the playlist name";
        public const string kNoFavouriteTracks = "You don't have any favourite tracks<br><br>To add tracks as favourites click the star next to the track name";
        public const string kNoRoomSelected = "No room selected";

        /// <summary>
        /// Title text made of an empty pair of parentheses.
        /// </summary>
        public const string kEmptyTitle = "()";

        public const string kNoAlbumsForArtist = "No albums found for this artist";

        /// <summary>
        /// Messages saying that results could not be obtained at all, which differ from the
        /// empty-result messages above.
        /// </summary>
        public const string kNotAvailable = "Results not available";
        public const string kNotAvailableExternal = "Unconfigured inputs not available";
        public const string kNotAvailableRadio = "Radio stations not available";
        public const string kNotAvailableSenders = "Senders not available";
        public const string kNotAvailableDisc = "Disc not available";
        public const string kNotAvailableMultiroom = "Multiroom is not available";

        /// <summary>
        /// Tab captions for browsing. Several are variants of one tab for a particular streaming
        /// service.
        /// </summary>
        public const string kAlbumTab = "Albums";
        public const string kArtistTab = "Artists";
        public const string kGenreTab = "Genres";
        public const string kComposerTab = "Classical";
        public const string kTrackTab = "Tracks";
        public const string kPlaylistTab = "Playlists";
        public const string kMoodsTab = "Playlists";
        public const string kFeaturedTab = "New";
        public const string kFeaturedTabQobuz = "Discover";
        public const string kPurchasedTab = "Purchased";
        public const string kFavouritesTabTidal = "My Tidal";
        public const string kFavouritesTabQobuz = "My Qobuz";

        /// <summary>
        /// Section headings for favourites, purchases and the user's own playlists.
        /// </summary>
        public const string kFavouriteArtists = "Favourite Artists";
        public const string kFavouriteAlbums = "Favourite Albums";
        public const string kFavouritePlaylists = "Favourite Playlists";
        public const string kFavouriteTracks = "Favourite Tracks";

        public const string kUserPlaylists = "My Playlists";
        public const string kPurchasedAlbums = "Purchased Albums";
        public const string kPurchasedTracks = "Purchased Tracks";

        /// <summary>
        /// Search box placeholders. In kSearchPlaceholderStreamingService, the {0} slot is filled
        /// with a service name.
        /// </summary>
        public const string kSearchPlaceholder = "Find Music";
        public const string kSearchPlaceholderStreamingService = "Find Music on {0}";
        public const string kSearchResults = "Search Results";
        public const string kTuneInSearchPlaceholder = "Find Radio on TuneIn";
        public const string kNoSearchPlaceholder = "Search unavailable";

        /// <summary>
        /// string.Format(kQueueTitle, "Kitchen") gives "Kitchen Playlist". kQueueEdit repeats the
        /// text of kEdit under its own name.
        /// </summary>
        public const string kQueueTitle = "{0} Playlist";
        public const string kQueueEdit = "Edit";
        public const string kCreatePlaylist = "Save";

        /// <summary>
        /// Playback mode toggles and the action that turns every system off.
        /// </summary>
        public const string kShuffle = "Shuffle";
        public const string kRepeat = "Repeat";
        public const string kAllOff = "Turn all systems off";

        /// <summary>
        /// One-slot format: string.Format(kShareWith, "Album") gives "Send Album to...".
        /// </summary>
        public const string kShareWith = "Send {0} to...";

        /// <summary>
        /// Theme choice texts, followed by the progress and failure texts for registration.
        /// </summary>
        public const string kDark = "Dark";
        public const string kLight = "Light";

        public const string kRegistrationInProgress = "Registering...";
        public const string kRegistrationFailed = "Registration Failed";

        /// <summary>
        /// Texts for signing in to a service.
        /// </summary>
        public const string kLogin = "Login";
        public const string kLogout = "Logout";
        /// <summary>
        /// The {0} slot takes a service name. The second paragraph, after two line-break tags,
        /// states a software requirement for the device.
        /// </summary>
        public const string kServiceUnavailable = "{0} is not available<br><br>Your DS needs to be running Davaar 23 or later";
        public const string kLoggingIn = "Logging in";
        public const string kLoading = "Loading";
        public const string kServiceDisabled = "{0} is not enabled";
        public const string kEnable = "Enable";

        /// <summary>
        /// Credential dialog texts. kUsername has the same text as kEmail but is kept as a separate
        /// constant.
        /// </summary>
        public const string kEnterServiceCredentials = "Got a {0} account?  Please Log in.";
        public const string kDefaultCredentials = "Default login details";
        public const string kUsername = "Email";
        public const string kPassword = "Password";
        public const string kNotRegisteredLink = "Not registered?  Register now and receive a 60 day free trial.";
        public const string kCredentialsPopoverTitle = "{0} options";

        /// <summary>
        /// Takes the service name in {0}, like kServiceDisabled above.
        /// </summary>
        public const string kStreamingServiceUnavailable = "{0} is temporarily unavailable";
        /// <summary>
        /// Password prompt texts for completing an action. kTuneInUsername takes the user name in
        /// {0}.
        /// </summary>
        public const string kTuneInAuthMessage = "Please enter your TuneIn account password to complete this action.";
        public const string kTuneInAuthNote = "You'll only be asked for this once each session.";
        public const string kTuneInUsername = "Username: {0}";

        public const string kWrongPassword = "Wrong Password";

        /// <summary>
        /// Like kServiceUnavailable, but the service name is written into the text instead of
        /// filling a {0} slot.
        /// </summary>
        public const string kTuneInUnavailable = "TuneIn is not available.<br><br>Your DS needs to be running Davaar 33 or later";

        public const string kStandby = "Standby";

        /// <summary>
        /// Volume heading and the lead-in above the list of rooms that will play.
        /// </summary>
        public const string kVolume = "Volume";
        public const string kWillPlay = "Selected rooms will play:";

        /// <summary>
        /// string.Format(kGroupRooms, "Kitchen") gives "Group Kitchen with...".
        /// </summary>
        public const string kGroupRooms = "Group {0} with...";

        /// <summary>
        /// Display names for source types. The first six and the three input kinds below form
        /// separate groups.
        /// </summary>
        public const string kSourceTypePlaylist = "Playlist";
        public const string kSourceTypeRadio = "Radio";
        public const string kSourceTypeReceiver = "Receiver";
        public const string kSourceTypeDisc = "Disc";
        public const string kSourceTypeNetAux = "NetAux";
        public const string kSourceTypeUpnpAv = "UpnpAv";

        public const string kSourceTypeAnalog = "Analog";
        public const string kSourceTypeDigital = "Digital";
        public const string kSourceTypeHdmi = "Hdmi";

        /// <summary>
        /// Labels for the feedback form: the header, the name and email fields, and the problem and
        /// suggestion descriptions.
        /// </summary>
        public const string kSendErrorReportHeader = "Report to Peldevio...";
        public const string kName = "Name";
        public const string kEmail = "Email";
        public const string kCommentProblem = "Description of problem";
        public const string kCommentFeedback = "Description of suggestion";
        public const string kSend = "Report to Peldevio";
        /// <summary>
        /// Lower-case hint texts for the problem and suggestion description fields.
        /// </summary>
        public const string kCommentDescriptionProblem = "steps to reproduce your problem and what you expected";
        public const string kCommentDescriptionFeedback = "details of your suggestion for improvement";
        /// <summary>
        /// Explains that the name and email on the form are optional.
        /// </summary>
        public const string kContactDetails = "From time to time we may need more information than provided.  If you are happy for us to contact you, you can optionally enter your name and email.";

        /// <summary>
        /// Progress text shown while a report is being sent, then the success heading and message.
        /// </summary>
        public const string kSending = "Sending to Peldevio...";

        public const string kErrorReportSuccessHeader = "Thank you";
        public const string kErrorReportSuccessMessage = "Your feedback has been sent to Peldevio";

        /// <summary>
        /// The prompt and the two choices for the kind of feedback.
        /// </summary>
        public const string kReportType = "Please choose the type of feedback you wish to send:";
        public const string kReportProblem = "Problem report";
        public const string kReportFeedback = "Suggestion for improvement";


        /// <summary>
        /// Failure heading and messages. kErrorReportErrorMessage ends in a contact address wrapped
        /// in underline tags, so it also needs a view that renders markup.
        /// </summary>
        public const string kErrorReportErrorHeader = "We're Sorry";
        public const string kErrorReportErrorMessage = "There was a problem sending your feedback to Peldevio.  Please try again later or contact us at <u>support@vendor.example</u>";
        public const string kErrorReportNotAvailableMessage = "Reporting to Peldevio is not currently available.  Please ensure you have a working internet connection and try again.";

        public const string kBackToForm = "Back to Form";

        /// <summary>
        /// Registration failure text, separate from kRegistrationFailed above.
        /// </summary>
        public const string kRegistrationError = "Unable to register at this time.  Please try again later.";

        /// <summary>
        /// Explains that sending feedback requires the latest app version.
        /// </summary>
        public const string kNotOnLatest = "You can only send feedback if you are running the latest version of Kazoo.  Please update your Kazoo software.";

        /// <summary>
        /// Headings for the details panels and their play-all actions.
        /// </summary>
        public const string kTrackDetails = "Track Info";
        public const string kAlbumDetails = "Album Info";
        public const string kPlaylistDetails = "Playlist Info";
        public const string kArtistDetails = "Artist Info";
        public const string kPlayAllNow = "Play All";
        public const string kPlayAllNext = "Play All Next";
        public const string kPlayAllLater = "Play All Later";

        /// <summary>
        /// Field labels for the track details panel. Each ends in a colon so that a value can
        /// follow on the same line.
        /// </summary>
        public const string kTrackDetails_Type = "Type:";
        public const string kTrackDetails_Description = "Description:";
        public const string kTrackDetails_Channels = "Channels:";
        public const string kTrackDetails_Bitdepth = "Bit Depth:";
        public const string kTrackDetails_Samplerate = "Sample Rate:";
        public const string kTrackDetails_Bitrate = "Bit Rate:";
        public const string kTrackDetails_Duration = "Duration:";
        public const string kTrackDetails_Codec = "Codec:";
        public const string kTrackDetails_Artist = "Artist:";
        public const string kTrackDetails_Bpm = "Bpm:";
        public const string kTrackDetails_Composer = "Composer:";
        public const string kTrackDetails_Conductor = "Conductor:";
        public const string kTrackDetails_Disc = "Disc:";
        public const string kTrackDetails_Genre = "Genre:";
        public const string kTrackDetails_Grouping = "Grouping:";
        public const string kTrackDetails_Lyrics = "Lyrics:";
        public const string kTrackDetails_Title = "Title:";
        public const string kTrackDetails_Track = "Track:";
        public const string kTrackDetails_Tracks = "Tracks:";
        public const string kTrackDetails_Year = "Year:";
        public const string kTrackDetails_Artwork = "Artwork:";
        public const string kTrackDetails_Uri = "Uri:";
        public const string kTrackDetails_Weight = "Weight:";
        public const string kTrackDetails_Album = "Album:";
        public const string kTrackDetails_AlbumTitle = "Album Title:";
        public const string kTrackDetails_AlbumArtist = "Album Artist:";
        public const string kTrackDetails_AlbumArtworkFilename = "Album Artwork Filename:";
        public const string kTrackDetails_AlbumArtworkCodec = "Album Artwork Codec:";
        public const string kTrackDetails_AlbumDiscs = "Album Discs:";
        public const string kTrackDetails_AlbumYear = "Album Year:";
        public const string kTrackDetails_AlbumGenre = "Album Genre:";
        public const string kTrackDetails_Availability = "Availability:";

        /// <summary>
        /// Playlist detail labels with the same texts as the matching track labels. kReportDetails
        /// takes the item name in {0}.
        /// </summary>
        public const string kPlaylistDetails_Title = "Title:";
        public const string kPlaylistDetails_Description = "Description:";
        public const string kReportDetails = "Report {0} to Peldevio";

        public const string kDefaultBio = "";

        /// <summary>
        /// Unsaved-changes prompt and its title.
        /// </summary>
        public const string kSavePlaylistPrompt = "There are unsaved changes to a playlist, do you wish to save?";
        public const string kSavePlaylistTitle = "Save Playlist?";

        /// <summary>
        /// Favourite toggle captions and the general failure message.
        /// </summary>
        public const string kRemoveFromFavourites = "Unfavourite";
        public const string kAddToFavourites = "Favourite";
        public const string kOperationFailed = "Operation failed. If this problem persists please report to Peldevio";

        /// <summary>
        /// Relative time texts. Singular forms have no slot, while plural forms take a count, so
        /// string.Format(kMinutesAgo, 5) gives "5 minutes ago". kLastModified is only a slot, so
        /// formatting it with "an hour ago" returns that text unchanged.
        /// </summary>
        public const string kLastModified = "{0}";
        public const string kSecondAgo = "seconds ago";
        public const string kMinuteAgo = "a minute ago";
        public const string kMinutesAgo = "{0} minutes ago";
        public const string kHourAgo = "an hour ago";
        public const string kHoursAgo = "{0} hours ago";
        public const string kDayAgo = "a day ago";
        public const string kDaysAgo = "{0} days ago";
        public const string kMonthAgo = "a month ago";
        public const string kMonthsAgo = "{0} months ago";
        public const string kYearAgo = "a year ago";
        public const string kYearsAgo = "{0} years ago";

        public const string kVariousArtists = "Various Artists";
    }
}
