/*
 * Declares one parameterless Init method that returns a bool.
 */
namespace CyreTro.Org
{
    public interface IInitable
    {
        bool Init();
    }
}
