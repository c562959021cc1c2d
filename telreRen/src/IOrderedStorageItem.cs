/*
 * Ordered stored item: string ids, a uint Position, created and modified times, and a Version.
 */
using System;

namespace telreRen
{
    public interface IOrderedStorageItem
    {
        string Id { get; }
        string UpdateId { get; }

        uint Position { get; }
        DateTime Created { get; }
        DateTime LastModified { get; }
        Version Version { get; }
    }
}
