/*
 * Fills every pixel inside the active selection rectangles of the current layer with one color.
 * The whole fill happens in Begin: it cancels when there is no selection or no pixel changed, and
 * otherwise finishes at once. As in the flood fill, the layer is snapshotted in the constructor
 * and cloned in Finish, and Undo and Redo copy one of the arrays back.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace ValbeVan
{
    public class FillSelectedPixelsCommand : Command
    {
        private readonly Color32[] _oldPixels;

        private Color32[] _newPixels;

        private readonly Color32 _color;


        public FillSelectedPixelsCommand(Color32 color)
        {
            _color = color;
            _oldPixels = new Color32[Editor.Anim.Width * Editor.Anim.Height];
            Editor.CurrentLayerData.Pixels.CopyTo(_oldPixels, 0);
            CommandType = CommandType.FillSelectedPixels;
        }

        /// <summary>
        /// Return instance of the Canvas Panel
        /// </summary>
        public CanvasPanel CanvasPanel { get { return Editor.Instance.CanvasPanel; } }

        /// <summary>
        /// Return instance of the Selection Handler
        /// </summary>
        public SelectionHandler SelectionHandler { get { return Editor.SelectionHandler; } }

        public override void Begin()
        {
            // With no active selection, the command cancels and returns before any rectangle is
            // read.
            if (!SelectionHandler.IsSelectionActive)
            {
                Cancel();
                return;
            }
            int numPixelsChanged = 0;
            foreach (IntRect rc in Editor.SelectionHandler.SelectionRects)
            {
                // Both bounds are inclusive, so a rectangle running from xMin = 2 to xMax = 4
                // covers three columns.
                for (int x = rc.xMin; x <= rc.xMax; x++)
                {
                    for (int y = rc.yMin; y <= rc.yMax; y++)
                    {
                        //fill the pixel
                        int index = Editor.CanvasPanel.GetGridIndexForPixelPos(x, y);
                        // Pixels that already have the fill color are skipped and not counted, so
                        // numPixelsChanged counts only real changes.
                        if (Editor.CurrentLayerData.Pixels[index].Equals(_color)) { continue; }
                        CanvasPanel.SetCurrentPixel(new IntVector2(x, y), _color);
                        numPixelsChanged++;
                    }
                }
            }
            // When the selection already holds only the fill color, the command cancels, so no
            // empty step enters the undo history.
            if (numPixelsChanged == 0)
            {
                Cancel();
                return;
            }
            // The layer and frame are flagged as changed before Finish takes the after-snapshot.
            Editor.CurrentLayerContentsChanged = true;
            Editor.CurrentFrameContentsChanged = true;
            Finish();
        }

        /// <summary>
        /// Save the new pixel data
        /// </summary>
        public override void Finish()
        {
            // The after-snapshot is taken here, once the fill has been written.
            _newPixels = (Color32[])Editor.CurrentLayerData.Pixels.Clone();
            base.Finish();
        }

        /// <summary>
        /// Revert back to the old pixel data
        /// </summary>
        public override void Undo()
        {
            // Restores the layer by copying the snapshot into the live pixel array and flags it
            // for refresh.
            _oldPixels.CopyTo(Editor.CurrentLayerData.Pixels, 0);
            Editor.CurrentLayerContentsChanged = true;
            Editor.CurrentFrameContentsChanged = true;
        }


        /// <summary>
        /// Redo the new pixel data
        /// </summary>
        public override void Redo()
        {
            // The filled result is copied into the live pixel array, and the layer and frame are
            // flagged for refresh.
            _newPixels.CopyTo(Editor.CurrentLayerData.Pixels, 0);
            Editor.CurrentLayerContentsChanged = true;
            Editor.CurrentFrameContentsChanged = true;
        }

        /// <summary>
        /// Cancel the command
        /// </summary>
        public override void Cancel()
        {
            // Restoring the snapshot before the base class cancels leaves the layer exactly as it
            // was found.
            Undo();
            base.Cancel();
        }

        public override string ToString()
        {
            // The text includes the fill color.
            return "FillSelectedPixelsCommand: " + _color;
        }
    }
}
