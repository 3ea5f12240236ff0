/*
 * Saves and loads animation data as JSON with Newtonsoft.Json. Quick autosaves go to a single
 * PlayerPrefs key, and files go through UniFileBrowser. Each Import or Export method opens a
 * browser window and pauses playback; the chosen path later reaches the matching Load or Save
 * callback. Besides the full AnimData export, two exports build Lannorel structures from the
 * editor's current layer in every frame. One writes each frame's assignments with links to
 * neighbouring assigned cells. The other writes each distinct pixel data index once, with its
 * color, HP weight and type.
 */
using UnityEngine;
using System.Collections.Generic;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json;
using System.IO;
using System.Linq;

namespace ValbeVan
{
    public class JsonHandler : IHandler
    {
        public Editor Editor { get { return Editor.Instance; } } 
        /// <summary>
        /// HpWeightHandler checks this to suspend its input and drawing while the window is open.
        /// </summary>
        public bool IsBrowsingFiles { get { return UniFileBrowser.use.FileWindowOpen(); } }

        public void Setup()
        {
        }

        public void StartInit() {}
        public void FinishInit() {}

        public void OnUpdate(float dt)
        {
            if (HotkeyManager.SavePlayerPrefs)
            {
                SaveAutosave(Editor.Anim);
            }
        }

        public AnimData LoadAutosave()
        {
            // A missing key yields the empty default, which makes this return null. The whole JSON
            // string is logged on every load.
            string json = PlayerPrefs.GetString("ANIM_DATA", string.Empty);
            Debug.Log(json);

            // Deserailize the animation data.
            return json != string.Empty ? JsonConvert.DeserializeObject<AnimData>(json) : null;
        }

        public void SaveAutosave(AnimData animData)
        {
            // Serialize the animation data.
            string json = JsonConvert.SerializeObject(animData, Formatting.None, new JsonSerializerSettings()
            {
                DefaultValueHandling = DefaultValueHandling.Ignore
            });
            Debug.Log(json);

            if (json != null)
            {
                PlayerPrefs.SetString("ANIM_DATA", json);
            }
        }

        public void Import()
        {
            // The window only takes a callback; LoadAnimFile runs once a file is chosen, and
            // playback is paused now.
            UniFileBrowser.use.OpenFileWindow(LoadAnimFile);

            if (Editor.AnimationHandler.IsPlaying)
            {
                Editor.AnimationHandler.Pause();
            }
        }

        private void LoadAnimFile(string path)
        {
            try
            {
                // Only FileNotFoundException and JsonReaderException are caught and logged here;
                // any other exception propagates.
                using (StreamReader sr = File.OpenText(path))
                {
                    JsonSerializer serializer = new JsonSerializer();
                    // Matches the file exports, which write enums by name.
                    serializer.Converters.Add(new StringEnumConverter());

                    try
                    {
                        // A document that deserializes to null is skipped, leaving the current
                        // animation in place.
                        AnimData animData = serializer.Deserialize(sr, typeof(AnimData)) as AnimData;

                        if (animData != null)
                        {
                            Editor.LoadAnim(animData);
                            // The history is cleared after LoadAnim, once the new animation is in
                            // place.
                            Editor.CommandHandler.Clear(); // the history belongs to the animation before
                        }
                    }
                    catch (JsonReaderException ex)
                    {
                        Debug.Log(ex);
                    }
                }
            }
            catch (FileNotFoundException ex)
            {
                Debug.Log(ex);
            }
        }


        public void Export()
        {
            UniFileBrowser.use.SaveFileWindow(SaveAnimFile);

            if (Editor.AnimationHandler.IsPlaying)
            {
                Editor.AnimationHandler.Pause();
            }
        }

