using System.Collections.Generic;

namespace ValbeVan
{
    /// <summary>
    /// The whole animation, saved and loaded as JSON.
    /// </summary>
    public class AnimData
    {
        public string Name;
        public int Width;
        public int Height;
        public int NumFrames;
        public int NumLayers;
        public List<FrameData> Frames = new List<FrameData>();
        public EditorSettingsData Settings = new EditorSettingsData();

        /// <summary>
        /// Weight of each pixel data index (percent / 100); a missing index weighs 1.
        /// </summary>
        public Dictionary<int, float> HpWeights = new Dictionary<int, float>();
    }
}
