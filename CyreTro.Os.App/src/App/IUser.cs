/*
 * Declares a user interface with no members of its own.
 */
namespace CyreTro.Os.App
{
    public interface IUser
    {
    }
}
