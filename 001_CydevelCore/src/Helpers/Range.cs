/*
 * An immutable location and length into text, both checked to be non-negative; the length is not
 * checked against any string here, and default(Range) is (0, 0).
 */
using System;

namespace Cydevel.Core.Helpers
{
    public struct Range
    {
        public Range(int location, int length) : this()
        {
            if (location < 0)
            {
                throw new ArgumentOutOfRangeException(nameof(location));
            }

            if (length < 0)
            {
                throw new ArgumentOutOfRangeException(nameof(length));
            }

            Location = location;
            Length = length;
        }

        public int Location { get; }
        public int Length { get; }
    }
}
