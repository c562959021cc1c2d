using System;
using CyreTro.Os.App;

namespace CyreTro.Qobuz.MediaEndpoint
{
    partial class QobuzMediaEndpointSession
    {
        // Qobuz searches through Match on one tag at a time; there is no free search or link.
        public void Search(string aValue, Action aCallback)
        {
            throw new NotSupportedException();
        }

        public void Link(ITag aTag, string aValue, Action aCallback)
        {
            throw new NotSupportedException();
        }
    }
}
