/*
 * Runs an action with a media endpoint session created on demand, and shows an error screen with a
 * retry button when creation fails or the session reports an error. Create asks the current
 * endpoint for a session and hands it to the action; a null session sets an error flag that blocks
 * further Create calls. Pressing retry hides the message, shows a spinner and starts a timer. When
 * it fires, the error state is cleared and either the constructor's retry action runs or Create is
 * repeated with the last action. A dispose handler makes callbacks that arrive after Dispose do
 * nothing.
 */
using System;
using Peldevio.KazooLib.Lib;
using CyreTro.Os.App;

namespace Peldevio.KazooLib.Widgets
{
  public class CreateSessionActionWidget : IControl, IDisposable
  {
    /// <summary>
    /// Delay passed to FireIn when retry is pressed; the retry itself only runs when the timer
    /// fires.
    /// </summary>
    const int MIN_WAIT_RETRY_TIMER = 1500;
    readonly AppTab iAppTab;
    readonly IContainerControl iContainer;
    IContainerControl iErrorContainer;
    SpinnerWidget iLoader;
    readonly WatchableTimer iMinWaitTimer;
    IProxyMediaEndpoint iMediaEndPoint;
    Action<IMediaEndpointSession> iAction;
    Action iRetryAction;
    bool iErrorOccured;
    NoDataWidget iNoDataWidget;
    bool iRetryInProgress;

    readonly DisposeHandler iDisposeHandler = new DisposeHandler();

    public CreateSessionActionWidget(AppTab aAppTab, IProxyMediaEndpoint aMediaEndPoint, Action aErrorAction)
    {
      iAppTab = aAppTab;
      iMediaEndPoint = aMediaEndPoint;
      iRetryAction = aErrorAction;
      iContainer = aAppTab.TabHandler.Handler.CreateContainer();

      iMinWaitTimer = new WatchableTimer(aAppTab.Network, () => {
        HideError ();
        iErrorOccured = false;
        iRetryInProgress = false;
        // A retry action from the constructor takes the place of re-running Create.
        if(iRetryAction != null)
        {
          iRetryAction.Invoke ();
        }
        else
        {
          // The stored action is cleared so that Create does not skip the same action again.
          var action = iAction;
          iAction = null;
          Create("CreateSessionActionWidget.CreateSessionActionWidget", action);
        }

      });
    }

    public void SetServer(IProxyMediaEndpoint aMediaEndPoint)
    {
      HideError();
      // Clearing the error flag lets the next Create call reach the new endpoint.
      iErrorOccured = false;
      iMediaEndPoint = aMediaEndPoint;
    }

    public void Create(string aId, Action<IMediaEndpointSession> aAction)
    {
      iDisposeHandler.WhenNotDisposed (() => {
        
        // Calls are skipped while an error is pending and when the same action delegate is passed
        // again.
        if(!iErrorOccured && iAction != aAction)
        {
          iAction = aAction;
          if(iMediaEndPoint != null)
          {
            iAppTab.Log.Write("Creating [Action] MediaEndPoint(" + iMediaEndPoint.Id + ") Session\n");
            iMediaEndPoint.CreateSession(aId, session => {
              // WhenNotDisposed returning false means the widget was disposed before the session
              // arrived, so the session is disposed here instead of being handed on.
              if(!iDisposeHandler.WhenNotDisposed(() => {

                HideSpinner();

                if(session != null)
                {
                  // A session that arrives after an earlier failure set the error flag is not
                  // handed to the action.
                  if(!iErrorOccured)
                  {
                    session.Error = error => {

                      iDisposeHandler.WhenNotDisposed(() => {

                        iAppTab.Log.Write("Create MediaEndPoint Session Error Callback - " + error.ToString() + "\n");

                        ShowError ();

                      });
                    };
                    HideError ();
                    aAction.Invoke (session);
                  }
                }
                else
                {
                  iAppTab.Log.Write("Create MediaEndPoint Session Error - Session is null\n");
                  iErrorOccured = true;
                  ShowError ();
                }
              }) && session != null)
              {
                session.Dispose();
              }
            });

          }
          else
          {
            iAppTab.Log.Write("Create MediaEndPoint Session Error - MediaEndPoint is null\n");
          }
        }
      });
    }

    public string Id
    {
      get
      {
        return iContainer.Id;
      }
    }

    void ShowSpinner()
    {
      iLoader = new SpinnerWidget (iAppTab.TabHandler, "spinner-lg", true);
      iErrorContainer.Add (iLoader);
    }

    void HideSpinner()
    {
      if (iLoader != null) {
        iLoader.Visible = false;
        Helper.FindAndRemoveChild (iErrorContainer, iLoader);
        iLoader = null;
      }
    }

    public void HideError()
    {
      if (iErrorContainer != null) {
        iErrorContainer.Visible = false;
        HideSpinner ();
        Helper.FindAndRemoveChild (iContainer, iErrorContainer);
        iErrorContainer = null;
      }
    }

    void ShowError()
    {
      // The error screen is built only once; later errors reuse it while it is shown.
      if(iErrorContainer == null)
      {
        iErrorContainer = iAppTab.TabHandler.Handler.CreateContainer ().WithClass("full-screen common-background");

        iNoDataWidget = new NoDataWidget (iAppTab.TabHandler, "There was a problem retrieving your content");

        iErrorContainer.Add(iNoDataWidget);

        var retryButtonContainer = iAppTab.TabHandler.Handler.CreateContainer ().WithClass("controls button-retry button-center");

        var retryButton = iAppTab.TabHandler.HandlerOhJ.CreateButton ("Retry").WithClass("ohjbutton common-fixed-element common-link common-border common-noshadow");

        retryButtonContainer.Add(retryButton);

        iNoDataWidget.Container.Add(retryButtonContainer);

        iContainer.Add(iErrorContainer);

        retryButton.Vclick += (s, e) => {

          // The flag stops repeated clicks from starting the timer again until the timer has
          // fired.
          if (!iRetryInProgress) {
            iRetryInProgress = true;
            iAppTab.Log.Write ("Retry Create Session - session is null\n");

            iNoDataWidget.Container.Visible = false;

            ShowSpinner ();

            iMinWaitTimer.FireIn (MIN_WAIT_RETRY_TIMER);
          }
        };
      }
    }

    #region IDisposable implementation

    public void Dispose()
    {
      // The handler is disposed first so that session callbacks arriving during teardown are
      // ignored.
      iDisposeHandler.Dispose();
      HideError();
      iContainer.Dispose();
    }

    #endregion
  }
}
