/*
 * Writes, flushes and closes a response body for HttpTxStreamAdapter.
 */
namespace CyreTro.Http
{
    public interface IHttpTxStream
    {
        void StreamClose();
        void StreamFlush();
        void StreamWrite(byte[] aBuffer, int aOffset, int aBytes);
    }
}
