/*
 * Builds a browser subheader whose home button, back button and title label follow the state of a
 * ContentBrowser. The constructor builds the control tree once. SetContentBrowser attaches the
 * click handlers on its first call and, on every call, replaces three bindings that keep the
 * buttons' Disabled flags and the title text in step with the browser. Unbind releases those
 * bindings, and ViewChangeVisible adds or removes a view toggle inside the toolbar container.
 * Dispose unbinds before disposing the outer container.
 */
using CyreTro.Os.App;
using Peldevio.KazooLib.Lib;
using Peldevio.KazooLib.Views;
using CyreTro.Org;

namespace Peldevio.KazooLib.Widgets
{
    public class MusicSubheaderWidget
     :
    IControl
    {
        private TabHandlers iHandlers;
        private IContainerControl iContainer;

        private IContainerControl iTitleContainer;
        private ILabelControl iTitleLabel;

        private JButtonContainer iIconContainer;
        private IContainerControl iToolBarContainer;

        private JButton iBackBtn;
        private JButton iHomeBtn;
        private IObservableImageControl iIcon;
        private ViewToggleButtonWidget iViewToggleButtonWidget;

        private AppTab iAppTab;
        private MusicViewPersistence iPersistence;

        private ContentBrowser iContentBrowser;
        private Binding<bool> iIsHomeBinding;
        private Binding<bool> iBackAvailableBinding;
        private Binding<string> iTitleBinding;

        /// <summary>
        /// aIncludeLogo only decides whether an image is placed ahead of the home button. The tab's
        /// handlers supply the factories that create every control.
        /// </summary>
        public MusicSubheaderWidget(AppTab aAppTab, MusicViewPersistence aPersistence, bool aIncludeLogo = false)
        {
            iAppTab = aAppTab;
            iPersistence = aPersistence;
            iHandlers = aAppTab.TabHandler;

            CreateControls(aIncludeLogo);
        }

        /// <summary>
        /// Nesting is outer container, then title container, then the icon container, toolbar
        /// container and title label in that order. The icon container holds the optional logo,
        /// then home, then back.
        /// </summary>
        private void CreateControls(bool aIncludeLogo = false)
        {
            iContainer = iHandlers.Handler.CreateContainer().WithClass("ellipsis view-subheader");

            iIconContainer =
                iHandlers.HandlerOhJ.CreateButtonContainer().WithClass("header-browser-icon left");

            if (aIncludeLogo)
            {
                iIcon = iHandlers.Handler.CreateImage("img/endpoints/tunein-icon.png").WithClass("tab-icon left");
                iIconContainer.Add(iIcon);
            }

            //add in button (always same)
            iHomeBtn =
                iHandlers.HandlerOhJ.CreateButton(string.Empty).WithClass("header-widget-icon icon-Folder-Root common-link");
            iIconContainer.Add(iHomeBtn);

            //add in back button
            iBackBtn =
                iHandlers.HandlerOhJ.CreateButton(string.Empty).WithClass("icon-Folder-Back header-widget-icon common-link");
            iIconContainer.Add(iBackBtn);

            iToolBarContainer =
                iHandlers.Handler.CreateContainer().WithClass("header-widget-toolbar right");

            iTitleContainer = iHandlers.Handler.CreateContainer().WithClass("header-widget-container");
            iTitleLabel = iHandlers.HandlerOhJ.CreateLabel(string.Empty).WithClass("header-widget-title header-widget-text ellipsis header-widget-title-text common-text-active");

            iTitleContainer.Add(iIconContainer);
            iTitleContainer.Add(iToolBarContainer);
            iTitleContainer.Add(iTitleLabel);

            iContainer.Add(iTitleContainer);
        }

        /// <summary>
        /// Returns the inner title container, while Id and Dispose work on the outer container
        /// created first in CreateControls.
        /// </summary>
        public IContainerControl Container
        {
            get { return iTitleContainer; }
        }

        public ILabelControl TitleLabel
        {
            get { return iTitleLabel; }
        }

        /// <summary>
        /// This property is write-only. True creates the toggle at most once and false removes and
        /// drops it, so repeating either value changes nothing.
        /// </summary>
        public bool ViewChangeVisible
        {
            set
            {
                if (value)
                {
                    if (iViewToggleButtonWidget == null)
                    {
                        iViewToggleButtonWidget = new ViewToggleButtonWidget(iAppTab, iPersistence);
                        iToolBarContainer.Add(iViewToggleButtonWidget);
                    }
                }
                else if (iViewToggleButtonWidget != null)
                {
                    Helper.FindAndRemoveChild(iToolBarContainer, iViewToggleButtonWidget);
                    iViewToggleButtonWidget = null;
                }
            }
        }

        public IContainerControl IconContainer
        {
            get { return iIconContainer; }
        }

        public IContainerControl ToolBarContainer
        {
            get { return iToolBarContainer; }
        }

        /// <summary>
        /// Each binding is disposed and then nulled, so calling this twice, or before any browser
        /// was set, skips every branch.
        /// </summary>
        public void Unbind()
        {
            if (iIsHomeBinding != null)
            {
                iIsHomeBinding.Dispose();
                iIsHomeBinding = null;
            }
            if (iBackAvailableBinding != null)
            {
                iBackAvailableBinding.Dispose();
                iBackAvailableBinding = null;
            }
            if (iTitleBinding != null)
            {
                iTitleBinding.Dispose();
                iTitleBinding = null;
            }
        }

        /// <summary>
        /// The first call, while iContentBrowser is still null, attaches the click handlers. Later
        /// calls only unbind the previous browser's bindings, so handlers are not stacked. The
        /// handlers read the field at click time, so they act on the latest browser.
        /// </summary>
        public void SetContentBrowser(ContentBrowser aContentBrowser)
        {
            if (iContentBrowser != null)
            {
                Unbind();
            }
            else
            {
                iBackBtn.Vclick += (s, e) =>
                {
                    // Disabled is set by the BackAvailable binding below, so a click while no back
                    // step exists does nothing.
                    if (!iBackBtn.Disabled)
                    {
                        iContentBrowser.NavigateBack();
                    }
                };

                iHomeBtn.Vclick += (s, e) =>
                {
                    if (!iHomeBtn.Disabled)
                    {
                        iContentBrowser.NavigateBackToRoot();
                    }
                };
            }

            iContentBrowser = aContentBrowser;

            // Home is disabled while the browser reports being home; for example, IsHome true
            // gives a disabled home button.
            iIsHomeBinding = new Binding<bool>(
                iContentBrowser.IsHome,
                (isHome) => { iHomeBtn.Disabled = isHome; });
            // The back button's Disabled value is the inverse of BackAvailable, so BackAvailable
            // false disables it.
            iBackAvailableBinding = new Binding<bool>(
                iContentBrowser.BackAvailable,
                (backAvailable) => { iBackBtn.Disabled = !backAvailable; });
            iTitleBinding = new Binding<string>(
                iContentBrowser.Title,
                (title) => { iTitleLabel.Text = title; });
        }

        public string Id
        {
            get { return iContainer.Id; }
        }

        /// <summary>
        /// Bindings are released first so none stays attached to controls that are about to be
        /// disposed.
        /// </summary>
        public void Dispose()
        {
            Unbind();
            iContainer.Dispose();
        }
    }
}
