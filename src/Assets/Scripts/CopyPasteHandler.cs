/*
 * Provides copy, cut and paste of pixels. Copy stores a snapshot in CurrentCopyData. With a
 * selection, the snapshot is the selected rectangles of the current layer plus their pixel
 * assignments; without one, it is the whole current frame. Cut copies the selection and then
 * starts a delete command. Paste picks a frame paste or pixel paste command from the stored data's
 * type and runs it through the command handler, so only cut and paste enter the undo history.
 */
using System.Collections.Generic;
using UnityEngine;

namespace ValbeVan
{
    /// <summary>
    /// Everything to perform a copy will derive from this class.
    /// </summary>
    public class CopyData
    {
        
    }

    /// <summary>
    /// Performs copy on entire frame of pixels.
    /// </summary>
    public class FrameCopyData : CopyData
    {
        /// <summary>
        /// Copy of the current frame, made with FrameData's copy constructor at the moment of
        /// copying.
        /// </summary>
        public FrameData frameData;
    }

    /// <summary>
    /// Performs copy on a given selection.
    /// </summary>
    public class SelectionCopyData : CopyData
    {
        /// <summary>
        /// Parallel lists: pixelList[i] holds the pixels of rectList[i] in row-major order,
        /// width*height entries.
        /// </summary>
        public List<IntRect> rectList;
        public List<Color32[]> pixelList;
        /// <summary>
        /// Maps a pixel's offset, counted across all rects' pixels laid end to end, to its
        /// assignment data index; pixels with no assignment have no key.
        /// </summary>
        public Dictionary<int, int> relativePixelAssignments;
    }

    public class CopyPasteHandler : IHandler
    {
        public Editor Editor => Editor.Instance;
        public SelectionHandler SelectionHandler => Editor.Instance.SelectionHandler;

        /// <summary>
        /// Null until the first copy; each copy replaces it, and paste can reuse it any number of
        /// times.
        /// </summary>
        public CopyData CurrentCopyData { get; private set; }

        public void Setup() { }
        
        public void StartInit() { }

        public void FinishInit() { }

        public void OnUpdate(float dt)
        {
            HandleKeyboardInput();
        }

        private void HandleKeyboardInput()
        {
            // don't do anything if we're browsing files
            if (Editor.JsonHandler.IsBrowsingFiles)
            {
                return;
            }

            // Copy is checked before cut and paste. Cut with no active selection does nothing.
            if (HotkeyManager.Copy)
            {
                if (SelectionHandler.IsSelectionActive)
                {
                    CopySelectedPixels();
                }
                else
                {
                    CurrentCopyData = new FrameCopyData { frameData = new FrameData(Editor.CurrentFrameData) };
                }
            }
            else if (HotkeyManager.Cut && SelectionHandler.IsSelectionActive)
            {
                CopySelectedPixels();
                // The pixels are copied before the delete command starts, so CurrentCopyData holds
                // them before they are removed.
                Editor.CommandHandler.BeginCommand(new DeleteSelectedPixelsCommand());
            }
            else if (HotkeyManager.Paste && CurrentCopyData != null)
            {
                // Any copy data that is not a frame copy is treated as a selection copy; the cast
                // below throws for any other type.
                if (CurrentCopyData is FrameCopyData frameCopyData)
                {
                    Editor.CommandHandler.BeginCommand(new PasteFrameCommand(frameCopyData));
                }
                else
                {
                    var selectionCopyData = (SelectionCopyData)CurrentCopyData;
                    // The assignment-mode flag is read at paste time, not at copy time.
                    Editor.CommandHandler.BeginCommand(new PastePixelsCommand(selectionCopyData.rectList, selectionCopyData.pixelList, selectionCopyData.relativePixelAssignments, Editor.PixelAssignmentHandler.IsAssignmentModeActive));
                }
            }
        }

        public void CopySelectedPixels()
        {
            var rectList = new List<IntRect>();
            var pixelList = new List<Color32[]>();
            var pixelAssignmentDict = new Dictionary<int, int>();
            var copyStart = 0; // where each rect's pixels begin in the whole copy, which keys the assignments
            foreach (var rect in SelectionHandler.SelectionRects)
            {
                // Rect pixels are stored row-major, so the pixel at (w,h) sits at h*width+w.
                var pixels = new Color32[rect.width * rect.height];

                for (var w = 0; w < rect.width; w++)
                {
                    for (var h = 0; h < rect.height; h++)
                    {
                        var pixelIndex = h * rect.width + w;
                        // The selection-local (w,h) is offset by the rect's min corner to get the
                        // canvas position, which is then turned into the layer's grid index.
                        var canvasIndex = Editor.CanvasPanel.GetGridIndexForPixelPos(GetCanvasPixelPosForSelectionRectPixelPos(w, h, rect));
                        pixels[pixelIndex] = Editor.CurrentLayerData.Pixels[canvasIndex];

                        var assignmentIndex = Editor.PixelAssignmentHandler.GetAssignedDataIndex(Editor.CurrentFrameNum,
                            Editor.CurrentLayerNum, canvasIndex);
                        // A return value of -1 means no assignment, so only assigned pixels get a
                        // key.
                        if (assignmentIndex != -1)
                        {
                            // Example: with rects 2x2 and then 3x1, the second rect starts at
                            // copyStart 4, so its pixel (1,0) gets key 5.
                            pixelAssignmentDict.Add(copyStart + pixelIndex, assignmentIndex);
                        }
                    }
                }
                
                rectList.Add(rect);
                pixelList.Add(pixels);
                copyStart += pixels.Length;
            }
            CurrentCopyData = new SelectionCopyData() { rectList = rectList, pixelList = pixelList, relativePixelAssignments = pixelAssignmentDict };
        }

        /// <summary>
        /// Row-major index within a rect, the same layout as the copy loop.
        /// GetSelectionRectPixelPosForIndex inverts it: with width 3, (1,2) maps to 7 and 7 maps
        /// back to (1,2).
        /// </summary>
        private int GetIndexForSelectionRectPixelPos(int x, int y, IntRect rect)
        {
            return y * rect.width + x;
        }

        private IntVector2 GetSelectionRectPixelPosForIndex(int index, IntRect rect)
        {
            return new IntVector2(index % rect.width, Mathf.FloorToInt((float)index / rect.width));
        }

        private IntVector2 GetCanvasPixelPosForSelectionRectPixelPos(int x, int y, IntRect rect)
        {
            return rect.XMinYMin + new IntVector2(x, y);
        }

        public void LoadSettings(EditorSettingsData settings) { }
        
        public void SaveSettings(EditorSettingsData settings) { }

        public void AssignDefaultSettings(EditorSettingsData settings) { }

        public void FrameContentsChanged(int frameNum) { }

        public void FrameNumChanged(int newFrameNum) { }

        public void LayerContentsChanged(int layerNum) { }

        public void LayerNumChanged(int layerNum) { }

        public void Refresh() { }
    }
}
