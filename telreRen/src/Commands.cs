/*
 * Data commands pair a payload with the kind of change to make, and stamp each instance with a new
 * Guid at construction, so two commands carrying equal data still have distinct ids. Each sealed
 * subclass fixes the action kind; the move command also carries a target position.
 */
using CyreTro.Os.App;
using System;

namespace telreRen
{
    public abstract class DataCommand<T> : IDataCommand<T>
    {
        public DataCommand(T aData, EDataAction aAction)
        {
            Id = Guid.NewGuid();
            Data = aData;
            Action = aAction;
        }

        public Guid Id { get; private set; }
        public T Data { get; private set; }
        public EDataAction Action { get; private set; }
    }

    public sealed class CommandCreate<T> : DataCommand<T>
    {
        public CommandCreate(T aData)
            : base(aData, EDataAction.Create)
        {
        }
    }

    public sealed class CommandUpdate<T> : DataCommand<T>
    {
        public CommandUpdate(T aData)
            : base(aData, EDataAction.Update)
        {
        }
    }

    public sealed class CommandDelete<T> : DataCommand<T>
    {
        public CommandDelete(T aData)
            : base(aData, EDataAction.Delete)
        {
        }
    }

    public sealed class CommandMove<T> : DataCommand<T>, IMoveDataCommand<T>
        where T : IOrderedStorageItem
    {
        public CommandMove(T aData, UInt32 aTo)
            : base(aData, EDataAction.Move)
        {
            To = aTo;
        }

        /// <summary>
        /// In this program it becomes the item's new Position, checked against the current count
        /// when the move runs.
        /// </summary>
        public UInt32 To { get; private set; }
    }
}
