/*
 * Event data carrying one IMediaDatum, null until set. The indexed variant derives from it.
 */
using System;
using Peldevio.KazooLib.Lib;
using CyreTro.Os.App;

namespace Peldevio.KazooLib
{
    public class MediaDatumEventArgs : EventArgs
    {
        public MediaDatumEventArgs()
        {
            Datum = null;
        }

        public IMediaDatum Datum
        {
            get;
            set;
        }
    }
}
