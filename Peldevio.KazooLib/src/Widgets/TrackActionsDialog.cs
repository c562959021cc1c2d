/*
 * Shows a popover dialog positioned at a given control, holding buttons supplied by the caller in
 * the order given. While the popover is open, the parent scroller, if any, has scrolling disabled,
 * and Dispose re-enables it. Closing the dialog calls the closed callback unless Dispose has
 * already set the disposed flag. The caller's controls supply the button behaviour; this class
 * only places them in a container.
 */
using System;
using System.Collections.Generic;
using Peldevio.KazooLib.Lib;
using CyreTro.Os.App;
using CyreTro.Org;

namespace Peldevio.KazooLib.Widgets
{
    public class TrackActionsDialog : IDisposable
    {
        readonly AppTab iAppTab;
        readonly IControl iPosition;
        readonly TabHandlers iHandlers;
        readonly Action iClosed;
        /// <summary>
        /// May be null. When given, its scrolling is disabled while the popover is open so the list
        /// behind it stays still.
        /// </summary>
        readonly JScroller iParentScroller;
        readonly String iCssClass;
        
        JDialog iDialog;
        IContainerControl iDialogContent;
        Boolean iDisposed;

        public TrackActionsDialog(AppTab aAppTab, JScroller aParentScroller, IControl aPosition, String aCssClass, Action aClosed, IEnumerable<IControl> aButtons)
        {
            iAppTab = aAppTab;
            iParentScroller = aParentScroller;
            iPosition = aPosition;
            iCssClass = aCssClass;
            iHandlers = iAppTab.TabHandler;
            iClosed = aClosed;
            CreateControls(aButtons);
        }

        public void CloseDialog()
        {
            Do.Assert(!iDisposed);
            iDialog.CloseDialog();
        }

        void CreateControls(IEnumerable<IControl> aButtons)
        {
            iDialog = iHandlers.HandlerOhJ.CreateDialog(new JDialogOptions
                {
                    Position = iPosition,
                    BackDropCssClass = "ohjdialog-backdrop-level2",
                    Anchor = "auto",
                    ModalClassName = "widget-trackactions-dialog"
                }).WithClass("common-fixed-element widget-trackactions-dialog view-media-modal-level2").WithClass(iCssClass);
            // A close calls the owner's callback only while not disposed; Dispose sets the flag
            // before closing, so its own close is not reported.
            iDialog.Close += (s, e) =>
                {
                    if (!iDisposed)
                    {
                        iClosed();
                    }
                };
            // The arrow element is added before the content, so it comes first among the dialog's
            // children.
            iDialog.Add(iHandlers.Handler.CreateContainer().WithClass("widget-popover-arrow"));
            
            iDialogContent = iHandlers.Handler.CreateContainer().WithClass("widget-trackactions-dialog-container common-background");
            iDialogContent.Add(CreateButtonsContainer(aButtons));
            // Scrolling is disabled before the dialog opens, and only Dispose enables it again;
            // closing alone leaves it disabled.
            if (iParentScroller != null)
                iParentScroller.ScrollerDisabled = true;
            iDialog.OpenDialog();
            // The content is added after OpenDialog, and Refresh is called once everything is in
            // place.
            iDialog.Add(iDialogContent);
            iDialog.Refresh();
        }

        IContainerControl CreateButtonsContainer(IEnumerable<IControl> aButtons)
        {
            IContainerControl container = iHandlers.Handler.CreateContainer().WithClass("widget-trackactions-dialog-buttons-container");
            // Buttons are added in the order the sequence yields them. An empty sequence gives an
            // empty container.
            foreach (IControl item in aButtons)
            {
                container.Add(item);
            }
            
            return container;
        }

        /// <summary>
        /// The dialog is closed only if still open, and the flag is set first so that closing here
        /// does not invoke the closed callback. It is then disposed, so it does not stay in the page.
        /// </summary>
        public void Dispose()
        {
            Do.Assert(!iDisposed);
            iDisposed = true;
            if (iDialog.IsOpen)
                iDialog.CloseDialog();
            iDialog.Dispose();
            if (iParentScroller != null)
                iParentScroller.ScrollerDisabled = false;
        }
    }
}
