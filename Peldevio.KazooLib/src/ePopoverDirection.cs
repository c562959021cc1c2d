/*
 * Popover placements: three positions on the right, or the centre of the screen.
 */
namespace Peldevio.KazooLib
{
    public enum ePopoverDirection
    {
        TopRight,
        MiddleRight,
        BottomRight,
        CenterScreen
    }
}
