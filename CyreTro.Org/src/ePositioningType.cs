/*
 * Four positioning choices, numbered from zero in declaration order.
 */
namespace CyreTro.Org
{
    public enum ePositioningType
    {
        CenterScaledAndClipped = 0,
        CenterScaledNoClip,
        Contain,
        DimensionsChange
    }
}
