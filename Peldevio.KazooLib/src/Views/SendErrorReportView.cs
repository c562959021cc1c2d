/*
 * Builds a feedback-reporting panel made of several stacked containers inside one root container,
 * and uses ShowView to keep a single one of them visible at a time. The constructor builds every
 * panel once and then calls InitView, which lets the platform options pick the starting panel
 * through one of three callbacks. Choosing a report type calls SetReportType, which rebuilds the
 * input form and replaces the watchers that copy the stored name and email into its text boxes.
 * Sending saves the contact details, calls GenerateReport and then shows either the thank-you
 * panel or the error panel. The error panel's button goes back through InitView, and Dispose
 * releases the watchers and the root container.
 */
using System;

using CyreTro.Org;
using CyreTro.Os.App;

using Peldevio.KazooLib.Lib;
using Peldevio.KazooLib.Widgets;

namespace Peldevio.KazooLib.Views
{

    public class SendErrorReportView : IControl
    {

        /// <summary>
        /// Supplies the handler factories used to create every control, and the platform options.
        /// It is the only dependency passed in.
        /// </summary>
        private readonly AppTab iAppTab;

        /// <summary>
        /// Root container that holds all eight panels. Id and Dispose both go through it.
        /// </summary>
        private IContainerControl iContainer;

        /// <summary>
        /// Copied from the tab before CreateControls and InitView run, because InitView and the
        /// send handler read it.
        /// </summary>
        private IPlatformRunnerOptions iPlatformRunnerOptions;

        /// <summary>
        /// Shows the two report-type buttons. Selecting one rebuilds iFormContainer and switches to
        /// it.
        /// </summary>
        private IContainerControl iReportTypeFormContainer;

        /// <summary>
        /// Starts empty and is refilled by each SetReportType call.
        /// </summary>
        private IContainerControl iFormContainer;

        private IContainerControl iLoadingContainer;

        private IContainerControl iMessageContainer;

        private IContainerControl iErrorContainer;

        private IContainerControl iLatestContainer;

        private IContainerControl iNotAvailableContainer;

        private IContainerControl iInitContainer;

        /// <summary>
        /// These hold the current name and email watcher subscriptions, so that each form rebuild
        /// can dispose the previous one and Dispose can release the last one.
        /// </summary>
        private IDisposable iUserName;
        private IDisposable iUserEmail;

        /// <summary>
        /// Set by SetReportType. It picks the form's label and placeholder text and is passed to
        /// GenerateReport.
        /// </summary>
        private Boolean iIsEnhancement;

        public SendErrorReportView(AppTab aAppTab)
        {
            iAppTab = aAppTab;
            iPlatformRunnerOptions = iAppTab.PlatformRunnerOptions;
            // Controls must exist before InitView runs, because its callbacks call ShowView on
            // these containers.
            CreateControls();
            InitView();
        }

        private void InitView()
        {
            // The first callback shows the report-type choice, the second the update notice and
            // the third the error panel. The error panel's button calls this method again, so a
            // retry re-runs this check instead of jumping straight back to the form.
            iPlatformRunnerOptions.CheckForReportTo.Invoke(
                () => { ShowView(iReportTypeFormContainer); },
                () => { ShowView(iLatestContainer); }, () => { ShowView(iErrorContainer); });
        }

