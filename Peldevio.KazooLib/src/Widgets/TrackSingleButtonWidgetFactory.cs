/*
 * Builds the buttons for the track actions as TrackSingleButtonWidget instances. Every button gets
 * the same three message timing values and differs only in label, icon class and extra container
 * class. Each method returns a new widget and keeps no reference to it.
 */
using CyreTro.Os.App;
using Peldevio.KazooLib.Lib;

namespace Peldevio.KazooLib.Widgets
{
    public class TrackSingleButtonWidgetFactory
    {
        /// <summary>
        /// These visible, fade-in and fade-out timings are passed unchanged to every button this
        /// factory creates.
        /// </summary>
        protected const uint kMessageVisibleTime = 700;
        protected const uint kMessageFadeIn = 100;
        protected const uint kMessageFadeOut = 200;

        readonly AppTab iAppTab;

        public TrackSingleButtonWidgetFactory(AppTab aAppTab)
        {
            iAppTab = aAppTab;
        }

       public TrackSingleButtonWidget CreatePlayNowButton(string aLabel, System.Action onClick)
        {
            TrackSingleButtonWidget playNowWidget = null;
            playNowWidget = new TrackSingleButtonWidget(iAppTab, aLabel, "icon-Play", onClick, kMessageVisibleTime, kMessageFadeIn, kMessageFadeOut);
            playNowWidget.Container.AddClass("play-now");
            return playNowWidget;
        }

        public TrackSingleButtonWidget CreatePlayNextButton(string aLabel, System.Action onClick)
        {
            TrackSingleButtonWidget playNextWidget = null;
            playNextWidget = new TrackSingleButtonWidget(iAppTab, aLabel, "icon-Play-AllNext", onClick, kMessageVisibleTime, kMessageFadeIn, kMessageFadeOut);
            playNextWidget.Container.AddClass("play-next");

            return playNextWidget;
        }

        public TrackSingleButtonWidget CreatePlayLaterButton(string aLabel, System.Action onClick)
        {
            TrackSingleButtonWidget playLaterWidget = null;
            playLaterWidget = new TrackSingleButtonWidget(iAppTab, aLabel, "icon-Play-AllLater", onClick, kMessageVisibleTime, kMessageFadeIn, kMessageFadeOut);
            playLaterWidget.Container.AddClass("play-later");

            return playLaterWidget;
        }

        public TrackSingleButtonWidget CreateAddToButton(string aLabel, System.Action onClick)
        {
            TrackSingleButtonWidget addToPlaylistWidget = null;
            // Unlike the other buttons, the add-to button gets no extra container class.
            addToPlaylistWidget = new TrackSingleButtonWidget(iAppTab, aLabel, "icon-AddTo", onClick, kMessageVisibleTime, kMessageFadeIn, kMessageFadeOut);
            return addToPlaylistWidget;
        }

        public TrackSingleButtonWidget CreateFavouriteButton(bool isStarred, System.Action onClick)
        {
            TrackSingleButtonWidget addFavouriteWidget = null;
            // The icon, label and class all follow isStarred. For example, true gives
            // "icon-Starred", "Unfavourite" and the classes "favourites favourites-starred"; false
            // gives "icon-Star", "Favourite" and "favourites".
            var buttonClasses = isStarred ? "icon-Starred" : "icon-Star";
            var label = isStarred ? "Unfavourite" : "Favourite";
            addFavouriteWidget = new TrackSingleButtonWidget(iAppTab, label, buttonClasses, onClick, 
                                                            kMessageVisibleTime, kMessageFadeIn, kMessageFadeOut);
            addFavouriteWidget.Container.AddClass("favourites" + (isStarred ? " favourites-starred" : ""));

            return addFavouriteWidget;
        }

        public TrackSingleButtonWidget CreateDetailsButton(string aLabel, System.Action onClick)
        {
             TrackSingleButtonWidget infoWidget = null;
            infoWidget = new TrackSingleButtonWidget(iAppTab, aLabel, "icon-Info", onClick, kMessageVisibleTime, kMessageFadeIn, kMessageFadeOut);
            // The details button uses the info icon and the "disclosure" container class.
            infoWidget.Container.AddClass("disclosure");

            return infoWidget;
        }
    }
}
