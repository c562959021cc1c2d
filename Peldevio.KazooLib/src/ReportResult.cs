/*
 * Immutable outcome of generating a report: an error flag and a message, both fixed by the
 * constructor and exposed read-only.
 */
namespace Peldevio.KazooLib
{
    public class ReportResult
    {
        private readonly bool iError;
        private readonly string iMessage;

        public ReportResult(bool aError, string aMessage)
        {
            iError = aError;
            iMessage = aMessage;
        }

        public bool Error
        {
            get { return iError; }
        }

        public string Message
        {
            get { return iMessage; }
        }
    }
}
