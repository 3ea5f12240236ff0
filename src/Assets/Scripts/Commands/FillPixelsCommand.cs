/*
 * Flood-fills a region of the current layer with one color, and also paints the mirrored copies of
 * each filled pixel. The constructor snapshots the whole layer and Finish clones it again
 * afterwards, so Undo and Redo just copy one of the two arrays back. A quick fill runs once in
 * Begin; otherwise Update fills at the mouse on every frame until the left button is released, and
 * all those fills form one undo step.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using UnityEngine;

namespace ValbeVan
{
    public class FillPixelsCommand : Command
    {
        /// <summary>
        /// The snapshot holds Width * Height colors copied in the constructor, so the command must
        /// be created before the layer is changed.
        /// </summary>
        private readonly Color32[] _oldPixels;

        private Color32[] _newPixels;

        private readonly Color32 _color;


        private readonly bool _quickFill;

        public FillPixelsCommand(Color32 color, bool quickFill)
        {
            _color = color;
            _oldPixels = new Color32[Editor.Anim.Width * Editor.Anim.Height];
            Editor.CurrentLayerData.Pixels.CopyTo(_oldPixels, 0);
            _quickFill = quickFill;
            CommandType = CommandType.FillPixels;

        }

        /// <summary>
        /// Return instance of the Canvas Panel
        /// </summary>
        public CanvasPanel CanvasPanel { get { return Editor.Instance.CanvasPanel; } }
        public bool MirrorX { get { return Editor.MirroringHandler.MirrorX; } }
        public bool MirrorY { get { return Editor.MirroringHandler.MirrorY; } }
        public bool MirrorDiamondX { get { return Editor.MirroringHandler.MirrorDiamondX; } }
        public bool MirrorDiamondY { get { return Editor.MirroringHandler.MirrorDiamondY; } }

        /// <summary>
        /// In quick fill mode, the command cancels when the mouse is off the canvas or the pixel
        /// already has the fill color. Otherwise Begin does nothing, and Update does the work.
        /// </summary>
        public override void Begin()
        {
            //If it's a quick fill, then perform it right now
            if (_quickFill)
            {
                IntVector2 quickFillPos;
                if (CanvasPanel.GetPixelPosForMousePos(CanvasPanel.MousePosAABB, out quickFillPos))
                {
                    Color32 colorToReplace = CanvasPanel.GetCurrentPixel(quickFillPos);
                    // The equality guard is required. If the color to replace equals the fill
                    // color, every filled pixel still matches, so FloodFill would keep pushing the
                    // same neighbours and never stop.
                    if (!colorToReplace.Equals(_color))
                    {
                        FloodFill(quickFillPos, colorToReplace, _color);
                        Finish();
                        return;
                    }
                }
                Cancel();
            }
        }

        /// <summary>
        /// If it's not a quick fill then perform the fill
        /// </summary>
        /// <param name="dt"></param>
        public override void Update(float dt)
        {
            // Release is checked first, so the frame on which the button comes up does not fill
            // again.
            if(Input.GetMouseButtonUp((int)MouseButton.Left))
            {
                Finish();
                return;
            }
            IntVector2 fillPos;
            if (CanvasPanel.GetPixelPosForMousePos(CanvasPanel.MousePosAABB, out fillPos))
            {
                Color32 colorToReplace = CanvasPanel.GetCurrentPixel(fillPos);
                if (!colorToReplace.Equals(_color))
                {
                    FloodFill(fillPos, colorToReplace, _color);
                }
            }
        }
        
        /// <summary>
        /// This is based on the standard flood fill algorithm
        /// http://en.wikipedia.org/wiki/Flood_fill
        /// </summary>
        /// <param name="pixelPos"></param>
        /// <param name="colorToReplace"></param>
        /// <param name="newColor"></param>
        public void FloodFill(IntVector2 pixelPos, Color32 colorToReplace, Color32 newColor)
        {
            // An explicit stack avoids deep recursion on large regions. A pixel can be pushed
            // several times, but it is filled only once, because each popped pixel is checked
            // again against colorToReplace. Only the four edge neighbours are pushed. For example,
            // a pixel at x = 0 pushes right, and up or down only where those neighbours lie inside
            // the canvas.
            Stack<IntVector2> pixelStack = new Stack<IntVector2>();
            //Start at the user's position
            pixelStack.Push(pixelPos);

            while (pixelStack.Count > 0)
            {
                IntVector2 currPixelPos = pixelStack.Pop();
                // The check reads the live canvas, so pixels already recolored, including those
                // changed by a mirrored write from SetPixel, are skipped.
                if (!CanvasPanel.GetCurrentPixel(currPixelPos).Equals(colorToReplace)) { continue; }

                //fill the pixel
                SetPixel(currPixelPos, newColor);

                //check if we have to try to fill any directly touching pixels with same color (but don't check outside the bounds)
                if (currPixelPos.x > 0)
                {
                    pixelStack.Push(currPixelPos + new IntVector2(-1, 0));
                }
                // The bounds tests use Width - 1 and Height - 1, so no neighbour outside the
                // canvas is pushed.
                if (currPixelPos.x < Editor.Anim.Width - 1)
                {
                    pixelStack.Push(currPixelPos + new IntVector2(1, 0));
                }
                if (currPixelPos.y > 0)
                {
                    pixelStack.Push(currPixelPos + new IntVector2(0, -1));
                }
                if (currPixelPos.y < Editor.Anim.Height - 1)
                {
                    pixelStack.Push(currPixelPos + new IntVector2(0, 1));
                }
            }
        }

        //Duplicate of EditPixelsCommand draw
        private void SetPixel(IntVector2 pp, Color32 color)
        {
            //set pixel and add to pixel changed list
            CanvasPanel.SetCurrentPixel(pp, color);

            // Mirrored writes are not recorded one by one here, because Undo restores the whole
            // layer snapshot. The same flag combinations as in stroke drawing decide which mirror
            // sets are painted.
            if (MirrorX)
            {
                foreach (IntVector2 mirroredPixelPos in Editor.MirroringHandler.GetXMirroredPos(pp))
                {
                    CanvasPanel.SetCurrentPixel(mirroredPixelPos, color);
                }
            }

            if (MirrorY)
            {
                foreach (IntVector2 mirroredPixelPos in Editor.MirroringHandler.GetYMirroredPos(pp))
                {
                    CanvasPanel.SetCurrentPixel(mirroredPixelPos, color);
                }
            }

            if (MirrorX && MirrorY)
            {
                foreach (IntVector2 mirroredPixelPos in Editor.MirroringHandler.GetBothMirroredPos(pp))
                {
                    CanvasPanel.SetCurrentPixel(mirroredPixelPos, color);
                }
            }

            if (MirrorDiamondX)
            {
                foreach (IntVector2 mirroredPixelPos in Editor.MirroringHandler.GetXMirroredPosDiamond(pp))
                {
                    CanvasPanel.SetCurrentPixel(mirroredPixelPos, color);
                }
            }

            if (MirrorDiamondY)
            {
                foreach (IntVector2 mirroredPixelPos in Editor.MirroringHandler.GetYMirroredPosDiamond(pp))
                {
                    CanvasPanel.SetCurrentPixel(mirroredPixelPos, color);
                }
            }

            if (MirrorDiamondX && MirrorDiamondY)
            {
                foreach (IntVector2 mirroredPixelPos in Editor.MirroringHandler.GetBothMirroredPosDiamond(pp))
                {
                    CanvasPanel.SetCurrentPixel(mirroredPixelPos, color);
                }
            }

            if (MirrorX && MirrorY && MirrorDiamondX && MirrorDiamondY)
            {
                foreach (IntVector2 mirroredPixelPos in Editor.MirroringHandler.GetAllMirroredPos(pp))
                {
                    CanvasPanel.SetCurrentPixel(mirroredPixelPos, color);
                }
            }
        }

        /// <summary>
        /// Save the new pixel data
        /// </summary>
        public override void Finish()
        {
            // The filled layer is cloned at finish time, so Redo restores the result of every fill
            // made during the drag.
            _newPixels = (Color32[])Editor.CurrentLayerData.Pixels.Clone();
            base.Finish();
        }

        /// <summary>
        /// Revert back to the old pixel data
        /// </summary>
        public override void Undo()
        {
            // The snapshot is copied into the existing pixel array rather than replacing it. The
            // two flags mark the layer and frame as changed.
            _oldPixels.CopyTo(Editor.CurrentLayerData.Pixels, 0);
            Editor.CurrentLayerContentsChanged = true;
            Editor.CurrentFrameContentsChanged = true;
        }

        /// <summary>
        /// Redo the new pixel data
        /// </summary>
        public override void Redo()
        {
            _newPixels.CopyTo(Editor.CurrentLayerData.Pixels, 0);
            Editor.CurrentLayerContentsChanged = true;
            Editor.CurrentFrameContentsChanged = true;
        }

        /// <summary>
        /// Only fill pixels that can be undone
        /// </summary>
        public override void Cancel()
        {
            // Restoring the snapshot first means a cancelled fill leaves no pixels changed.
            Undo();
            base.Cancel();
        }

        public override string ToString()
        {
            // The text is a fixed name and does not include the color.
            return "FillPixelsCommand";
        }
    }
}
