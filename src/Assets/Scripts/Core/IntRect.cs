/*
 * An integer pixel rectangle stored as its minimum corner plus width and height, with the max
 * edges derived from them and inclusive, so a rect at xMin 2 with width 3 covers x 2, 3 and 4 and
 * has xMax 4. Containment and overlap tests compare those inclusive edges, GetPixels lists the
 * positions row by row and GetBorderPixels filters that list, and + shifts a rect without resizing
 * it. Equality and hashing use all four fields, so rects can key sets and dictionaries.
 */
using System;
using System.Collections.Generic;

namespace ValbeVan
{
    /// <summary>
    /// A rect of pixels; xMax and yMax are the last pixels inside it.
    /// </summary>
    public struct IntRect : IEquatable<IntRect>
    {
        public int xMin;
        public int yMin;
        public int width;
        public int height;

        public IntRect(int x, int y, int width, int height)
        {
            xMin = x;
            yMin = y;
            this.width = width;
            this.height = height;
        }

        public IntRect(IntVector2 position, IntVector2 size) : this(position.x, position.y, size.x, size.y)
        {
        }

        /// <summary>
        /// A width of 0 gives xMax = xMin - 1, so Contains is false for every x and GetPixels
        /// returns an empty list.
        /// </summary>
        public int xMax => xMin + width - 1;

        public int yMax => yMin + height - 1;

        public IntVector2 XMinYMin => new IntVector2(xMin, yMin);

        public IntVector2 XMaxYMax => new IntVector2(xMax, yMax);

        public bool Contains(IntVector2 pos)
        {
            return pos.x >= xMin && pos.x <= xMax && pos.y >= yMin && pos.y <= yMax;
        }

        public bool FullyContains(IntRect other)
        {
            return other.xMin >= xMin && other.xMax <= xMax && other.yMin >= yMin && other.yMax <= yMax;
        }

        /// <summary>
        /// Do the rects share at least one pixel?
        /// </summary>
        public bool Overlaps(IntRect other)
        {
            // Rects that only touch do not overlap: xMax 4 against other.xMin 5 fails, while rects
            // sharing column 4 pass.
            return xMin <= other.xMax && other.xMin <= xMax && yMin <= other.yMax && other.yMin <= yMax;
        }

        public int GetVolume()
        {
            return width * height;
        }

        /// <summary>
        /// Every pixel position inside, row by row from the bottom left (grid index order).
        /// </summary>
        public List<IntVector2> GetPixels()
        {
            var pixels = new List<IntVector2>();
            // y is the outer loop, so the list runs row by row from yMin up, with x increasing
            // within each row.
            for (int y = yMin; y <= yMax; y++)
            {
                for (int x = xMin; x <= xMax; x++)
                {
                    pixels.Add(new IntVector2(x, y));
                }
            }
            return pixels;
        }

        /// <summary>
        /// The pixel positions on the outline, each once.
        /// </summary>
        public List<IntVector2> GetBorderPixels()
        {
            // Copied into a local because a lambda inside a struct member cannot capture this.
            IntRect rect = this;
            // A rect one pixel wide or high returns all its pixels; a 3x3 rect returns 8, leaving
            // out the centre.
            return GetPixels().FindAll(p => p.x == rect.xMin || p.x == rect.xMax || p.y == rect.yMin || p.y == rect.yMax);
        }

        public static IntRect operator +(IntRect rect, IntVector2 offset)
        {
            return new IntRect(rect.xMin + offset.x, rect.yMin + offset.y, rect.width, rect.height);
        }

        public bool Equals(IntRect other)
        {
            return xMin == other.xMin && yMin == other.yMin && width == other.width && height == other.height;
        }

        public override bool Equals(object obj)
        {
            return obj is IntRect other && Equals(other);
        }

        public override int GetHashCode()
        {
            return unchecked(((xMin * 397 ^ yMin) * 397 ^ width) * 397 ^ height);
        }
    }
}
