using System;

namespace Bratalin
{
    public partial class Range<T>
    {
        /// <summary>
        /// Whether value lies between Minimum and Maximum, each bound inclusive or exclusive as
        /// BoundOptions says.
        /// </summary>
        public bool Contains(T value)
        {
            int fromMin = value.CompareTo(Minimum);
            int toMax = value.CompareTo(Maximum);
            bool aboveMin = BoundOptions.MinimumBounds == RangeBoundOptions.Bounds.Exclusive ? fromMin > 0 : fromMin >= 0;
            bool belowMax = BoundOptions.MaximumBounds == RangeBoundOptions.Bounds.Exclusive ? toMax < 0 : toMax <= 0;
            return aboveMin && belowMax;
        }
    }
}
