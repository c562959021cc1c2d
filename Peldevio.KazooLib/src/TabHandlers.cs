/*
 * Pairs a forms tab handler with the JModule tab handler made for it, so that a tab receives both
 * through one object with readonly fields.
 */
using CyreTro.Os.App;
using CyreTro.Org;

namespace Peldevio.KazooLib
{
    public class TabHandlers
    {
        private readonly IXappFormsTabHandler iHandler;
        private readonly JModuleTabHandler iHandlerOhJ;

        public TabHandlers( IXappFormsTabHandler aHandler, JModuleTabHandler aHandlerOhJ )
        {
            iHandler = aHandler;
            iHandlerOhJ = aHandlerOhJ;
        }

        public IXappFormsTabHandler Handler
        {
            get { return iHandler; }
        }

        public JModuleTabHandler HandlerOhJ
        {
            get { return iHandlerOhJ; }
        }
    }
}
