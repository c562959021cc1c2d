/*
 * Joins IFolderWatcherManager with IDisposable so one reference serves both.
 */
using System;

namespace CyreTro.Os.App
{
    public interface IDisposableFolderWatcherManager : IFolderWatcherManager, IDisposable
    {
    }
}