        private void SaveAnimFile(string path)
        {
            Debug.Log("You're saving file: " + path);

            JsonSerializer serializer = new JsonSerializer()
            {
                DefaultValueHandling = DefaultValueHandling.Ignore
            };
            serializer.Converters.Add(new StringEnumConverter());

            // The check is case-sensitive, so "walk.JSON" is saved as "walk.JSON.json".
            if (!path.EndsWith(".json"))
            {
                path += ".json";
            }

            // StreamWriter overwrites any existing file. Disposing the writers at the end of the
            // block flushes them.
            using (StreamWriter sw = new StreamWriter(path))
            using (JsonWriter writer = new JsonTextWriter(sw))
            {
                // Only this full export is indented; the two Lannorel files are written compact.
                writer.Formatting = Formatting.Indented;
                serializer.Serialize(writer, Editor.Anim);
            }
        }

        public void ExportLannorelAnim()
        {
            UniFileBrowser.use.SaveFileWindow(SaveLannorelAnimFile);

            if (Editor.AnimationHandler.IsPlaying)
            {
                Editor.AnimationHandler.Pause();
            }
        }

        public void SaveLannorelAnimFile(string path)
        {
            Debug.Log("Saving lannorel anim: " + path);

            // Serializer.
            JsonSerializer serializer = new JsonSerializer() { DefaultValueHandling = DefaultValueHandling.Ignore };
            serializer.Converters.Add(new StringEnumConverter());

            LannorelAnimData lannorelAnim = new LannorelAnimData()
            {
                Name = Editor.Anim.Name,
                LoopMode = Editor.Anim.Settings.LoopMode
            };

            for (int i = 0; i < Editor.Anim.Frames.Count; i++)
            {
                FrameData frame = Editor.Anim.Frames[i];
                // Only the layer selected in the editor is exported, for every frame.
                Dictionary<int, PixelAssignmentData> currentLayerAssignments = Editor.Anim.Frames[i].Layers[Editor.CurrentLayerNum].PixelAssignments;

                var frameLinks = new Dictionary<int, PixelAssignmentData>();
                foreach (var kvp in Editor.Anim.Frames[i].Layers[Editor.CurrentLayerNum].PixelAssignments)
                {
                    var links = new List<int>();
                    // Checks the 8 neighbours of each assigned cell; for a cell at (4,4) that is
                    // every cell from (3,3) to (5,5) except itself. Out-of-bounds neighbours are
                    // skipped.
                    for (int x = -1; x <= 1; x++)
                    {
                        for (int y = -1; y <= 1; y++)
                        {
                            if (x == 0 && y == 0)
                            {
                                continue;
                            }

                            int index = kvp.Key;
                            var pos = Editor.CanvasPanel.GetPixelPosForGridIndex(index);
                            var linkPos = pos + new IntVector2(x, y);

                            if (Editor.CanvasPanel.IsPixelPosInBounds(linkPos))
                            {
                                int linkIndex = Editor.CanvasPanel.GetGridIndexForPixelPos(linkPos);

                                if (Editor.PixelAssignmentHandler.DoesAssignmentExist(i, Editor.CurrentLayerNum, linkIndex))
                                {
                                    // A link records the neighbour's pixel data index, not its
                                    // grid index.
                                    links.Add(currentLayerAssignments[linkIndex].pixelDataIndex);
                                }
                            }
                        }
                    }

                    // Keyed by the same grid index as the source assignment, with the links added.
                    frameLinks.Add(kvp.Key, new PixelAssignmentData(kvp.Value.pixelDataIndex, links));
                }

                LannorelFrameData lannorelFrame = new LannorelFrameData()
                {
                    Time = frame.Time,
                    PixelAssignments = frameLinks
                };
                lannorelAnim.Frames.Add(lannorelFrame);
            }

            if (!path.EndsWith(".json")) path += ".json";
            using (StreamWriter sw = new StreamWriter(path))
            using (JsonWriter writer = new JsonTextWriter(sw))
            {
                serializer.Serialize(writer, lannorelAnim);
            }
        }

