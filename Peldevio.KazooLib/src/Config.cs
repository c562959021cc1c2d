/*
 * Holds app-wide defaults as public static fields: placeholder image paths, a CSS class name, size
 * limits, timeouts and feature switches. Code reads them through the type, with no instance.
 */
using CyreTro.Os.App;

namespace Peldevio.KazooLib
{
    public class Config
    {
        /// <summary>
        /// The constructor is empty and every member is static, so an instance carries no state of
        /// its own.
        /// </summary>
        public Config()
        {
        }

        // placeholders
        public static string kDefaultAlbumImage = "img/artwork-default.png";
        public static string kDefaultSmallAlbumImage = "img/artwork-sm-default.png";
        public static string kDefaultSmallErrorImage = "img/artwork-sm-error.png";
        public static string kDefaultErrorImage = "img/artwork-error.png";
        /// <summary>
        /// CSS class of a tile whose image is an icon drawn on a blank background (inputs).
        /// </summary>
        public static string kBlankItemIcon = "blank-item-icon";

        public static bool kUseRealNetwork = true;
        public static uint kDefaultModeratedTimeout = 250;
        public static int kQuickControlSpacing = 0;

        public static int kMaxTrackTitleSize = 200;

        public static int AlphaMapDisplayThreshold = 20;
        public static double CacheElementsMultipler = 2.5;

        public static uint kMaxPlaylistSize = 1000;

        public static string kAttributeFavourites = "Favourites";

        public static uint kToastTimeout = 3000;

        /// <summary>
        /// Unlike the other fields, these two are readonly and fixed once the type is initialised.
        /// Any other field here can be reassigned at run time, and every reader sees the change.
        /// </summary>
        public static readonly uint kRegistrationDialogStartupWait = 15000;
        public static readonly uint kTidalRegistrationDialogStartupWait = 5000;

        public static bool ENABLE_ALL_OFF = true;
    }
}
