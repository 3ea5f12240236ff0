/*
 * Lets the user drag out an axis-aligned rectangle, outlined or filled, on the current layer and
 * records it as one undoable step. The constructor snapshots the layer and the pixel under the
 * mouse at the press. Each Update rebuilds an inclusive rectangle between that pixel and the
 * current mouse pixel. When the mouse has moved to a new pixel, Update restores the snapshot and
 * repaints the rectangle with its mirrored copies. Releasing the matching button finishes the
 * command, or cancels it if the rectangle has no area; Undo and Cancel copy the first snapshot
 * back.
 */
using System.Collections.Generic;
using UnityEngine;

namespace ValbeVan
{
    public class DrawRectCommand : Command
    {
        private readonly Color32 _color;
        private readonly bool _fill;
        /// <summary>
        /// Pre-drag copy of the whole layer; each repaint and Undo starts from it.
        /// </summary>
        private readonly Color32[] _oldPixels; // oldPixels
        private Color32[] _newPixels; // newPixels
        /// <summary>
        /// Fixed corner of the rectangle, taken once from the mouse at construction.
        /// </summary>
        private readonly IntVector2 _startPixelPos;
        private IntVector2 _lastMousePixelPos;

        /// <summary>
        /// Normalized inclusive rectangle between the start pixel and the current mouse pixel,
        /// recomputed every Update.
        /// </summary>
        private IntRect _rect;

        public DrawRectCommand(Color32 color, bool fill)
        {
            _color = color;
            _fill = fill;
            _lastMousePixelPos = new IntVector2(-1, -1);
            _startPixelPos = CanvasPanel.GetOutOfBoundsPixelPosForMousePos(CanvasPanel.MousePosAABB);
            _oldPixels = new Color32[Editor.Anim.Width * Editor.Anim.Height];
            Editor.CurrentLayerData.Pixels.CopyTo(_oldPixels, 0);
            CommandType = CommandType.DrawRect;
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
            // Outline rectangles use the left button and filled ones the right; only the release
            // of that same button ends the drag.
            if ((!_fill && Input.GetMouseButtonUp((int)MouseButton.Left)) || (_fill && Input.GetMouseButtonUp((int)MouseButton.Right)))
            {
                // A rectangle with zero width or height is cancelled, which restores the snapshot,
                // instead of being finished.
                if (_rect.width == 0 || _rect.height == 0)
                {
                    Cancel();
                }
                else
                {
                    Finish();
                }
                return;
            }
            var mousePixelPos = CanvasPanel.GetOutOfBoundsPixelPosForMousePos(CanvasPanel.MousePosAABB);
            // Takes the smaller coordinate per axis as the corner and adds 1 so both end pixels
            // are included. Start (5, 5) with the mouse at (2, 8) gives IntRect(2, 5, 4, 4). A
            // mouse on the start pixel gives a 1 by 1 rect at (5, 5).
            if (mousePixelPos.x < _startPixelPos.x)
            {
                _rect = mousePixelPos.y < _startPixelPos.y
                            ? new IntRect(mousePixelPos, _startPixelPos - mousePixelPos + new IntVector2(1, 1))
                            : new IntRect(mousePixelPos.x, _startPixelPos.y, _startPixelPos.x - mousePixelPos.x + 1,
                                          mousePixelPos.y - _startPixelPos.y + 1);
            }
            else
            {
                _rect = mousePixelPos.y > _startPixelPos.y
                            ? new IntRect(_startPixelPos, mousePixelPos - _startPixelPos + new IntVector2(1, 1))
                            : new IntRect(_startPixelPos.x, mousePixelPos.y, mousePixelPos.x - _startPixelPos.x + 1,
                                          _startPixelPos.y - mousePixelPos.y + 1);
            }

            // _rect is refreshed every frame, but repainting happens only when the mouse pixel
            // changes.
            if (!mousePixelPos.Equals(_lastMousePixelPos))
            {
                _lastMousePixelPos = mousePixelPos;
                RefreshRect(_rect);
            }
        }

        private void RefreshRect(IntRect intRect)
        {
            // Restoring the snapshot removes the previous preview rectangle before the new one is
            // painted.
            _oldPixels.CopyTo(Editor.CurrentLayerData.Pixels, 0);
            Editor.CurrentLayerContentsChanged = true;
            Editor.CurrentFrameContentsChanged = true;

            // A filled rectangle paints every pixel inside it; otherwise only its border pixels
            // are painted.
            var pixels = _fill ? intRect.GetPixels() : intRect.GetBorderPixels();
            foreach (var pixel in pixels)
            {
                if (CanvasPanel.IsPixelPosInBounds(pixel))
                {
                    CanvasPanel.SetCurrentPixel(pixel, _color);
                }
                // Each active mirror mode adds its own copies; the combined X and Y, diamond and
                // all-four cases draw extra copies on top of the single-axis ones.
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

        public override void Interrupt()
        {
            // An interruption keeps the rectangle drawn so far.
            Finish();
        }

        public override void Finish()
        {
            // Captures the drawn layer before the base Finish call; Redo copies it back.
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

        public override void Redo()
        {
            // Depends on Finish having allocated _newPixels.
            _newPixels.CopyTo(Editor.CurrentLayerData.Pixels, 0);
            Editor.CurrentLayerContentsChanged = true;
            Editor.CurrentFrameContentsChanged = true;
        }

        public override string ToString()
        {
            return "DrawRectCommand: " + _color + ", fill: " + _fill;
        }
    }
}
