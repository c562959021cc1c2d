namespace ohLog
{
    /// <summary>
    /// Writes messages to the log.
    /// </summary>
    public interface ILog
    {
        void Write(string aMessage);

        /// <summary>
        /// aArgs fill the placeholders in aFormat, as String.Format does.
        /// </summary>
        void Write(string aFormat, params object[] aArgs);
    }
}