        private void CreateControls()
        {
            iContainer = iAppTab.TabHandler.Handler.CreateContainer();

            // init container

            iInitContainer = iAppTab.TabHandler.Handler.CreateContainer();
            // This is the only panel whose Visible is not set to false, so it is what shows until
            // an InitView callback switches panels.
            var no = new NoDataWidget(iAppTab.TabHandler, String.Empty, String.Empty, true);
            iInitContainer.Add(no);

            // loading container

            iLoadingContainer = iAppTab.TabHandler.Handler.CreateContainer();
            // Every panel after the init one starts hidden and only appears through ShowView.
            iLoadingContainer.Visible = false;

            var nod = new NoDataWidget(iAppTab.TabHandler, "Sending to Peldevio...", String.Empty, true);
            iLoadingContainer.Add(nod);

            //latest container

            iLatestContainer = iAppTab.TabHandler.Handler.CreateContainer();
            iLatestContainer.Visible = false;

            var nox = new NoDataWidget(iAppTab.TabHandler,
                                       "You can only send feedback if you are running the latest version of Kazoo.  Please update your Kazoo software.",
                                       String.Empty, false);
            iLatestContainer.Add(nox);


            //not available container

            iNotAvailableContainer = iAppTab.TabHandler.Handler.CreateContainer();
            iNotAvailableContainer.Visible = false;

            var noy = new NoDataWidget(iAppTab.TabHandler,
                                       "Reporting to Peldevio is not currently available.  Please ensure you have a working internet connection and try again.",
                                       String.Empty, false);
            iNotAvailableContainer.Add(noy);

            // message container

            iMessageContainer = iAppTab.TabHandler.Handler.CreateContainer();
            iMessageContainer.Visible = false;

            var messageHeader = iAppTab.TabHandler.Handler.CreateLabel("Thank you")
                .WithClass("dialog-header common-text");
            iMessageContainer.Add(messageHeader);
            var messageBody = iAppTab.TabHandler.Handler.CreateContainer().WithClass("dialog-body");
            messageBody.Add(iAppTab.TabHandler.Handler.CreateLabel("Your feedback has been sent to Peldevio")
                                .WithClass("common-text"));
            iMessageContainer.Add(messageBody);

            // error container

            iErrorContainer = iAppTab.TabHandler.Handler.CreateContainer();
            iErrorContainer.Visible = false;

            var errorHeader = iAppTab.TabHandler.Handler.CreateLabel("We're Sorry").WithClass("dialog-header common-error");

            iErrorContainer.Add(errorHeader);

            var errorBody = iAppTab.TabHandler.Handler.CreateContainer().WithClass("dialog-body");
            errorBody.Add(
                iAppTab.TabHandler.Handler.CreateLabel(
                    "There was a problem sending your feedback to Peldevio.  Please try again later or contact us at <u>support@vendor.example</u>")
                    .WithClass("common-text"));
            iErrorContainer.Add(errorBody);

            var errorButtons = iAppTab.TabHandler.Handler.CreateContainer().WithClass("dialog-body");


            var errorBtn = iAppTab.TabHandler.HandlerOhJ.CreateButton("Back to Form")
                .WithClass("common-link common-border dialog-center-button");
            errorButtons.Add(errorBtn);

            iErrorContainer.Add(errorButtons);

            // Returns through InitView rather than to the form directly, so the check above
            // decides where the user lands.
            errorBtn.Vclick += (s, e) => InitView();


            //report type form

            iReportTypeFormContainer = iAppTab.TabHandler.Handler.CreateContainer();
            iReportTypeFormContainer.Visible = false;

            var formReportTypeTitle = iAppTab.TabHandler.Handler.CreateContainer().WithClass("common-text dialog-header");
            formReportTypeTitle.Add(
                iAppTab.TabHandler.Handler.CreateLabel("Report to Peldevio...").WithClass("control-header common-text"));

            iReportTypeFormContainer.Add(formReportTypeTitle);

            var formReportTypeControlGroup = iAppTab.TabHandler.Handler.CreateContainer().WithClass("common-link control-group");

            iReportTypeFormContainer.Add(formReportTypeControlGroup);

            formReportTypeControlGroup.Add(
                iAppTab.TabHandler.Handler.CreateLabel("Please choose the type of feedback you wish to send:")
                    .WithClass("control-header common-text"));

            // Problem report

            var errorButton = iAppTab.TabHandler.HandlerOhJ.CreateButton("Problem report")
                .WithClass("common-background button-submit common-border-link text-center common-text");

            // SetReportType runs before ShowView so the form is already rebuilt for the chosen
            // type when it becomes visible.
            errorButton.Vclick += (s, e) =>
                {
                    SetReportType(false);
                    ShowView(iFormContainer);

                };

            formReportTypeControlGroup.Add(errorButton);

            // Suggestion for improvement

            var shareButton = iAppTab.TabHandler.HandlerOhJ.CreateButton("Suggestion for improvement")
                .WithClass("common-background button-submit common-border-link text-center common-text");

            // The suggestion path sets the flag to true, which switches the form labels to the
            // suggestion wording.
            shareButton.Vclick += (s, e) =>
                {
                    SetReportType(true);
                    ShowView(iFormContainer);

                };

            formReportTypeControlGroup.Add(shareButton);

            // Problem / Sharing form

            iFormContainer = iAppTab.TabHandler.Handler.CreateContainer();
            // Left empty here. Its content depends on the report type and is built only when a
            // type is picked.
            iFormContainer.Visible = false;

            // All eight panels must be children of the root, and each must be one of the
            // containers ShowView hides, or it could stay visible next to the selected one.
            iContainer.Add(iMessageContainer);
            iContainer.Add(iErrorContainer);
            iContainer.Add(iReportTypeFormContainer);
            iContainer.Add(iFormContainer);
            iContainer.Add(iLoadingContainer);
            iContainer.Add(iLatestContainer);
            iContainer.Add(iInitContainer);
            iContainer.Add(iNotAvailableContainer);
        }

