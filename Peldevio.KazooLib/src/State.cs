/*
 * Off, pending or on, compared against item checkboxes in the zone widget.
 */
namespace Peldevio.KazooLib
{
    public enum State {
        OFF,
        PENDING,
        ON
    }
}
