/*
 * Contracts for sending commands: every ICommand has a Guid Id, data commands add a payload and an
 * EDataAction, move commands add a uint target To, and ICommandQueue.Send takes a batch of
 * commands and returns a sequence of tasks.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace telreRen
{
    public enum EDataAction
    {
        Create,
        Update,
        Delete,
        Move
    }

    public enum EPlaylistOrdering
    {
        LastModified
    }

    public interface ICommand
    {
        Guid Id { get; }
    }

    public interface IDataCommand<out T> : ICommand
    {
        T Data { get; }
        EDataAction Action { get; }
    }

    public interface IMoveDataCommand<out T> : IDataCommand<T> where T : IOrderedStorageItem
    {
        uint To { get; }
    }

    public interface ICommandQueue : IDisposable
    {
        IEnumerable<Task> Send(IEnumerable<ICommand> aCommands);
    }
}
