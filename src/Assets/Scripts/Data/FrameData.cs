/*
 * One animation frame: its layers and how long it shows. The copy constructor duplicates each
 * layer through LayerData's deep copy, so edits to the copy leave the source alone.
 */
using System.Collections.Generic;
using UnityEngine;

namespace ValbeVan
{
    public class FrameData
    {
        public List<LayerData> Layers = new List<LayerData>();

        /// <summary>
        /// Seconds the frame shows.
        /// </summary>
        public float Time = 0.1f;

        public FrameData()
        {
        }

        /// <summary>
        /// Deep copy.
        /// </summary>
        public FrameData(FrameData other)
        {
            Time = other.Time;
            foreach (LayerData layer in other.Layers)
            {
                Layers.Add(new LayerData(layer));
            }
        }

        public Color32[] GetLayerPixels(int layerNum)
        {
            // Throws ArgumentOutOfRangeException when layerNum is not a valid layer index.
            return Layers[layerNum].Pixels;
        }
    }
}
