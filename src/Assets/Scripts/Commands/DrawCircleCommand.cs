/*
 * Lets the user drag out a circle, outlined or filled, on the current layer and records it as one
 * undoable step. The constructor snapshots the layer and stores the mouse position at the press.
 * Each Update that finds the mouse over a new pixel restores that snapshot and redraws the circle
 * and its mirrored copies. The circle is centered on the pressed pixel, with a radius taken from
 * the drag distance. Releasing the matching button finishes the command and snapshots the result
 * for Redo, while Undo and Cancel copy the first snapshot back.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace ValbeVan
{
    public class DrawCircleCommand : Command
    {
        private readonly Color32 _color;
        private readonly bool _fill;
        /// <summary>
        /// Whole-layer copy sized Width * Height, taken at construction; every preview redraw
        /// starts from it, and Undo restores it.
        /// </summary>
        private readonly Color32[] _oldPixels;
        private Color32[] _newPixels;
        /// <summary>
        /// Starts at (-1, -1) so the first Update always counts as a new position and draws.
        /// </summary>
        private IntVector2 _lastMousePixelPos;
        /// <summary>
        /// Kept as a mouse position rather than a pixel so the radius can be measured in screen
        /// units.
        /// </summary>
        private readonly Vector2 _startMousePos;

        public DrawCircleCommand(Color32 color, bool fill)
        {
            _color = color;
            _fill = fill;
            _lastMousePixelPos = new IntVector2(-1, -1);
            _startMousePos = CanvasPanel.MousePosAABB;
            _oldPixels = new Color32[Editor.Anim.Width * Editor.Anim.Height];
            Editor.CurrentLayerData.Pixels.CopyTo(_oldPixels, 0);
            CommandType = CommandType.DrawCircle;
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
            // Outline circles use the left button and filled ones the right, so only the release
            // of that same button ends the drag.
            if (!_fill && Input.GetMouseButtonUp((int)MouseButton.Left) || _fill && Input.GetMouseButtonUp((int)MouseButton.Right))
            {
                Finish();
                return;
            }
            // The center pixel is re-derived each frame from the stored press position.
            var startPixelPos = CanvasPanel.GetOutOfBoundsPixelPosForMousePos(_startMousePos);
            var mousePixelPos = CanvasPanel.GetOutOfBoundsPixelPosForMousePos(CanvasPanel.MousePosAABB);
            // The radius is the drag length divided by the on-screen pixel width, rounded: a
            // 47-unit drag with PixelSize.x 10 gives 4.7, so the radius is 5.
            var radius = Mathf.RoundToInt((CanvasPanel.MousePosAABB - _startMousePos).magnitude / CanvasPanel.PixelSize.x);

            // Redraws only when the mouse enters a different pixel, even though the radius is
            // recomputed every frame.
            if (!mousePixelPos.Equals(_lastMousePixelPos))
            {
                _lastMousePixelPos = mousePixelPos;
                RefreshCircle(startPixelPos.x, startPixelPos.y, radius);
            }
        }

        private void RefreshCircle(int centerX, int centerY, int radius)
        {
            // Restoring the snapshot first erases the previous preview; without it, every
            // intermediate radius would stay painted.
            _oldPixels.CopyTo(Editor.CurrentLayerData.Pixels, 0);
            Editor.CurrentLayerContentsChanged = true;
            Editor.CurrentFrameContentsChanged = true;

            var pixels = _fill ? GetCirclePixelsFilled(centerX, centerY, radius) : GetCirclePixels(centerX, centerY, radius);
            foreach (var pixel in pixels)
            {
                // Only the unmirrored point is checked against the canvas bounds here; mirrored
                // positions go straight to SetCurrentPixel.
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
                // With both X and Y on, the diagonal copies are drawn in addition to the separate
                // X and Y copies. The diamond pair works the same way, and all four flags together
                // also add GetAllMirroredPos.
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
        /// Midpoint circle walk over one octant from (radius, 0) until x &lt; y, emitting the eight
        /// symmetric points at each step. For radius 1 it emits (1, 0), sets y to 1 with error 3,
        /// emits (1, 1), then drops x to 0 and stops. Points repeat where octants meet, and radius
        /// 0 yields the center eight times.
        /// </summary>
        private List<IntVector2> GetCirclePixels(int x0, int y0, int radius)
        {
            var x = radius;
            var y = 0;
            var radiusError = 0;

            var results = new List<IntVector2>();

            while (x >= y)
            {
                results.Add(new IntVector2(x0 + x, y0 + y));
                results.Add(new IntVector2(x0 + y, y0 + x));
                results.Add(new IntVector2(x0 - y, y0 + x));
                results.Add(new IntVector2(x0 - x, y0 + y));
                results.Add(new IntVector2(x0 - x, y0 - y));
                results.Add(new IntVector2(x0 - y, y0 - x));
                results.Add(new IntVector2(x0 + y, y0 - x));
                results.Add(new IntVector2(x0 + x, y0 - y));

                // A positive error means the point has drifted outside the circle, so x steps
                // inward; otherwise y advances.
                if (radiusError > 0)
                {
                    x--;
                    radiusError -= 2 * x + 1;
                }
                if (radiusError <= 0)
                {
                    y++;
                    radiusError += 2 * y + 1;
                }
            }
            
            return results;
        }

        /// <summary>
        /// Fills the circle with horizontal spans, drawing four rows per step through the same
        /// symmetry. For radius 2, rows y0±2 span x0-1..x0+1, and rows y0±1 and y0 span x0-2..x0+2.
        /// The y0 row and some spans are added more than once.
        /// </summary>
        private List<IntVector2> GetCirclePixelsFilled(int x0, int y0, int radius)
        {
            var results = new List<IntVector2>();

            var x = radius;
            var y = 0;
            // radius << 1 doubles the radius, so xChange starts at 1 - 2r, which is -3 for radius
            // 2.
            var xChange = 1 - (radius << 1);
            var yChange = 0;
            var radiusError = 0;

            while (x >= y)
            {
                for (var i = x0 - x; i <= x0 + x; i++)
                {
                    results.Add(new IntVector2(i, y0 + y));
                    results.Add(new IntVector2(i, y0 - y));
                }
                for (var i = x0 - y; i <= x0 + y; i++)
                {
                    results.Add(new IntVector2(i, y0 + x));
                    results.Add(new IntVector2(i, y0 - x));
                }

                y++;
                radiusError += yChange;
                yChange += 2;
                // x steps inward once twice the error plus xChange turns positive; for radius 2
                // this first happens at y = 2, where 2 * 2 - 3 = 1.
                if (((radiusError << 1) + xChange) > 0)
                {
                    x--;
                    radiusError += xChange;
                    xChange += 2;
                }
            }

            return results;
        }

        /// <summary>
        /// Restores the pre-drag snapshot before the base cancellation so no part of the preview
        /// remains.
        /// </summary>
        public override void Cancel()
        {
            Undo();
            base.Cancel();
        }

        /// <summary>
        /// An interruption keeps the circle drawn so far instead of reverting it.
        /// </summary>
        public override void Interrupt()
        {
            Finish();
        }

        /// <summary>
        /// Copies the finished layer after the base Finish call; Redo depends on this copy.
        /// </summary>
        public override void Finish()
        {
            base.Finish();
            _newPixels = new Color32[Editor.Anim.Width * Editor.Anim.Height];
            Editor.CurrentLayerData.Pixels.CopyTo(_newPixels, 0);
        }

        public override void Undo()
        {
            _oldPixels.CopyTo(Editor.CurrentLayerData.Pixels, 0);
            Editor.CurrentLayerContentsChanged = true;
            Editor.CurrentFrameContentsChanged = true;
        }

        public override void Redo()
        {
            // Needs Finish to have run, since _newPixels is only allocated there.
            _newPixels.CopyTo(Editor.CurrentLayerData.Pixels, 0);
            Editor.CurrentLayerContentsChanged = true;
            Editor.CurrentFrameContentsChanged = true;
        }

        public override string ToString()
        {
            return "DrawCircleCommand: " + _color + ", fill: " + _fill;
        }
    }
}
