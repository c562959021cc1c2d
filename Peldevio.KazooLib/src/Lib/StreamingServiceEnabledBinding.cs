/*
 * Reports through a callback whether a named service's credentials are enabled in the current room
 * while music is enabled. Bind reports false first, then watches the music enabled flag. Each
 * report disposes the previous credentials watcher and subscription and, when music is enabled,
 * requests a new subscription from the room's music and watches its credentials. The callback
 * fires only when iEnabled changes. UnBind cancels the token that these callbacks capture, so late
 * subscriptions are disposed and late credential reports are ignored, then it releases the rest.
 */
using System;
using System.Threading;
using CyreTro.Os.App;

namespace Peldevio.KazooLib.Lib
{
  public class StreamingServiceEnabledBinding : ControlBinding
  {
    readonly Action<bool> iCallback;
    readonly string iServiceId;
    Binding<bool> iMusicEnabledBinding;
    ICredentialsSubscription iSubscription;
    IDisposable iCredentialsWatcher;
    bool iEnabled;
    CancellationTokenSource iCancelTokenSource;

    public StreamingServiceEnabledBinding(string aServiceId, Action<bool> aCallback)
    {
      iServiceId = aServiceId;
      iCallback = aCallback;
    }

    protected override void Bind (IRoomController aCurrentRoom)
    {
      iEnabled = false;
      iCallback (iEnabled);

      // The token source is null only before the first Bind or after UnBind, so this checks that
      // Bind is not called twice in a row.
      Do.Assert (iCancelTokenSource == null);

      iCancelTokenSource = new CancellationTokenSource ();

      var token = iCancelTokenSource.Token;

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

          // Create hands back its subscription through a callback, and the watcher is cleared
          // again there because another music report may have set one in the meantime.
          aCurrentRoom.Music.Create(iServiceId, aSubscription => {

            if (iCredentialsWatcher != null) {
              iCredentialsWatcher.Dispose ();
              iCredentialsWatcher = null;
            }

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
                
              if (aCredentials.Enabled && !iEnabled) {
                iEnabled = true;
                iCallback (iEnabled);
              } else if (!aCredentials.Enabled && iEnabled) {
                iEnabled = false;
                iCallback (iEnabled);
              }
            });
          });
        } else if (iEnabled) {
          // When music turns off, a true state is reported as false once; a false state stays
          // silent.
          iEnabled = false;
          iCallback (iEnabled);
        }
      });
    }

    protected override void UnBind()
    {
      if (iMusicEnabledBinding != null) {
        iMusicEnabledBinding.Dispose ();
        iMusicEnabledBinding = null;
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

      iEnabled = false;
    }
  }
}
