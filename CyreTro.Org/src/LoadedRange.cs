/*
 * Pairs an IndexRange with either the values loaded for it or a mark that they were unavailable.
 * The non-generic static class lets callers create instances through type inference. The generic
 * class stores null values to mean unavailable, and its Values getter throws in that case, so
 * callers should check Unavailable first.
 */
using System;
using System.Collections.Generic;

namespace CyreTro.Org
{
    public static class LoadedRange
    {
        /// <summary>
        /// TValue is inferred from aValues, so callers need not write the type argument.
        /// </summary>
        public static LoadedRange<TValue> Create<TValue>(IndexRange aRange, IEnumerable<TValue> aValues)
        {
            return new LoadedRange<TValue>(aRange, aValues);
        }

        /// <summary>
        /// No values are passed, so TValue has to be given explicitly.
        /// </summary>
        public static LoadedRange<TValue> CreateUnavailable<TValue>(IndexRange aRange)
        {
            return new LoadedRange<TValue>(aRange);
        }
    }
    
    public class LoadedRange<TValue>
    {
        /// <summary>
        /// A null here means the range is unavailable. The first constructor rejects null, so only
        /// the second constructor produces that state.
        /// </summary>
        private readonly IEnumerable<TValue> iValues;

        public LoadedRange(IndexRange aRange, IEnumerable<TValue> aValues)
        {
            if (aRange == null)
            {
                throw new ArgumentNullException("aRange");
            }
            if (aValues == null)
            {
                throw new ArgumentNullException("aValues");
            }

            Range = aRange;
            // The sequence is stored as given, without being copied or enumerated.
            iValues = aValues;
        }

        public LoadedRange(IndexRange aRange)
        {
            if (aRange == null)
            {
                throw new ArgumentNullException("aRange");
            }

            Range = aRange;
            iValues = null;
        }

        public IndexRange Range { get; private set; }

        public IEnumerable<TValue> Values
        {
            get
            {
                if (Unavailable)
                {
                    // Reading Values on an unavailable range throws InvalidOperationException
                    // instead of returning null.
                    throw new InvalidOperationException();
                }
                return iValues;
            }
        }

        public bool Unavailable
        {
            get
            {
                // This is true only for instances made by the range-only constructor.
                return iValues == null;
            }
        }
    }
}
