/*
 * Shows a modal yes/no prompt inside a root container supplied by the caller, with a title header,
 * a prompt body and two buttons. Each button runs its action and then closes the dialog. The
 * Closed handler runs the cancel action unless a button already ran, so closing the dialog any
 * other way counts as cancel. On close, the dialog removes itself from the root container, and the
 * caller never holds a reference to it.
 */
using System;

using CyreTro.Os.App;
using CyreTro.Org;

using Peldevio.KazooLib.Lib;

namespace Peldevio.KazooLib.Widgets
{
    public class PromptDialogWidget
    {
        public PromptDialogWidget(TabHandlers aTabHandlers, IContainerControl aRootContainer, string aYesButtonText, string aNoButtonText, string aTitle, string aPrompt, string aCssClass, Action aOkAction, Action aCancelAction)
        {
            // Note: rootcontainer is passed in. This is used to host the (UI) dialog.
            CommonDialogWidget dialog = new CommonDialogWidget(aTabHandlers, new JDialogOptions(){ParentSelector = ".view-modal-container"},  string.Empty, string.Empty, "40px", "0px", false);
            dialog.Dialog.AddClass("widget-prompt-dialog " + aCssClass);

            IContainerControl header = aTabHandlers.Handler.CreateContainer().WithClass("widget-prompt-dialog-header");
            ILabelControl titleLabel = aTabHandlers.Handler.CreateLabel(aTitle).WithClass("common-text-strong common-text title");
            header.Add(titleLabel);
            dialog.Header.Add(header);

            // This local is captured by both button handlers and the Closed handler. Because of
            // it, pressing No does not run cancel a second time when the dialog closes.
            bool clickHandled = false;

            IContainerControl content = aTabHandlers.Handler.CreateContainer().WithClass("common-background widget-prompt-dialog-body");
            ILabelControl promptLabel = aTabHandlers.Handler.CreateLabel(aPrompt).WithClass("common-text prompt-label");
            content.Add(promptLabel);

            IContainerControl buttonGroup = aTabHandlers.Handler.CreateContainer().WithClass("control-group");

            var noButton = aTabHandlers.HandlerOhJ.CreateButton(aNoButtonText).WithClass("common-border-link text-center common-text no-button split2-button");
            noButton.Vclick += delegate
            {
                clickHandled = true;
                // The action runs before CloseDialog, so it runs before the dialog is removed.
                aCancelAction(); 
                dialog.Dialog.CloseDialog();
            };
            buttonGroup.Add(noButton);

            var yesButton = aTabHandlers.HandlerOhJ.CreateButton(aYesButtonText).WithClass("common-border-link text-center common-text yes-button split2-button");
            yesButton.Vclick += delegate 
            {
                clickHandled = true;
                aOkAction();
                dialog.Dialog.CloseDialog();
            };

            buttonGroup.Add(yesButton);
            content.Add(buttonGroup);
            dialog.Body.Add(content);

            aRootContainer.Add(dialog); 
            dialog.Dialog.AddClass("view-media-modal"); // to ensure we use the dialog topmost width.
             
            // The handler is attached before OpenDialog, so every close of this dialog reaches it.
            dialog.Closed += delegate  
            { 
                // dialog is nulled after removal, so a repeated Closed event does nothing.
                if(dialog != null)
                {
                    if(!clickHandled)
                        aCancelAction(); // don't want to do cancel if an explicit was chosen.

                    aRootContainer.FindAndRemoveChild(dialog);
                    dialog = null;
                }
            };

            dialog.Dialog.OpenDialog();                    
 
        }
    }
}