        public void ExportLannorelSource()
        {
            UniFileBrowser.use.SaveFileWindow(SaveLannorelSourceFile);

            if (Editor.AnimationHandler.IsPlaying)
            {
                Editor.AnimationHandler.Pause();
            }
        }

        public void SaveLannorelSourceFile(string path)
        {
            Debug.Log("Saving lannorel source: " + path);

            // Setup serializer.
            JsonSerializer serializer = new JsonSerializer() { DefaultValueHandling = DefaultValueHandling.Ignore };
            serializer.Converters.Add(new StringEnumConverter());

            // Need to keep track of what pixels we've already added to the list.
            HashSet<int> addedIndexSet = new HashSet<int>();
            List<LannorelPixelImportData> pixelDataList = new List<LannorelPixelImportData>();
            
            for (int i = 0; i < Editor.Anim.NumFrames; i++)
            {
                var sortedList = Editor.Anim.Frames[i].Layers[Editor.CurrentLayerNum].PixelAssignments.ToList();
                // Sorted with PixelAssignmentData.CompareTo so the output order does not depend on
                // dictionary order. Frames are walked in order, so a pixel index is written from
                // the first frame that contains it.
                sortedList.Sort((pair1, pair2) => pair1.Value.CompareTo(pair2.Value));

                foreach (var kvp in sortedList)
                {
                    int pixelIndex = kvp.Value.pixelDataIndex;
                    if (!addedIndexSet.Contains(pixelIndex))
                    {
                        // A pixel with no weight entry is exported with weight 1.
                        float weight = 1f;

                        if (Editor.Anim.HpWeights.ContainsKey(pixelIndex))
                        {
                            weight = Editor.Anim.HpWeights[pixelIndex];
                        }

                        // Anchors get a flag and a weight of 1, so the anchor constant is never
                        // written as a weight.
                        bool isAnchor = weight.Equals(Editor.ANCHOR_HP_WEIGHT);
                        if (isAnchor)
                        {
                            weight = 1f;
                        }

                        PixelType pixelType = PixelType.Normal;
                        // Explosive and invulnerable weights set the type but are still written as
                        // the weight; all other weights, intangible included, stay Normal.
                        if (weight.Equals(Editor.EXPLOSIVE_HP_WEIGHT))
                        {
                            pixelType = PixelType.Explosive;
                        }
                        else if (weight.Equals(Editor.INVULNERABLE_HP_WEIGHT))
                        {
                            pixelType = PixelType.Invulnerable;
                        }

                        var pixelData = new LannorelPixelImportData()
                        {
                            color32 = Editor.Anim.Frames[i].Layers[Editor.CurrentLayerNum].Pixels[kvp.Key],
                            isAnchor = isAnchor,
                            hpWeight = weight,
                            type = pixelType
                        };
                        pixelDataList.Add(pixelData);
                        addedIndexSet.Add(kvp.Value.pixelDataIndex);
                    }
                }
            }

            LannorelSourceImportData sourceImportData = new LannorelSourceImportData()
            {
                pixelDataList = pixelDataList,
                GridWidth = Editor.Anim.Width,
                GridHeight = Editor.Anim.Height
            };

            if (!path.EndsWith(".json")) path += ".json";
            using (StreamWriter sw = new StreamWriter(path))
            using (JsonWriter writer = new JsonTextWriter(sw))
            {
                serializer.Serialize(writer, sourceImportData);
            }
        }

		public void LoadSettings(EditorSettingsData settings) {}

        public void SaveSettings(EditorSettingsData settings) {}

        public void AssignDefaultSettings(EditorSettingsData settings)
        {
            // File browsing starts in Application.dataPath by default.
            settings.CurrentDirectoryPath = Application.dataPath;
        }

        public void FrameContentsChanged(int frameNum) {}

        public void FrameNumChanged(int newFrameNum) {}

        public void LayerContentsChanged(int layerNum) {}

        public void LayerNumChanged(int layerNum) {}

        public void Refresh() {}
    }
}
