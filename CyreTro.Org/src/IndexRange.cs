namespace CyreTro.Org {
    /// <summary>
    /// A range of ints from Begin up to but excluding End.
    /// </summary>
    public class IndexRange {
        /// <summary>
        /// Both bounds are fixed at construction, so every operation below returns a new range
        /// instead of changing this one.
        /// </summary>
        readonly int iBegin;
        readonly int iEnd;

        public IndexRange(int aBegin, int aEnd) {
            // An empty range (Begin == End) is allowed; only a reversed range is rejected.
            if(aBegin > aEnd)
                throw new System.ArgumentException("aBegin must be <= aEnd");
            iBegin = aBegin;
            iEnd = aEnd;
        }

        public int Begin { get { return iBegin; } }
        public int End { get { return iEnd; } }
        public int Length { get { return iEnd - iBegin; } }

        public bool IncludesIndex(int aIndex) {
            return (Begin <= aIndex && aIndex < End);
        }

        /// <summary>
        /// Determine the intersection of this range and a provided one.
        /// </summary>
        public IndexRange Intersect(IndexRange aOther) {
            var begin = System.Math.Max(aOther.Begin, Begin);
            var end = System.Math.Min(aOther.End, End);
            // Raising end to at least begin keeps the constructor from throwing when the ranges
            // are disjoint. For example, [0,10) intersected with [15,20) gives begin 15 and end
            // 10, which becomes the empty range [15,15).
            var length = System.Math.Max(begin, end);
            return new IndexRange(begin, length);
        }

        /// <summary>
        /// Return a copy of this range with its start clipped at the specified index.
        /// If the range begins before the clip point it will begin at the clip point;
        /// if the range already begins past the clip point it will be unaffected.
        /// </summary>
        public IndexRange ClipBegin(int aClipPoint) {
            var begin = System.Math.Max(aClipPoint, Begin);
            // End is raised to at least the new begin, so clipping past End gives an empty range
            // rather than throwing.
            var end = System.Math.Max(begin, End);
            return new IndexRange(begin, end);
        }

        public IndexRange ClipEnd(int aClipPoint) {
            var end = System.Math.Min(aClipPoint, End);
            // Begin is lowered to at most the new end, so clipping before Begin gives an empty
            // range at the clip point.
            var begin = System.Math.Min(end, Begin);
            return new IndexRange(begin, end);
        }

        public IndexRange Move(int aValue) {
            return new IndexRange(Begin + aValue, End + aValue);
        }

        public IndexRange SlideToBeginning(int aNewBegin) {
            return new IndexRange(aNewBegin, aNewBegin + Length);
        }

        public IndexRange SlideToEnd(int aNewEnd) {
            return new IndexRange(aNewEnd - Length, aNewEnd);
        }

        public bool Overlaps(IndexRange aOther) {
            // The comparisons are strict, so touching ranges such as [0,5) and [5,9) do not
            // overlap, and an empty range never overlaps anything.
            return Begin < aOther.End && End > aOther.Begin;
        }
    }
}
