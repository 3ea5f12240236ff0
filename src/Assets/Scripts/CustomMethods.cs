/*
 * Holds JSON import data for a pixel grid that is stored deduplicated, plus extension helpers on
 * Unity's Rect. On serialization the pixel list is written as a compressed form: each distinct
 * pixel value once, plus one index per pixel. On deserialization that form is expanded back into
 * the list. The Rect helpers compute corners, containment, growth and offsets, and each returns a
 * new value without changing the rect passed in.
 */
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using UnityEngine;

namespace ValbeVan
{
    public class LannorelSourceImportData
    {
        /// <summary>
        /// Written as plain public fields next to the compressed data.
        /// </summary>
        public int GridWidth;
        public int GridHeight;

        [JsonIgnore]
        public List<LannorelPixelImportData> pixelDataList;

        /// <summary>
        /// Last compressed value written or read; the getter returns it unchanged while no list
        /// exists.
        /// </summary>
        private LannorelSourceDataCompressed _compressed;

        [JsonProperty("compressed")]
        private LannorelSourceDataCompressed compressed
        {
            // Reading recompresses from the current list every time, so the JSON reflects later
            // edits to pixelDataList.
            get => pixelDataList == null ? _compressed : (_compressed = Compress());
            // Json.NET uses this private property because of the JsonProperty attribute; the
            // setter keeps the raw data and rebuilds the list.
            set => Decompress(_compressed = value);
        }

        private void Decompress(LannorelSourceDataCompressed data)
        {
            // An existing list is reused after clearing, so a second load replaces its contents
            // rather than appending to them.
            if (pixelDataList == null) pixelDataList = new List<LannorelPixelImportData>(data.indices.Length);
            else
            {
                pixelDataList.Clear();
                pixelDataList.Capacity = data.indices.Length;
            }
            var indices = data.indices;
            var types = data.types;
            // Each index selects an entry in types, so the list comes back in the original pixel
            // order with one entry per index.
            for (var i = 0; i < indices.Length; i++) pixelDataList.Add(types[indices[i]]);
        }

        private LannorelSourceDataCompressed Compress()
        {
            var types = new List<LannorelPixelImportData>();
            // Repeated values are detected through the dictionary, which uses the pixel type's own
            // Equals and GetHashCode.
            var typeDict = new Dictionary<LannorelPixelImportData, int>();
            var indices = new List<int>();
            foreach (var data in pixelDataList)
            {
                if (typeDict.TryGetValue(data, out var index)) indices.Add(index);
                else
                {
                    // A new value takes the next free slot, so types keeps first-appearance order.
                    // Example: A,B,A,A yields types [A,B] and indices [0,1,0,0].
                    index = types.Count;
                    types.Add(data);
                    typeDict.Add(data, index);
                    indices.Add(index);
                }
            }

            return new LannorelSourceDataCompressed { types = types.ToArray(), indices = indices.ToArray() };
        }
    }
    
    public static partial class RectExtensions
    {
        public static Vector2 XMinYMin(this Rect rect)
        {
            return new Vector2(rect.xMin, rect.yMin);
        }

        public static Vector2 XMaxYMin(this Rect rect)
        {
            return new Vector2(rect.xMax, rect.yMin);
        }

        public static Vector2 XMaxYMax(this Rect rect)
        {
            return new Vector2(rect.xMax, rect.yMax);
        }
        
        public static Vector2 XMinYMax(this Rect rect)
        {
            return new Vector2(rect.xMin, rect.yMax);
        }

        /// <summary>
        /// Does the rect intersect the line?
        /// </summary>
        public static bool IntersectsLine(this Rect rect, Vector2 a, Vector2 b)
        {
            // Delegates to the overload with out parameters and discards both outputs.
            return IntersectsLine(rect, a, b, out var _, out var _);
        }
        
        /// <summary>
        /// Does the rect contain the point?
        /// </summary>
        public static bool Contains(this Rect rect, Vector2 point)
        {
            // Inclusive on all four edges, so a point exactly on xMax or yMax counts as inside.
            return point.x >= rect.xMin && point.x <= rect.xMax && point.y >= rect.yMin && point.y <= rect.yMax;
        }

        /// <summary>
        /// Does the rect fully contain the other rect?
        /// </summary>
        public static bool FullyContains(this Rect rect, Rect other)
        {
            // Edges may touch, so a rect with bounds equal to this one counts as fully contained.
            return other.xMin >= rect.xMin && other.xMax <= rect.xMax && other.yMin >= rect.yMin && other.yMax <= rect.yMax;
        }

        /// <summary>
        /// Makes the rect larger/smaller on each side by the specified amount
        /// </summary>
        public static Rect AdjustSize(this Rect rect, Vector2 size)
        {
            // Each side moves by size, so width grows by 2*size.x. Example: (0,0,10,10) with (1,2)
            // gives (-1,-2,12,14). Negative values shrink the rect.
            return new Rect(rect.position - size, rect.size + size * 2);
        }

        /// <summary>
        /// Makes the rect larger/smaller up, right, down, and left by the specified amounts.
        /// </summary>
        public static Rect AdjustSize(this Rect rect, float left, float right, float bottom, float top)
        {
            // Example: (0,0,10,10) with left 1, right 2, bottom 3 and top 4 gives (-1,-3,13,17);
            // bottom is the side at y.
            return new Rect(rect.x - left, rect.y - bottom, rect.width + (left + right), rect.height + (bottom + top));
        }
        
        /// <summary>
        /// Offsets the rect's position by the specified amount.
        /// </summary>
        public static Rect Offset(this Rect rect, Vector2 offset)
        {
            // Only the position changes; the size is kept.
            return new Rect(rect.position + offset, rect.size);
        }
    }
}
