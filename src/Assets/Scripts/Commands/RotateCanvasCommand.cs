using System.Collections.Generic;
using UnityEngine;

namespace ValbeVan
{
    /// <summary>
    /// Turns every frame and layer (with its pixel assignments and the selection) by 90 degrees on screen.
    /// </summary>
    public class RotateCanvasCommand : Command
    {
        private readonly bool _clockwise;

        public RotateCanvasCommand(bool clockwise)
        {
            _clockwise = clockwise;
            CommandType = CommandType.RotateCanvas;
        }

        public SelectionHandler SelectionHandler { get { return Editor.SelectionHandler; } }

        /// <summary>
        /// This is a one-shot command: it rotates and then finishes immediately.
        /// </summary>
        public override void Begin()
        {
            Rotate(_clockwise);
            Finish();
        }

        private void Rotate(bool clockwise)
        {
            // Pre-rotation size. Width and Height are swapped only after every layer and rect has
            // been mapped.
            int w = Editor.Anim.Width;
            int h = Editor.Anim.Height;
            foreach (FrameData frame in Editor.Anim.Frames)
            {
                foreach (LayerData layer in frame.Layers)
                {
                    Color32[] rotatedPixels = new Color32[w * h];
                    for (int i = 0; i < layer.Pixels.Length; i++)
                    {
                        // Scatter: each source pixel is written to its rotated index. The array
                        // length stays w * h.
                        rotatedPixels[GetRotatedIndex(i, w, h, clockwise)] = layer.Pixels[i];
                    }
                    Dictionary<int, PixelAssignmentData> rotatedAssignments = new Dictionary<int, PixelAssignmentData>();
                    foreach (KeyValuePair<int, PixelAssignmentData> kvp in layer.PixelAssignments)
                    {
                        // Keys are pixel indices, so they are remapped the same way as the pixels.
                        rotatedAssignments.Add(GetRotatedIndex(kvp.Key, w, h, clockwise), kvp.Value);
                    }
                    layer.Pixels = rotatedPixels;
                    layer.PixelAssignments = rotatedAssignments;
                }
            }

            List<IntRect> rotatedRects = new List<IntRect>();
            foreach (IntRect rect in SelectionHandler.SelectionRects)
            {
                IntVector2 a = GetRotatedPos(rect.XMinYMin, w, h, clockwise);
                IntVector2 b = GetRotatedPos(rect.XMaxYMax, w, h, clockwise);
                // Width and height swap. The new origin is the smaller of the two rotated corners.
                rotatedRects.Add(new IntRect(Mathf.Min(a.x, b.x), Mathf.Min(a.y, b.y), rect.height, rect.width));
            }
            SelectionHandler.SelectionRects = rotatedRects;

            Editor.Anim.Width = h;
            Editor.Anim.Height = w;
            Editor.RefreshAll = true;
        }

        /// <summary>
        /// Where (x, y) of a w x h canvas goes, row 0 being the bottom row.
        /// </summary>
        private static IntVector2 GetRotatedPos(IntVector2 pos, int w, int h, bool clockwise)
        {
            // Example with w 4 and h 3: clockwise, the bottom-left (0,0) goes to (0,3), the
            // top-left of the 3 x 4 result. Counter-clockwise, (0,0) goes to (2,0), the
            // bottom-right.
            return clockwise ? new IntVector2(pos.y, w - 1 - pos.x) : new IntVector2(h - 1 - pos.y, pos.x);
        }

        private static int GetRotatedIndex(int index, int w, int h, bool clockwise)
        {
            IntVector2 pos = GetRotatedPos(new IntVector2(index % w, index / w), w, h, clockwise);
            // The rotated canvas is h wide. With w 4 and h 3, index 5 is (1,1); clockwise it
            // becomes (1,2), which is index 2 * 3 + 1 = 7.
            return pos.y * h + pos.x;
        }

        public override void Undo()
        {
            // Rotate reads the current Width and Height, which are already swapped, so turning the
            // other way restores the layout.
            Rotate(!_clockwise);
        }

        public override void Redo()
        {
            Rotate(_clockwise);
        }

        public override string ToString()
        {
            return "RotateCanvasCommand: " + (_clockwise ? "clockwise" : "counter-clockwise");
        }
    }
}
