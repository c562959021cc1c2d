/*
 * Reports through a callback whether a named service is usable in the current room, meaning its
 * credentials are enabled and radio is enabled. Bind first reports false, then watches the radio
 * enabled flag and the music enabled flag. Each music report drops the current credentials
 * subscription and watcher and, when music is enabled, asks the room's music to create a new
 * subscription whose credentials watcher updates the service state. The callback fires only when
 * one of the two inputs changes. A cancellation token, cancelled in UnBind, stops callbacks that
 * arrive after unbinding from acting or keeping subscriptions.
 */
using System;
using System.Threading;
using CyreTro.Os.App;

namespace Peldevio.KazooLib.Lib
{
  public class RadioServiceEnabledBinding : ControlBinding
  {
    readonly Action<bool> iCallback;
    readonly string iServiceId;
    Binding<bool> iMusicEnabledBinding;
    Binding<bool> iRadioEnabledBinding;
    ICredentialsSubscription iSubscription;
    IDisposable iCredentialsWatcher;
    bool iServiceEnabled;
    bool iRadioEnabled;
    CancellationTokenSource iCancelTokenSource;

    public RadioServiceEnabledBinding(string aServiceId, Action<bool> aCallback)
    {
      iServiceId = aServiceId;
      iCallback = aCallback;
    }

    protected override void Bind (IRoomController aCurrentRoom)
    {
      iServiceEnabled = false;
      iCallback (iServiceEnabled);

      // UnBind is what clears the token source, so Bind must not run twice without an UnBind
      // between them.
      Do.Assert (iCancelTokenSource == null);

      iCancelTokenSource = new CancellationTokenSource ();

      var token = iCancelTokenSource.Token;

      iRadioEnabledBinding = new Binding<bool>(aCurrentRoom.Radio.Enabled, radioenabled => {
        // Only a change in radio state fires the callback; a report of true twice in a row calls
        // it once.
        if(radioenabled != iRadioEnabled)
        {
          iRadioEnabled = radioenabled;
          iCallback (iServiceEnabled && iRadioEnabled);
        }
      });

      iMusicEnabledBinding = new Binding<bool>(aCurrentRoom.Music.Enabled, enabled => {

        if (iCredentialsWatcher != null) {
          iCredentialsWatcher.Dispose ();
          iCredentialsWatcher = null;
        }

        if(iSubscription != null)
        {
          iSubscription.Dispose();
          iSubscription = null;
        }

        if (enabled)
        {
          if(token.IsCancellationRequested)
          {
            return;
          }

          aCurrentRoom.Music.Create(iServiceId, aSubscription => {

            if (iCredentialsWatcher != null) {
              iCredentialsWatcher.Dispose ();
              iCredentialsWatcher = null;
            }

            // A subscription delivered after UnBind is disposed at once instead of being stored.
            if(token.IsCancellationRequested)
            {
              aSubscription.Dispose();
              return;
            }

            if(iSubscription != null)
            {
              iSubscription.Dispose();
            }

            iSubscription = aSubscription;

            iCredentialsWatcher = iSubscription.Credentials.CreateWatcher(aCredentials => {

              if(token.IsCancellationRequested)
              {
                return;
              }

              // Only transitions of the credential state update iServiceEnabled and fire the
              // callback with the combined value.
              if (aCredentials.Enabled && !iServiceEnabled) {
                iServiceEnabled = true;
                iCallback (iServiceEnabled && iRadioEnabled);
              } else if (!aCredentials.Enabled && iServiceEnabled) {
                iServiceEnabled = false;
                iCallback (iServiceEnabled && iRadioEnabled);
              }
            });
          });
        } else if (iServiceEnabled) {
          iServiceEnabled = false;
          iCallback (iServiceEnabled && iRadioEnabled);
        }
      });
    }

    protected override void UnBind()
    {
      if (iMusicEnabledBinding != null) {
        iMusicEnabledBinding.Dispose ();
        iMusicEnabledBinding = null;
      }

      if (iRadioEnabledBinding != null) {
        iRadioEnabledBinding.Dispose ();
        iRadioEnabledBinding = null;
      }

      if (iCancelTokenSource != null) {
        iCancelTokenSource.Cancel ();
        iCancelTokenSource = null;
      }

      if (iCredentialsWatcher != null) {
        iCredentialsWatcher.Dispose ();
        iCredentialsWatcher = null;
      }

      if(iSubscription != null)
      {
        iSubscription.Dispose();
        iSubscription = null;
      }

      iServiceEnabled = false;
    }
  }
}
