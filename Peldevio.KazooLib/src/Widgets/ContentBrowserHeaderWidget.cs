/*
 * Renders the header above a content browser: home and back buttons plus a title label, all kept
 * in step with the browser through three bindings. The home button is disabled while the browser
 * is at home, and the back button while no back step is available. The label shows the browser's
 * current title. Clicks call the browser's navigation only when the button is enabled, and Dispose
 * removes the bindings before the container.
 */
using CyreTro.Os.App;
using CyreTro.Org;
using CyreTro.MediaEndpoint.Support;

using Peldevio.KazooLib.Lib;

namespace Peldevio.KazooLib.Widgets
{
    class ContentBrowserHeaderWidget : IControl
    {
        IContainerControl iContainer;
        IContainerControl iInnerContainer;
        JButtonContainer iIconContainer;
        ILabelControl iTitleLabel; 

        JButton iBackBtn;
        JButton iHomeBtn; 

        ContentBrowser iContentBrowser;

        Binding<bool> iIsHomeBinding;
        Binding<bool> iBackAvailableBinding;
        Binding<string> iTitleBinding; 

        public ContentBrowserHeaderWidget(AppTab aAppTab, ContentBrowser aContentBrowser)
        {
            iContentBrowser = aContentBrowser;
            iContainer = aAppTab.TabHandler.Handler.CreateContainer()
                .WithClass("ellipsis", "view-subheader");

            // Icon container
            iIconContainer = aAppTab.TabHandler.HandlerOhJ.CreateButtonContainer()
                .WithClass("header-browser-icon", "left");

            iInnerContainer = aAppTab.TabHandler.Handler.CreateContainer()
                .WithClass("header-widget-container");

            // Home button
            iHomeBtn = aAppTab.TabHandler.HandlerOhJ.CreateButton(string.Empty)
                .WithClass("header-widget-icon", "icon-Folder-Root", "common-link");
            iIconContainer.Add(iHomeBtn);

            // Back button
            iBackBtn = aAppTab.TabHandler.HandlerOhJ.CreateButton(string.Empty)
                .WithClass("icon-Folder-Back", "header-widget-icon", "common-link");
            iIconContainer.Add(iBackBtn);

            // Title Label
            iTitleLabel = aAppTab.TabHandler.Handler.CreateLabel(string.Empty)
                .WithClass("header-widget-text", "ellipsis", "header-widget-title-text", "common-text-active");

            // The icon buttons and the title sit in an inner container inside the outer one, and
            // the outer one's Id identifies the widget.
            iInnerContainer.Add(iIconContainer);
            iInnerContainer.Add(iTitleLabel);
            iContainer.Add(iInnerContainer);

            // Bind runs last, so every control that the callbacks touch already exists.
            Bind();
        }

        void Bind()
        {
            iIsHomeBinding = new Binding<bool>(iContentBrowser.IsHome, isHome =>
            {
                iHomeBtn.Disabled = isHome;
            });

            iBackAvailableBinding = new Binding<bool>(iContentBrowser.BackAvailable, backAvailable =>
            {
                iBackBtn.Disabled = !backAvailable;
            });

            iTitleBinding = new Binding<string>(iContentBrowser.Title, title =>
            {
                iTitleLabel.Text = title;
            });

            iBackBtn.Vclick += (s, e) =>
            {
                // Disabled is checked here as well, so a click on a disabled button does nothing.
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

        /// <summary>
        /// Only the three bindings are disposed here; the click handlers are not detached, and
        /// Dispose disposes the container right after.
        /// </summary>
        void Unbind()
        {
            iIsHomeBinding.Dispose();
            iBackAvailableBinding.Dispose();
            iTitleBinding.Dispose();
        }

        public string Id
        {
            get
            {
                return iContainer.Id;
            }
        }

        public void Dispose()
        {
            Unbind();
            iContainer.Dispose();
        }
    }
}
