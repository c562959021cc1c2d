using System;
using CyreTro.Os.App;

namespace CyreTro.TuneIn.MediaEndpoint
{
    internal partial class TuneInMediaEndpointSession
    {
        // TuneIn is browsed from its home (Browse with no datum) and searched through Match; it
        // has no lists, free search or links.
        public void List(ITag aTag, Action aCallback)
        {
            throw new NotSupportedException();
        }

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
