/*
 * Shows a transient toast dialog with a text label and, when an undo action is given, an Undo
 * button. A first timer fires after aTimeout, hides the dialog so its fade runs, and starts a
 * second timer that closes the dialog after kFadeTimeout. Closing, whether by timer or by Undo,
 * raises Close. Close calls aClosed and then Cleanup, which disposes the timer and removes the
 * dialog.
 */
using System;

using CyreTro.Org;
using CyreTro.Os.App;

using Peldevio.KazooLib.Lib;

namespace Peldevio.KazooLib.Widgets
{
    public class ToastWidget
    {
        public ToastWidget(TabHandlers aTabHandlers, IWatchableThread aWatchableThread, IContainerControl aRootContainer, string aText, string aCssClass, uint aTimeout, Action aClosed, Action aUndoAction)
        {
            iRootContainer = aRootContainer;

            iDialog = aTabHandlers.HandlerOhJ.CreateDialog(new JDialogOptions(){BackDropCssClass = "clearbackdrop", ParentSelector = ".view-modal-container"}).WithClass("widget-toast common-border common-background " + aCssClass);

            IContainerControl content = aTabHandlers.Handler.CreateContainer().WithClass("content-container");

            ILabelControl contentLabel = aTabHandlers.Handler.CreateLabel(aText).WithClass("common-text-strong common-text pull-lef content-text ellipsis");
            content.Add(contentLabel);

            JButton undoButton = aTabHandlers.HandlerOhJ.CreateButton("Undo").WithClass("common-link pull-right content-undo");
            // Closing here also raises Close, so Cleanup disposes the pending hide timer.
            undoButton.Vclick += delegate { aUndoAction(); if (iDialog != null) iDialog.CloseDialog(); };

            if(aUndoAction != null)
                content.Add(undoButton);

            // The iDialog checks make each timer callback do nothing once Cleanup has nulled the
            // dialog.
            iTimer = new WatchableTimer(aWatchableThread, () => { if (iTimer != null) iTimer.Dispose(); if(iDialog != null){iDialog.Visible = false; iTimer = new WatchableTimer(aWatchableThread, () =>{if(iDialog!=null) iDialog.CloseDialog();}); iTimer.FireIn(kFadeTimeout);}});
            iTimer.FireIn(aTimeout);

            iDialog.Close += delegate { if (aClosed != null) aClosed(); Cleanup(); };
            iDialog.FadeOut = kFadeTimeout;
            aRootContainer.Add(iDialog);

            iDialog.Add(content);

            iDialog.OpenDialog();
            iDialog.Refresh();
        }

        private void Cleanup()
        {
            if(iTimer != null)
            {
                iTimer.Dispose();
                iTimer = null;
            }
            if(iDialog != null)
            {
                iRootContainer.FindAndRemoveChild(iDialog);
                iDialog = null;
            }
        }

        /// <summary>
        /// The same value is used for the dialog's FadeOut and for the close delay, so the dialog
        /// closes once its fade has had time to finish.
        /// </summary>
        private static uint kFadeTimeout = 500;

        private WatchableTimer iTimer;
        private JDialog iDialog;
        private readonly IContainerControl iRootContainer;
    }
}
