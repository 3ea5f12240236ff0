using System;
using System.Collections.Generic;

namespace ValbeVan
{
    /// <summary>
    /// The pixel data index a pixel is assigned; links are the indexes of its assigned neighbours (LANNOREL export).
    /// </summary>
    public class PixelAssignmentData : IComparable<PixelAssignmentData>
    {
        public int pixelDataIndex;
        public List<int> links = new List<int>();

        public PixelAssignmentData()
        {
        }

        public PixelAssignmentData(int pixelDataIndex)
        {
            this.pixelDataIndex = pixelDataIndex;
        }

        public PixelAssignmentData(int pixelDataIndex, List<int> links)
        {
            this.pixelDataIndex = pixelDataIndex;
            this.links = links;
        }

        public int CompareTo(PixelAssignmentData other)
        {
            return pixelDataIndex.CompareTo(other.pixelDataIndex);
        }
    }
}
