/*
 * Storage of T items: Load reads them all under a cancellation token, Create, Update and Delete
 * change single items, and Changed is an event.
 */
using System;
using System.Collections.Generic;
using System.Threading;

namespace telreRen
{
    public interface IOrderedStorageProvider<T> : IDisposable
    {
        event EventHandler<EventArgs> Changed;
        IEnumerable<T> Load(CancellationToken aCancellationToken);

        void Create(T aItem);
        void Update(T aItem);
        void Delete(T aItem);
    }
}
