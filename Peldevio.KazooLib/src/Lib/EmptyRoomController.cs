/*
 * Stands in for a room controller that has no room behind it. Only Name yields a value, a
 * searching message meant for display. Every other property asserts failure and returns null, so
 * callers must not read room state from this object. Dispose has nothing to release.
 */
using CyreTro.Os.App;

namespace Peldevio.KazooLib.Lib
{
  public class EmptyRoomController : IRoomController
  {
    public void Dispose()
    {
    }

    public string Name
    {
      // Fixed text, because there is no room whose name could be shown.
      get { return "Searching for room..."; }
    }

    public IStandardRoom StandardRoom
    {
      get
      {
        // Any read of a room property here is treated as misuse; if execution continues past the
        // assertion, the caller gets null.
        Do.Assert(false);
        return null;
      }
    }

    public StandardRoomWatcherMusic Music
    {
      get
      {
        Do.Assert(false);
        return null;
      }
    }

    public StandardRoomWatcherRadio Radio
    {
      get
      {
        Do.Assert(false);
        return null;
      }
    }

    public StandardRoomWatcherExternal External
    {
      get
      {
        Do.Assert(false);
        return null;
      }
    }

    public StandardRoomWatcherSenders Senders
    {
      get
      {
        Do.Assert(false);
        return null;
      }
    }

    public StandardRoomWatcherDisc Disc
    {
      get
      {
        Do.Assert(false);
        return null;
      }
    }

    public IStandardRoomTime Time
    {
      get
      {
        Do.Assert(false);
        return null;
      }
    }

    public IStandardRoomInfo Info
    {
      get
      {
        Do.Assert(false);
        return null;
      }
    }

    public IStandardPlaylistWriter Playlist
    {
      get
      {
        Do.Assert(false);
        return null;
      }
    }

    public IStandardRoomController Controller
    {
      get
      {
        Do.Assert(false);
        return null;
      }
    }
  }
}
