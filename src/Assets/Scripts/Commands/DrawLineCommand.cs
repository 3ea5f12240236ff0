/*
 * Draws a straight line from the pixel under the mouse at the press to the pixel under it now. The
 * line is previewed on the current layer while the left button is held and recorded as one
 * undoable step. The constructor snapshots the layer, and each Update that sees a new mouse pixel
 * restores that snapshot before redrawing the line and its mirrored copies. Release finishes the
 * command and snapshots the result for Redo, while Cancel and Undo copy the first snapshot back.
 */
using System.Collections.Generic;
using UnityEngine;

namespace ValbeVan
{
    public class DrawLineCommand : Command
    {
        private readonly Color32 _color;
        /// <summary>
        /// Layer contents before the drag, Width * Height long; each redraw and Undo starts from
        /// this copy.
        /// </summary>
        private readonly Color32[] _oldPixels;
        private Color32[] _newPixels;
        /// <summary>
        /// Fixed endpoint taken once at construction; line points are checked with
        /// IsPixelPosInBounds later, so it is not clamped here.
        /// </summary>
        private readonly IntVector2 _startPixelPos;
        private IntVector2 _lastPixelPos;

        public DrawLineCommand(Color32 color)
        {
            _color = color;
            // (-1, -1) makes the first position comparison in Update fail, forcing an initial
            // draw.
            _lastPixelPos = new IntVector2(-1, -1);
            _startPixelPos = CanvasPanel.GetOutOfBoundsPixelPosForMousePos(CanvasPanel.MousePosAABB);
            _oldPixels = new Color32[Editor.Anim.Width * Editor.Anim.Height];
            Editor.CurrentLayerData.Pixels.CopyTo(_oldPixels, 0);
            CommandType = CommandType.DrawLine;
        }

        public CanvasPanel CanvasPanel
        {
            get { return ValbeVan.Editor.Instance.CanvasPanel; }
        }

        public bool MirrorX
        {
            get { return Editor.MirroringHandler.MirrorX; }
        }

        public bool MirrorY
        {
            get { return Editor.MirroringHandler.MirrorY; }
        }

        public bool MirrorDiamondX
        {
            get { return Editor.MirroringHandler.MirrorDiamondX; }
        }

        public bool MirrorDiamondY
        {
            get { return Editor.MirroringHandler.MirrorDiamondY; }
        }

        public override void Begin()
        {
        }

        public override void Update(float dt)
        {
            // The release ends the drag on that frame without a final redraw, so the last preview
            // drawn is the one kept.
            if (Input.GetMouseButtonUp((int)MouseButton.Left))
            {
                Finish();
                return;
            }
            var mousePixelPos = CanvasPanel.GetOutOfBoundsPixelPosForMousePos(CanvasPanel.MousePosAABB);

            // Repaints only when the mouse moves onto a different pixel.
            if (!mousePixelPos.Equals(_lastPixelPos))
            {
                _lastPixelPos = mousePixelPos;
                DrawLine();
            }
        }

        private void DrawLine()
        {
            // Restoring the snapshot removes the previous preview line before the new one is
            // drawn.
            _oldPixels.CopyTo(Editor.CurrentLayerData.Pixels, 0);
            Editor.CurrentLayerContentsChanged = true;
            Editor.CurrentFrameContentsChanged = true;

            // The mirror flags are read afresh for every point, so toggling them during a drag
            // shows on the next redraw.
            var pixels = CanvasPanel.GetPointsOnLine(_startPixelPos, _lastPixelPos);
            foreach (var pixel in pixels)
            {
                if (CanvasPanel.IsPixelPosInBounds(pixel))
                {
                    CanvasPanel.SetCurrentPixel(pixel, _color);
                }
                if (MirrorX)
                {
                    foreach (var m in Editor.MirroringHandler.GetXMirroredPos(pixel))
                    {
                        CanvasPanel.SetCurrentPixel(m, _color);
                    }
                }
                if (MirrorY)
                {
                    foreach (var m in Editor.MirroringHandler.GetYMirroredPos(pixel))
                    {
                        CanvasPanel.SetCurrentPixel(m, _color);
                    }
                }
                if (MirrorX && MirrorY)
                {
                    foreach (var m in Editor.MirroringHandler.GetBothMirroredPos(pixel))
                    {
                        CanvasPanel.SetCurrentPixel(m, _color);
                    }
                }
                if (MirrorDiamondX)
                {
                    foreach (var m in Editor.MirroringHandler.GetXMirroredPosDiamond(pixel))
                    {
                        CanvasPanel.SetCurrentPixel(m, _color);
                    }
                }
                if (MirrorDiamondY)
                {
                    foreach (var m in Editor.MirroringHandler.GetYMirroredPosDiamond(pixel))
                    {
                        CanvasPanel.SetCurrentPixel(m, _color);
                    }
                }
                if (MirrorDiamondX && MirrorDiamondY)
                {
                    foreach (var m in Editor.MirroringHandler.GetBothMirroredPosDiamond(pixel))
                    {
                        CanvasPanel.SetCurrentPixel(m, _color);
                    }
                }
                //4 Mirror
                if (MirrorX && MirrorY && MirrorDiamondX && MirrorDiamondY)
                {
                    foreach (var m in Editor.MirroringHandler.GetAllMirroredPos(pixel))
                    {
                        CanvasPanel.SetCurrentPixel(m, _color);
                    }
                }
            }
        }

        /// <summary>
        /// Reverts to the snapshot before the base cancellation, so nothing of the preview remains.
        /// </summary>
        public override void Cancel()
        {
            Undo();
            base.Cancel();
        }

        /// <summary>
        /// An interruption keeps the line as drawn rather than reverting it.
        /// </summary>
        public override void Interrupt()
        {
            Finish();
        }

        /// <summary>
        /// Captures the drawn layer before the base Finish call; Redo copies this back.
        /// </summary>
        public override void Finish()
        {
            _newPixels = new Color32[Editor.Anim.Width * Editor.Anim.Height];
            Editor.CurrentLayerData.Pixels.CopyTo(_newPixels, 0);
            base.Finish();
        }

        public override void Undo()
        {
            _oldPixels.CopyTo(Editor.CurrentLayerData.Pixels, 0);
            Editor.CurrentLayerContentsChanged = true;
            Editor.CurrentFrameContentsChanged = true;
        }

        /// <summary>
        /// Depends on Finish having allocated _newPixels.
        /// </summary>
        public override void Redo()
        {
            _newPixels.CopyTo(Editor.CurrentLayerData.Pixels, 0);
            Editor.CurrentLayerContentsChanged = true;
            Editor.CurrentFrameContentsChanged = true;
        }

        public override string ToString()
        {
            return "DrawLineCommand";
        }
    }
}
