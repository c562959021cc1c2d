// Stand-in for a player's multi-room sender on the LAN: a device of its own that names the
// player's room and the stream it sends.
using System;

namespace CyreTro.Os.Support
{
    internal class SimulatedSender : IInjectorDevice, IDeviceSender
    {
        public SimulatedSender(DevicesConfiguration.Player aPlayer)
        {
            Udn = aPlayer.Udn + "-sender";
            Room = aPlayer.Room;
            Uri = "songcast://" + aPlayer.Udn;
        }

        public event Action Changed;

        public string Udn { get; private set; }
        public string Room { get; private set; }
        public string Uri { get; private set; }

        public T Service<T>() where T : class
        {
            return this as T;
        }
    }
}
