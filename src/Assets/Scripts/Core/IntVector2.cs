/*
 * An integer pair used for pixel positions and sizes, with componentwise + and -, and value
 * equality and hashing, so it can key dictionaries and be compared directly.
 */
using System;

namespace ValbeVan
{
    /// <summary>
    /// A pixel position or a size in pixels.
    /// </summary>
    public struct IntVector2 : IEquatable<IntVector2>
    {
        public static readonly IntVector2 Zero = new IntVector2(0, 0);

        public int x;
        public int y;

        public IntVector2(int x, int y)
        {
            this.x = x;
            this.y = y;
        }

        public static IntVector2 operator +(IntVector2 a, IntVector2 b)
        {
            return new IntVector2(a.x + b.x, a.y + b.y);
        }

        public static IntVector2 operator -(IntVector2 a, IntVector2 b)
        {
            return new IntVector2(a.x - b.x, a.y - b.y);
        }

        public bool Equals(IntVector2 other)
        {
            return x == other.x && y == other.y;
        }

        public override bool Equals(object obj)
        {
            return obj is IntVector2 other && Equals(other);
        }

        public override int GetHashCode()
        {
            // Multiplying x by 397 before the xor keeps (1,2) and (2,1) apart (399 and 795), where
            // x ^ y would give 3 for both.
            return unchecked(x * 397 ^ y);
        }
    }
}
