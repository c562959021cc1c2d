using System;
using System.Collections.Generic;

namespace CyreTro.Os.App
{
    /// <summary>
    /// The rooms of the house by name. RoomsAvailable holds every room; Rooms leaves out the
    /// satellites, rooms that only play another room.
    /// </summary>
    public interface IStandardHouse
    {
        ITopologyNetwork Network { get; }
        IWatchable<bool> HasMultiroom { get; }
        IWatchableOrdered<IStandardRoom> Rooms { get; }
        IWatchableOrdered<IStandardRoom> RoomsAvailable { get; }
        IWatchable<IEnumerable<ITopologyRegistration>> Registrations { get; }
    }

    /// <summary>
    /// aRemoved runs when the room goes, unless unjoined first.
    /// </summary>
    public interface IJoinable
    {
        void Join(Action aRemoved);
        void Unjoin(Action aRemoved);
    }

    public interface IStandardRoom : IJoinable
    {
        string Name { get; }
        ITopologyNetwork Network { get; }
        IWatchable<EStandby> Standby { get; }
        void SetStandby(bool aValue);
        IWatchable<ITopologySource> Source { get; }
        IWatchableOrdered<IStandardRoom> Satellites { get; }
        IWatchable<IZoneSender> ZoneSender { get; }
        IWatchable<IZoneReceiver> ZoneReceiver { get; }
        void ListenTo(IStandardRoom aSender);

        /// <summary>
        /// Plays a stream on the room's radio.
        /// </summary>
        void Play(string aUri, IMediaMetadata aMetadata);
        IStandardRoomController CreateController();
        IStandardRoomInfo CreateInfoController();
        IStandardRoomTime CreateTimeController();
        IVolumeController CreateVolumeController();
    }

    /// <summary>
    /// A room's sender: Enabled when the room has one; Listeners are the rooms playing it.
    /// CreateVolumeController gives the volume of the room and its listeners together.
    /// </summary>
    public interface IZoneSender
    {
        bool Enabled { get; }
        IStandardRoom Room { get; }
        IWatchableOrdered<IStandardRoom> Listeners { get; }
        IWatchable<bool> HasListeners { get; }
        IVolumeController CreateVolumeController();
    }

    /// <summary>
    /// A room's receiver: Enabled when the room has one; ZoneSender is what it plays, or null.
    /// </summary>
    public interface IZoneReceiver
    {
        bool Enabled { get; }
        IZoneSender ZoneSender { get; }
    }
}
