/*
 * Holds the state of one browsed media level: the datum and title are fixed at construction, while
 * the scroll position, snapshot provider and root flag are set by callers later and read back
 * unchanged.
 */
using CyreTro.Os.App;
using CyreTro.Org;
using Peldevio.KazooLib.Lib;


namespace Peldevio.KazooLib.Views.ContentView
{
    public class MediaView : IMediaView
    {
        private IMediaDatum iMediaDatum;
        /// <summary>
        /// False until a caller sets it.
        /// </summary>
        private bool iIsRoot;
        private string iTitle;
        /// <summary>
        /// Starts at 0 and is stored as given, with no range check.
        /// </summary>
        private int iScrollPosition;
        /// <summary>
        /// Null until a caller assigns it; nothing here binds or unbinds it.
        /// </summary>
        private ISnapshotProvider<IMediaDatum> iSnapshotProvider;

        public MediaView(IMediaDatum aMediaDatum, string aTitle)
        {
            iMediaDatum = aMediaDatum;
            iTitle = aTitle;
        }

        public int ScrollPosition
        {
            set
            {
                iScrollPosition = value;
            }
            get
            {
                return iScrollPosition;
            }
        }

        public IMediaDatum Datum
        {
            get
            {
                return iMediaDatum;
            }
        }

        public ISnapshotProvider<IMediaDatum> SnapshotProvider
        {
            set { iSnapshotProvider = value; }
            get { return iSnapshotProvider; }
        }

        public string Title
        {
            get
            {
                return iTitle;
            }
        }

        public bool IsRoot
        {
            set { iIsRoot = value; }
            get { return iIsRoot; }
        }
    }

}
