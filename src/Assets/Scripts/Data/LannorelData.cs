using System;
using System.Collections.Generic;
using UnityEngine;

namespace ValbeVan
{
    /// <summary>
    /// LANNOREL animation export.
    /// </summary>
    public class LannorelAnimData
    {
        public string Name;
        public LoopMode LoopMode;
        public List<LannorelFrameData> Frames = new List<LannorelFrameData>();
    }

    public class LannorelFrameData
    {
        public float Time;
        public Dictionary<int, PixelAssignmentData> PixelAssignments;
    }

    /// <summary>
    /// One pixel of a LANNOREL source export; equal data share one entry of the compressed types.
    /// </summary>
    public struct LannorelPixelImportData : IEquatable<LannorelPixelImportData>
    {
        public Color32 color32;
        public bool isAnchor;
        public float hpWeight;
        public PixelType type;

        public bool Equals(LannorelPixelImportData other)
        {
            return color32.r == other.color32.r && color32.g == other.color32.g && color32.b == other.color32.b
                   && color32.a == other.color32.a && isAnchor == other.isAnchor && hpWeight.Equals(other.hpWeight)
                   && type == other.type;
        }

        public override bool Equals(object obj)
        {
            return obj is LannorelPixelImportData other && Equals(other);
        }

        public override int GetHashCode()
        {
            int hash = color32.r | color32.g << 8 | color32.b << 16 | color32.a << 24;
            return unchecked((hash * 397 ^ hpWeight.GetHashCode()) * 397 ^ (int)type * 2 ^ (isAnchor ? 1 : 0));
        }
    }

    /// <summary>
    /// The pixels of a source export as distinct types and, per pixel, the index of its type.
    /// </summary>
    public struct LannorelSourceDataCompressed
    {
        public LannorelPixelImportData[] types;
        public int[] indices;
    }
}
