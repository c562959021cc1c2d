/*
 * Builds a dialog holding a border layout. The layout has an optional close button and an optional
 * header with an icon and title in the top region, and it exposes body and footer regions to
 * callers. The dialog's own Close event is re-raised as Closed with this widget as sender. Dispose
 * closes the dialog if it is open and then disposes it.
 */
using System;
using CyreTro.Os.App;
using CyreTro.Org;

namespace Peldevio.KazooLib.Widgets
{
    public class CommonDialogWidget : IControl
    {
        TabHandlers iHandlers;
        JDialog iContainer;
        JDialogOptions iJDialogOptions;

        public event EventHandler Closed;

        public CommonDialogWidget(TabHandlers aHandlers, JDialogOptions aJDialogOptions, string aTitle, string aIcon, string aHeaderHeight, string aFooterHeight, bool aHasClose)
        {
            iHandlers = aHandlers;
            iJDialogOptions = aJDialogOptions;
            CreateControl(aTitle, aIcon, aHeaderHeight, aFooterHeight, aHasClose);
        }

        protected void CreateControl(string aTitle, string aIcon, string aHeaderHeight, string aFooterHeight, bool aHasClose)
        {
            iContainer = iHandlers.HandlerOhJ.CreateDialog(iJDialogOptions)
                .WithClass("widget-common-dialog ", "common-background", "common-fixed-element");

            iLayout = iHandlers.HandlerOhJ.CreateBorderLayout(new JBorderLayoutOptions() { TopHeight = aHeaderHeight, BottomHeight = aFooterHeight });

            if (aHasClose == true)
            {
                var btn = iHandlers.HandlerOhJ.CreateButton(string.Empty)
                    .WithClass("widget-common-dialog-close", "icon-Close", "icon-common", "common-link");

                iContainer.Add(btn);
                btn.Vclick += (s, e) => { iContainer.CloseDialog(); };
            }

            // The header is skipped only when the height string is exactly "0", so "0px" still
            // builds it. Without a header, Header returns null, Title reads as empty and writes to
            // Title are ignored.
            if (aHeaderHeight != "0")
            {
                iHeaderContainer = iHandlers.Handler.CreateContainer()
                    .WithClass("widget-common-dialog-header", "border-bottom", "header-widget-text", "common-link");

                if (!string.IsNullOrEmpty(aIcon))
                {
                    // The icon string is applied as a CSS class on its own container.
                    iHeaderContainer.Add(iHandlers.Handler.CreateContainer()
                        .WithClass("widget-common-dialog-header-icon", "common-text", aIcon));
                }

                iTitle = iHandlers.Handler.CreateLabel(aTitle)
                    .WithClass("common-text");

                iHeaderContainer.Add(iTitle);
                iLayout.Top.Add(iHeaderContainer);
            }

            // Closed is read when the dialog closes, so subscribers added after construction are
            // still notified.
            iContainer.Close += (s, e) =>
            {
                if (Closed != null)
                {
                    Closed(this, new EventArgs());
                }
            };

            iContainer.Add(iLayout);
            iLayout.Init();
        }

        public JDialog Dialog
        {
            get { return iContainer; }
        }

        public IContainerControl Body
        {
            get { return iLayout.Middle; }
        }

        public IContainerControl Footer
        {
            get { return iLayout.Bottom; }
        }

        public IContainerControl Header
        {
            get { return iHeaderContainer; }
        }

        public string Title
        {
            get
            {
                if (iTitle == null)
                {
                    return string.Empty;
                }

                return iTitle.Text;
            }
            set
            {
                if (iTitle != null)
                {
                    iTitle.Text = value;
                }
            }
        }

        public string Id
        {
            get { return iContainer.Id; }
        }

        public void Dispose()
        {
            // An open dialog is closed before it is disposed; a closed one is only disposed.
            if (iContainer.IsOpen)
            {
                iContainer.CloseDialog();
            }

            iContainer.Dispose();
        }

        /// <summary>
        /// Assigned in CreateControl. iTitle and iHeaderContainer stay null when no header is
        /// built.
        /// </summary>
        ILabelControl iTitle;
        JBorderLayout iLayout;
        IContainerControl iHeaderContainer;
    }
}
