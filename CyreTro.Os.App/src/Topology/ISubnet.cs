/*
 * A subnet that can be shown by name and chosen.
 */
namespace CyreTro.Os.App
{
    public interface ISubnet
    {
        string Name { get; }
        bool Selected { get; }
        void Select();
    }
}
