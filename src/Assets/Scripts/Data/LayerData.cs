/*
 * One layer's pixel colors plus the pixel data assigned to grid indexes. The copy constructor
 * clones the color array, each assignment and each links list.
 */
using System.Collections.Generic;
using UnityEngine;

namespace ValbeVan
{
    public class LayerData
    {
        public Color32[] Pixels;

        /// <summary>
        /// Pixel data assigned to grid indexes.
        /// </summary>
        public Dictionary<int, PixelAssignmentData> PixelAssignments = new Dictionary<int, PixelAssignmentData>();

        public LayerData()
        {
        }

        public LayerData(Color32[] pixels)
        {
            // Keeps the given array itself rather than a copy, so later writes to that array
            // change this layer.
            Pixels = pixels;
        }

        /// <summary>
        /// Deep copy.
        /// </summary>
        public LayerData(LayerData other)
        {
            Pixels = (Color32[])other.Pixels.Clone();
            foreach (KeyValuePair<int, PixelAssignmentData> pair in other.PixelAssignments)
            {
                PixelAssignments.Add(pair.Key, new PixelAssignmentData(pair.Value.pixelDataIndex, new List<int>(pair.Value.links)));
            }
        }
    }
}
