/*
 * Describes a disposable content view that can refresh, exposes a settable scroll position and can
 * record that position before it is hidden.
 */
using System;

using CyreTro.Os.App;
using Peldevio.KazooLib.Views.CommonView;

namespace Peldevio.KazooLib.Views.ContentView
{
    public interface IView : IBasicControl, IControl, IDisposable
    {
        void Refresh();

        int ScrollPosition { get; set; }

        void PreserveScrollPositionBeforeHide();
    }
}
