using System;

namespace Da.Cs
{
    public static class DataProcessing
    {
        /// <summary>
        /// The first index where the predicate holds, by binary search: the predicate must be false
        /// on a head of the span and true on the rest. The span's length when it never holds.
        /// </summary>
        public static int IndexOfFirstTrue<T>(Span<T> items, Predicate<T> predicate)
        {
            var lo = 0;
            var hi = items.Length;
            while (lo < hi)
            {
                var mid = lo + (hi - lo) / 2;
                if (predicate(items[mid]))
                    hi = mid;
                else
                    lo = mid + 1;
            }
            return lo;
        }
    }
}
