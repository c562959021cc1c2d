/*
 * Drives a registration banner and dialog for a streaming service. The constructor starts a
 * TidalRegistration, whose result comes back through RegistrationCallback. That callback either
 * records the registration link and passes the banner image address to the banner handler, or
 * clears both. BannerAction opens a RegistrationView in the given container only while a link is
 * known and no view is open. Closing that dialog removes the view and refreshes the registration,
 * which calls RegistrationCallback again.
 */
using System;

using CyreTro.Os.App;

namespace Peldevio.KazooLib.Services
{
    public class TidalRegistrationController : IRegistrationController
    {
        private readonly Peldevio.KazooLib.Lib.AppTab iAppTab;
        private readonly DisposeHandler iDisposeHandler;
        private readonly Peldevio.KazooLib.Lib.TidalRegistration iRegistration;

        private Action<string> iBannerImageHandler;
        private string iRegistrationUri;

        private Peldevio.KazooLib.Views.RegistrationView iRegistrationView;
        private IContainerControl iRegistrationContainer;
        private bool iDisposed;
        
        public TidalRegistrationController(
            Peldevio.KazooLib.Lib.AppTab    aAppTab, 
            string                      aInstallId,
            IStandardHouse              aHouse,
            Peldevio.KazooLib.Lib.IRegistrationEndpoint aRegistrationEndpoint
            )
        {
            iAppTab       = aAppTab;
            iDisposeHandler     = new DisposeHandler();
            
            iRegistration = new Peldevio.KazooLib.Lib.TidalRegistration(
                aHouse, 
                aRegistrationEndpoint,
                DateTime.Now, 
                aInstallId,
                (aResult) => RegistrationCallback(aResult)
                );
        }

        public Action<IContainerControl> BannerAction
        {
            get { return ShowTidalRegistrationDialog; }
        }

        /// <summary>
        /// Set this before results arrive, because RegistrationCallback passes banner addresses
        /// only to the handler present at that moment.
        /// </summary>
        public Action<string> BannerImageHandler
        {
            set { iBannerImageHandler = value; }
        }

        /// <summary>
        /// A true result counts only when the job has both a link and a banner address. In every
        /// other case the link is cleared and the handler gets null, and a null iRegistrationUri
        /// keeps ShowTidalRegistrationDialog from opening anything.
        /// </summary>
        private void RegistrationCallback(bool aResult)
        {
            iDisposeHandler.WhenNotDisposed(() =>
            {
                if (aResult)
                {
                    var job = iRegistration.Action.Value;

                    if (!string.IsNullOrEmpty(job.Url) && !string.IsNullOrEmpty(job.BannerUrl))
                    {
                        iRegistrationUri = job.Url;

                        if (iBannerImageHandler != null)
                            iBannerImageHandler(job.BannerUrl);
                    }
                    else
                    {
                        iRegistrationUri = null;

                        if (iBannerImageHandler != null)
                            iBannerImageHandler(null);
                    }
                }
                else
                {
                    iRegistrationUri = null;

                    if (iBannerImageHandler != null)
                        iBannerImageHandler(null);
                }
            });
        }

        private void ShowTidalRegistrationDialog(IContainerControl aContainer)
        {
            // Checking iRegistrationView for null keeps repeated banner actions from stacking a
            // second view onto the container.
            if (iRegistrationView == null && iRegistrationUri != null)
            {
                iRegistrationView = new Peldevio.KazooLib.Views.RegistrationView(iAppTab, iRegistration);
                iRegistrationContainer = aContainer;
                iRegistrationContainer.Add(iRegistrationView);

                iRegistrationView.Dialog.Close += (ds, de) =>
                {
                    // After the view is removed, the registration is refreshed, so the result
                    // passes through RegistrationCallback and can update the link and the banner.
                    iDisposeHandler.WhenNotDisposed(() =>
                    {
                        if (iRegistrationView != null)
                        {
                            Peldevio.KazooLib.Lib.Helper.FindAndRemoveChild(iRegistrationContainer, iRegistrationView);
                            iRegistrationView = null;
                        }

                        // Refresh registration state
                        iRegistration.Refresh(true, result => RegistrationCallback(result));
                    });
                };
            }
        }

        /// <summary>
        /// Tears down in this order: the dispose handler first, then any open dialog and its view,
        /// then the registration.
        /// </summary>
        public void Dispose()
        {
            Do.Assert(!iDisposed);

            iDisposed = true;
            iDisposeHandler.Dispose();

            if (iRegistrationView != null && iRegistrationView.Dialog.IsOpen)
            {
                // This will close the dialog
                iRegistrationView.Dialog.CloseDialog();
                Peldevio.KazooLib.Lib.Helper.FindAndRemoveChild(iRegistrationContainer, iRegistrationView);
                iRegistrationView = null;
            }

            iRegistration.Dispose();
        }
    }
}
