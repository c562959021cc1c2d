namespace ohLog
{
    /// <summary>
    /// Takes the records a Log writes and puts them somewhere.
    /// </summary>
    public interface ILogAppender
    {
        void Write(ILogRecord aRecord);
    }
}
