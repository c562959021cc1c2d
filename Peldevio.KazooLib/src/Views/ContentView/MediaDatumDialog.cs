/*
 * Shows a media item's metadata in a dialog that removes itself. The constructor adds the dialog
 * to the container and opens it, and the metadata view is initialised when the Open event fires.
 * iDisposed is shared by the Closed handler and Dispose, so the dialog is taken out of the
 * container at most once, whichever comes first.
 */
using System.Security.Cryptography.X509Certificates;
using Peldevio.KazooLib.Lib;
using Peldevio.KazooLib.Widgets;
using CyreTro.Net.ControlPoint;
using CyreTro.Org;
using CyreTro.Os.App;
using CyreTro.TuneIn.MediaEndpoint;

namespace Peldevio.KazooLib.Views.ContentView
{
    public class MediaDatumDialog
    {
        private bool iDisposed;
        private readonly CommonDialogWidget iDialog;
        private readonly IContainerControl iContainer;

        public MediaDatumDialog(AppTab aAppTab, IContainerControl aContainer, IMediaDatum aMediaDatum, IProxyMediaEndpoint iEndpoint = null)
        {
            iContainer = aContainer;
            iDisposed = false;
            iDialog = new CommonDialogWidget(aAppTab.TabHandler, new JDialogOptions(), string.Empty, string.Empty, "0", "0", true);
            iContainer.Add(iDialog);

            // The endpoint is cast to the type MetaDataView takes; a null endpoint passes through
            // as null.
            var metaDataView = new MetaDataView(aAppTab, aMediaDatum, (ITuneInEndpoint)iEndpoint);

            iDialog.Body.Add(metaDataView);

            iDialog.Dialog.OpenDialog();


            iDialog.Dialog.Open += (s, e) =>
            {
                metaDataView.Init();
            };

            iDialog.Closed += (s, e) =>
            {
                if (!iDisposed)
                {
                    iDialog.Dialog.Visible = false;
                    iContainer.FindAndRemoveChild(iDialog);
                }
                iDisposed = true;
            };

            // Reporting closes this dialog and adds the report dialog to the same container.
            metaDataView.ReportClicked += (s, e) =>
            {
                iDialog.Dialog.CloseDialog();
                iContainer.Add(
                    Helper.CreateReportToPeldevioDialog(
                        aAppTab, iContainer));
            };
        }

        /// <summary>
        /// The dialog is removed only if the Closed handler has not already removed it.
        /// </summary>
        public void Dispose()
        {
            if (!iDisposed)
            {
                iContainer.FindAndRemoveChild(iDialog);
            }

            iDisposed = true;
        }
    }
}
