using System.Collections.Generic;
using CyreTro.Os.App;

namespace Peldevio.KazooLib.Views.ContentView
{
    /// <summary>
    /// The search root's tiles are built by SearchRootView, so its fragment starts at 0 and
    /// carries no data.
    /// </summary>
    internal partial class SearchRootFragment
    {
        public uint Index
        {
            get { return 0; }
        }

        public IEnumerable<IMediaDatum> Data
        {
            get { return new List<IMediaDatum>(); }
        }
    }
}
