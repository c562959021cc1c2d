using ohLog.Interfaces;

namespace ohLog.Records
{
    /// <summary>
    /// A key-value property attached to one log entry (see ILogPrepender).
    /// </summary>
    public class LogProperty : ILogProperty
    {
        public string Key { get; set; }
        public object Value { get; set; }
    }
}
