/*
 * Base exception for validation failures; it stores the offending item in Item, which only this
 * class can set.
 */
using System;

namespace telreRen
{
    public abstract class ValidationException<T> : Exception
    {
        public ValidationException(T aItem)
        {
            Item = aItem;
        }

        public T Item { get; private set; }
    }
}
