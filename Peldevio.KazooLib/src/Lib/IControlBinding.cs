/*
 * Disposable binding whose target room is switched through SetRoom.
 */
using System;
using CyreTro.Av;
using CyreTro.Os;
using CyreTro.Os.App;

namespace Peldevio.KazooLib.Lib
{
    public interface IControlBinding : IDisposable
    {
        void SetRoom( IRoomController aCurrentRoom );
    }
}