        /// <summary>
        /// Rebuilds the whole form on every call. Clear removes the previous form's controls, so
        /// switching type several times leaves just one form, and every handler below captures that
        /// call's new inputs.
        /// </summary>
        private void SetReportType(bool aIsEnhancement)
        {
            iIsEnhancement = aIsEnhancement;

            iFormContainer.Clear();
            var sendBtn =
                iAppTab.TabHandler.HandlerOhJ.CreateButton("Report to Peldevio")
                    .WithClass("common-background button-submit common-border-link text-center common-text");
            // The send button starts disabled and is enabled only once the description box has
            // text.
            sendBtn.Disabled = true;

           var formReportTypeTitle = iAppTab.TabHandler.Handler.CreateContainer().WithClass("common-text dialog-header");
            formReportTypeTitle.Add(
                iAppTab.TabHandler.Handler.CreateLabel("Report to Peldevio..."));

            iFormContainer.Add(formReportTypeTitle);

            var commentsWrapper =
                iAppTab.TabHandler.HandlerOhJ.CreateContainer().WithClass("common-group common-link");

            commentsWrapper.Add(
                iAppTab.TabHandler.Handler.CreateLabel(iIsEnhancement
                                                           ? "Description of suggestion"
                                                           : "Description of problem").WithClass(
                                                               "control-header common-text"));

            var inputComment =
                iAppTab.TabHandler.HandlerOhJ.CreateTextArea(new JTextAreaOptions()
                    {
                        PlaceHolder =
                            iIsEnhancement
                                ? "details of your suggestion for improvement"
                                : "steps to reproduce your problem and what you expected"
                    }).WithClass("common-background common-border common-text");

            // Re-evaluated on every change. Typing "x" enables sending and clearing the box
            // disables it again, while a description of only spaces still counts as non-empty. The
            // name and email boxes play no part in this.
            inputComment.Change += (s1, e1) => { sendBtn.Disabled = inputComment.Text == String.Empty; };

            commentsWrapper.Add(inputComment);

            iFormContainer.Add(commentsWrapper);

            // optional contact
            iFormContainer.Add(
                iAppTab.TabHandler.Handler.CreateLabel(
                    "From time to time we may need more information than provided.  If you are happy for us to contact you, you can optionally enter your name and email.")
                    .WithClass("control-header control-subheader common-text"));

            var nameWrapper = iAppTab.TabHandler.HandlerOhJ.CreateContainer().WithClass(
                "split2 control-group common-link left-control");
            nameWrapper.Add(
                iAppTab.TabHandler.Handler.CreateLabel("Name")
                    .WithClass("control-header common-text"));

            var nameInputWrapper = iAppTab.TabHandler.HandlerOhJ.CreateContainer().WithClass("controls");
            var inputName =
                iAppTab.TabHandler.HandlerOhJ.CreateTextbox(new JTextboxOptions()
                    {
                        Confirm = false,
                        Placeholder = String.Empty,
                        InputCssClass = "common-background common-border common-text"
                    }).WithClass("");

            inputName.Change += (s1, e1) => { };
            // Disposes the previous watcher before replacing it. Without this, a box removed by
            // Clear would keep getting name updates, and each rebuild would add one more
            // subscription.
            if (iUserName != null)
            {
                iUserName.Dispose();
            }
            // Each new user name value reported by the watcher is written into this call's name
            // box.
            iUserName = iPlatformRunnerOptions.WatchableUserName.CreateWatcher((text) =>
                {
                    inputName.Text = text;
                });

            nameInputWrapper.Add(inputName);

            nameWrapper.Add(nameInputWrapper);

            iFormContainer.Add(nameWrapper);

            // email

            var emailWrapper = iAppTab.TabHandler.HandlerOhJ.CreateContainer().WithClass(
                "split2 control-group common-link right-control");
            emailWrapper.Add(
                iAppTab.TabHandler.Handler.CreateLabel("Email")
                    .WithClass("control-header common-text"));
            var emailInputWrapper = iAppTab.TabHandler.HandlerOhJ.CreateContainer().WithClass("controls");
            var inputEmail =
                iAppTab.TabHandler.HandlerOhJ.CreateTextbox(new JTextboxOptions()
                    {
                        Confirm = false,
                        Placeholder = String.Empty,
                        InputCssClass = "common-background common-border common-text"
                    }).WithClass("");

            inputEmail.Change += (s1, e1) => {  };
            // Same replacement rule as for the name watcher, applied to the email subscription.
            if (iUserEmail != null)
            {
                iUserEmail.Dispose();
            }
            // Each new email value reported by the watcher is written into this call's email box.
            iUserEmail = iPlatformRunnerOptions.WatchableEmail.CreateWatcher((text) =>
            {
                inputEmail.Text = text;
            });

            emailInputWrapper.Add(inputEmail);

            emailWrapper.Add(emailInputWrapper);


            iFormContainer.Add(emailWrapper);
            // Added last, so it sits below the optional contact fields.
            iFormContainer.Add(sendBtn);


            // Reads the inputs captured by this rebuild. An empty name or email is still saved and
            // sent, because only the description is checked.
            sendBtn.Vclick += (s2, e2) =>
                {
                    
                    // The name and email are saved before the report is generated, so they are
                    // kept even when sending fails.
                    iPlatformRunnerOptions.SetUserName(inputName.Text);
                    iPlatformRunnerOptions.SetEmail(inputEmail.Text);
                    ShowView(iLoadingContainer);
                    // GenerateReport is called inside the click handler, and only its Error flag
                    // is used to choose between the error panel and the thank-you panel.
                    var result = iPlatformRunnerOptions.GenerateReport(inputName.Text, inputEmail.Text, inputComment.Text, iIsEnhancement);
                    if (result.Error)
                    {
                        ShowView(iErrorContainer);
                    }
                    else
                    {
                        ShowView(iMessageContainer);
                    }

                };
        }


        /// <summary>
        /// Hides all eight panels and then shows the target last, so the target ends up visible
        /// even when it is one of the panels just hidden.
        /// </summary>
        private void ShowView(IContainerControl aContainer)
        {
            iReportTypeFormContainer.Visible = false;
            iFormContainer.Visible = false;
            iLoadingContainer.Visible = false;
            iMessageContainer.Visible = false;
            iErrorContainer.Visible = false;
            iLatestContainer.Visible = false;
            iInitContainer.Visible = false;
            iNotAvailableContainer.Visible = false;
            aContainer.Visible = true;
        }

        /// <summary>
        /// The view is identified by its root container's Id.
        /// </summary>
        public string Id
        {
            get { return iContainer.Id; }
        }

        /// <summary>
        /// Each watcher field is nulled after disposal, so a later SetReportType or Dispose call
        /// skips it. The root container is disposed last.
        /// </summary>
        public void Dispose()
        {
            if (iUserName != null)
            {
                iUserName.Dispose();
                iUserName = null;
            }
            if (iUserEmail != null)
            {
                iUserEmail.Dispose();
                iUserEmail = null;
            }
            iContainer.Dispose();
        }
    }

}
