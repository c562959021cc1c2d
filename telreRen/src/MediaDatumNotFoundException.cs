/*
 * Exception carrying an IMediaDatum; the session raises it when Browse finds no matching playlist.
 */
using System;
using CyreTro.Os.App;

namespace telreRen
{
    public class MediaDatumNotFoundException : Exception
    {
        public MediaDatumNotFoundException(IMediaDatum aDatum)
        {
            Datum = aDatum;
        }

        public IMediaDatum Datum { get; private set; }
    }
}
