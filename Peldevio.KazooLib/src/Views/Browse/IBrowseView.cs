/*
 * Describes a disposable view that can be refreshed, shown and hidden.
 */
using System;

namespace Peldevio.KazooLib.Views.Browse
{
    public interface IBrowseView : IDisposable
    {
        void Refresh();

        void Show();

        void Hide();
    }
}
