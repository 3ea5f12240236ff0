/*
 * Mirrors every frame and every layer of the animation horizontally or vertically. Each pixel
 * color, and any pixel assignment, moves to its mirrored grid index in new arrays and dictionaries
 * that replace the old ones. A flip applied twice gives back the original layout, so Undo and Redo
 * both just call Flip again. Begin flips and finishes at once.
 */
using UnityEngine;
using System.Collections.Generic;

namespace ValbeVan
{
    /// <summary>
    /// Command executed when flipping the canvas
    /// </summary>
    public class FlipCanvasCommand : Command
    {
        /// <summary>
        /// Return instance of the CanvasPanel
        /// </summary>
        public CanvasPanel CanvasPanel { get { return Editor.CanvasPanel; } }

        /// <summary>
        /// Return instance of the PixelAssignmentHandler
        /// </summary>
        public PixelAssignmentHandler PixelAssignmentHandler { get { return Editor.PixelAssignmentHandler; } }

        /// <summary>
        /// Flip direction
        /// </summary>
        private readonly bool _horizontal;

        public FlipCanvasCommand(bool horizontal)
        {
            _horizontal = horizontal;
            CommandType = CommandType.FlipCanvas;
        }

        /// <summary>
        /// Flip the canvas and finish
        /// </summary>
        public override void Begin()
        {
            Flip(_horizontal);
            Finish();
        }

        /// <summary>
        /// Flip according to horizontal bool
        /// </summary>
        /// <param name="horizontal"></param>
        private void Flip(bool horizontal)
        {
            // Grid indices are y * width + x. For example, a horizontal flip of an 8-wide canvas
            // moves (1,3), at index 25, to (6,3), at index 30.
            int w = Editor.Anim.Width;
            int h = Editor.Anim.Height;
            for (int frameNum = 0; frameNum < Editor.Anim.NumFrames; frameNum++)
            {
                for (int layerNum = 0; layerNum < Editor.Anim.NumLayers; layerNum++)
                {
                    // A new dictionary is built for each layer, so only positions that had
                    // assignment data carry any after the flip, and every old entry is dropped.
                    Dictionary<int, PixelAssignmentData> flippedAssignments = new Dictionary<int, PixelAssignmentData>();
                    Color32[] flippedPixels = new Color32[w * h];
                    for (int xpos = 0; xpos < Editor.Anim.Width; xpos++)
                    {
                        for (int ypos = 0; ypos < Editor.Anim.Height; ypos++)
                        {
                            int originalIndex = ypos * Editor.Anim.Width + xpos;
                            IntVector2 flippedPos;
                            if (horizontal)
                            {
                                flippedPos = new IntVector2(Editor.Anim.Width - 1 - xpos, ypos);
                            }
                            else
                            {
                                flippedPos = new IntVector2(xpos, Editor.Anim.Height - 1 - ypos);
                            }
                            int flippedIndex = flippedPos.y * w + flippedPos.x;
                            flippedPixels[flippedIndex] = Editor.Anim.Frames[frameNum].Layers[layerNum].Pixels[originalIndex];
                            PixelAssignmentData assignmentData;
                            if (PixelAssignmentHandler.GetAssignmentData(frameNum, layerNum, originalIndex, out assignmentData))
                            {
                                flippedAssignments.Add(flippedIndex, assignmentData);
                            }
                        }
                    }
                    // The layer's arrays are replaced, not filled in place, so any code still
                    // holding the previous Pixels array keeps the unflipped data.
                    Editor.Anim.Frames[frameNum].Layers[layerNum].Pixels = flippedPixels;
                    Editor.Anim.Frames[frameNum].Layers[layerNum].PixelAssignments = flippedAssignments;
                }
            }
            Editor.Anim.Width = w;
            Editor.Anim.Height = h;
            // RefreshAll is set because every frame and layer changed, not only the current one.
            Editor.RefreshAll = true;
        }

        /// <summary>
        /// Revert back to the old canvas
        /// </summary>
        public override void Undo()
        {
            // Flipping again on the same axis maps x to w - 1 - (w - 1 - x) = x, which restores
            // both the pixels and the assignments.
            Flip(_horizontal);
        }

        /// <summary>
        /// Flip the canvas again
        /// </summary>
        public override void Redo()
        {
            // Redo repeats the same flip that Begin applied.
            Flip(_horizontal);
        }

        /// <summary>
        /// Finish the command
        /// </summary>
        public override void Finish()
        {
            // The override adds nothing to the base Finish.
            base.Finish();
        }

        /// <summary>
        /// Get a string representation of the command (for debugging)
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            // The text names the flip axis.
            return "FlipCanvasCommand: " + (_horizontal?"horizontal":"vertical");
        }
    }
}
