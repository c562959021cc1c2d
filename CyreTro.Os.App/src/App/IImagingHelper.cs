/*
 * Declares an imaging helper interface with no members of its own.
 */
namespace CyreTro.Os.App
{
    public interface IImagingHelper
    {
    }
}
