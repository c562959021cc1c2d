/*
 * Declares a mutable pair: a string key and an untyped value, both settable.
 */
namespace ohLog.Interfaces
{
    public interface ILogProperty
    {
        string Key { set; get; }
        object Value { set; get; }
    }
}
