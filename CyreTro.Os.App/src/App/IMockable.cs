/*
 * Declares a mockable interface with no members of its own.
 */
namespace CyreTro.Os.App
{
    public interface IMockable
    {
    }
}
