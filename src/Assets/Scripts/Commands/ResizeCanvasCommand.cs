/*
 * Resizes the canvas of every frame and layer while one of its corners is dragged with the right
 * mouse button, one column or row at a time. The constructor snapshots the size, window position,
 * scale, selection flag and every frame. Update turns accumulated mouse movement into AdjustWidth
 * and AdjustHeight calls, which rebuild each layer's pixels and assignment map, move the window
 * when a left or top corner is dragged, and tally the net change. Finish records the final state
 * for Redo, while Undo and Cancel put the snapshots back.
 */
using System.Collections.Generic;
using UnityEngine;

namespace ValbeVan
{
    public class ResizeCanvasCommand : Command
    {
        /// <summary>
        /// Must be constructed while the mouse is at the drag start, because that position seeds
        /// the delta tracking.
        /// </summary>
        public ResizeCanvasCommand( PanelCorner corner )
        {
            CommandType = ValbeVan.CommandType.ResizeColorPicker;

            _corner = corner;

            _lastMousePos = CanvasPanel.MousePosAABB;

            _oldNumRows = Editor.Anim.Height;
            _oldNumColumns = Editor.Anim.Width;

            _oldWindowRectPosX = CanvasPanel.WindowRect.x;
            _oldWindowRectPosY = CanvasPanel.WindowRect.y;

            _oldScale = CanvasPanel.Scale;

            _hadOldSelection = Editor.SelectionHandler.IsSelectionActive;

            // Save all frame data
            for (int i = 0; i < Editor.Anim.NumFrames; ++i)
            {
                // One snapshot per frame, indexed like Anim.Frames; Undo and Redo assume the frame
                // count does not change in between.
                _oldFrameDatas.Add( new FrameData( Editor.Anim.Frames[i] ) );
            }
        }

        // -------------------------------------------------------

        public CanvasPanel CanvasPanel
        {
            get { return Editor.CanvasPanel; }
        }

        public PixelAssignmentHandler PixelAssignmentHandler
        {
            get { return Editor.PixelAssignmentHandler; }
        }


        /// <summary>
        /// Marks the panel as being resized and drops the selection; Undo later reactivates the
        /// selection flag but does not restore its rects.
        /// </summary>
        public override void Begin()
        {
            CanvasPanel.IsBeingResized = true;
            Editor.SelectionHandler.IsSelectionActive = false;
            Editor.SelectionHandler.SelectionRects.Clear();
        }


        /// <summary>
        /// Each frame adds the mouse movement since the previous frame to _currMouseDelta. Once
        /// either axis reaches one on-screen canvas pixel, one column or row is added or removed.
        /// Releasing the right button ends the command, and it cancels when the net change is zero.
        /// </summary>
        public override void Update( float dt )
        {
            if (Input.GetMouseButtonUp( (int)MouseButton.Right ))
            {
                // A drag that grew and then shrank back to the starting size also counts as no
                // change.
                if (_resizeAmount.x == 0 && _resizeAmount.y == 0)
                {
                    Cancel();
                }
                else
                {
                    Finish();
                }
            }
            else
            {
                var pos = CanvasPanel.MousePosAABB;

                _currMouseDelta += ( pos - _lastMousePos );
                var reqDeltaX = CanvasPanel.PixelSize.x;
                var reqDeltaY = CanvasPanel.PixelSize.y;
                // Handles at most one column per frame; a larger delta is worked off over the
                // following frames, since AdjustWidth removes only one pixel's worth.
                if (Mathf.Abs( _currMouseDelta.x ) >= reqDeltaX)
                {
                    var diff = 0;
                    // Expand
                    if (CanvasPanel.IsRightCorner( _corner ) && _currMouseDelta.x > 0 ||
                        CanvasPanel.IsLeftCorner( _corner ) && _currMouseDelta.x < 0)
                    {
                        diff = 1;
                    }
                    // Shrink
                    else
                    {
                        diff = -1;
                    }
                    // For a left corner the right edge stays fixed, which changes how pixels are
                    // shifted and moves the window.
                    AdjustWidth( diff, CanvasPanel.IsLeftCorner( _corner ), reqDeltaX );
                }
                if (Mathf.Abs( _currMouseDelta.y ) >= reqDeltaY)
                {
                    var diff = 0;
                    // Expand
                    if (CanvasPanel.IsBottomCorner( _corner ) && _currMouseDelta.y > 0 ||
                        CanvasPanel.IsTopCorner( _corner ) && _currMouseDelta.y < 0)
                    {
                        diff = 1;
                    }
                    // Shrink
                    else
                    {
                        diff = -1;
                    }
                    AdjustHeight( diff, CanvasPanel.IsTopCorner( _corner ), reqDeltaY );
                }

                _lastMousePos = CanvasPanel.MousePosAABB;
            }
        }


        /// <summary>
        /// Rebuilds every layer of every frame at the new width. Each kept pixel and its assignment
        /// are copied to their new index, and added columns are left clear. amount is clamped so
        /// the width stays between MIN_WIDTH and MAX_WIDTH; if nothing is left after clamping, the
        /// method returns without using up the mouse delta.
        /// </summary>
        public void AdjustWidth( int amount, bool fromLeft, float reqDelta )
        {
            if (amount == 0)
                return;

            // Clamp to sane range
            var newWidth = Editor.Anim.Width + amount;
            if (newWidth < CanvasPanel.MIN_WIDTH)
            {
                amount = CanvasPanel.MIN_WIDTH - Editor.Anim.Width;
                newWidth = CanvasPanel.MIN_WIDTH;
            }
            else if (newWidth > CanvasPanel.MAX_WIDTH)
            {
                amount = CanvasPanel.MAX_WIDTH - Editor.Anim.Width;
                newWidth = CanvasPanel.MAX_WIDTH;
            }
            if (amount == 0)
                return;

            var newHeight = Editor.Anim.Height;

            for (int i = 0; i < Editor.Anim.NumFrames; ++i)
            {
                for (int j = 0; j < Editor.Anim.NumLayers; ++j)
                {
                    var currPixels = new Color32[newWidth * newHeight];
                    var prevPixels = Editor.Anim.Frames[i].Layers[j].Pixels;
                    var pixelAssignments = new Dictionary<int, PixelAssignmentData>();

                    // Go through every pixel in the new Pixel[]
                    for (int k = 0; k < currPixels.Length; ++k)
                    {
                        // Row-major position in the new grid: with a new width of 5, k = 7 is (2,
                        // 1).
                        var pos = new IntVector2( k % newWidth, Mathf.FloorToInt( k / (float)newWidth ) );

                        // Expanding
                        if (amount > 0)
                        {
                            // Expanding right
                            if (!fromLeft)
                            {
                                // If pos is on the right edge
                                if (pos.x >= Editor.Anim.Width)
                                {
                                    currPixels[k] = Color.clear;
                                }
                                // Otherwise copy pixel from prevPixels
                                else
                                {
                                    // Kept columns stay at the same x, and each earlier row was
                                    // shorter by amount, so prevI = y * oldWidth + x. With old
                                    // width 4 and amount 1, k = 6 at (1, 1) reads old index 5.
                                    var prevI = k - pos.y * amount;
                                    currPixels[k] = prevPixels[prevI];

                                    PixelAssignmentData data;
                                    // Assignments are read through the handler while the layer
                                    // still holds its old data, which is why the new map is stored
                                    // only after the loop.
                                    if (PixelAssignmentHandler.GetAssignmentData( i, j, prevI, out data ))
                                    {
                                        pixelAssignments.Add( k, data );
                                    }
                                }
                            }

                            // Expanding left
                            else
                            {
                                // If pos is on the left edge
                                if (pos.x < amount)
                                {
                                    currPixels[k] = Color.clear;
                                }
                                // Copy from the middle
                                else
                                {
                                    // New columns take the x values below amount, so old x is x -
                                    // amount and prevI = y * oldWidth + x - amount. With old width
                                    // 4 and amount 1, k = 7 at (2, 1) reads old index 5.
                                    var prevI = k - (pos.y + 1) * amount;
                                    currPixels[k] = prevPixels[prevI];

                                    PixelAssignmentData data;
                                    if (PixelAssignmentHandler.GetAssignmentData( i, j, prevI, out data ))
                                    {
                                        pixelAssignments.Add( k, data );
                                    }
                                }
                            }
                        }

                        // Shrinking
                        else
                        {
                            // Shrinking right
                            if (!fromLeft)
                            {
                                // Shrinking from the right keeps the first columns of each row, so
                                // prevI = y * oldWidth + x, which is k plus y removed columns.
                                // With old width 5 shrinking by 1, k = 5 at (1, 1) reads 6.
                                var prevI = k + pos.y * Mathf.Abs( amount );
                                currPixels[k] = prevPixels[prevI];

                                PixelAssignmentData data;
                                if (PixelAssignmentHandler.GetAssignmentData( i, j, prevI, out data ))
                                {
                                    pixelAssignments.Add( k, data );
                                }
                            }

                            // Shrinking left
                            else
                            {
                                // Shrinking from the left drops the first columns instead, so the
                                // extra column in (y + 1) also skips the removed columns of the
                                // current row. With old width 5 shrinking by 1, k = 5 at (1, 1)
                                // reads 7.
                                var prevI = k + (pos.y + 1) * Mathf.Abs( amount );
                                currPixels[k] = prevPixels[prevI];

                                PixelAssignmentData data;
                                if (PixelAssignmentHandler.GetAssignmentData( i, j, prevI, out data ))
                                {
                                    pixelAssignments.Add( k, data );
                                }
                            }
                        }
                    }
                    // Pixels and assignments are replaced as a whole, one layer at a time, before
                    // Anim.Width is updated below.
                    Editor.Anim.Frames[i].Layers[j].Pixels = currPixels;
                    Editor.Anim.Frames[i].Layers[j].PixelAssignments = pixelAssignments;
                }
            }
            Editor.Anim.Width = newWidth;
            Editor.Anim.Height = newHeight;

            // Scale is recomputed from the window's unchanged height after the new size is stored.
            CanvasPanel.Scale = CanvasPanel.WindowRect.height / CanvasPanel.AspectRatio.y;

            Editor.RefreshAll = true;

            // Adjust position offset if it's necessary
            if (fromLeft)
            {
                // Growing from the left moves the window left by one canvas pixel and shrinking
                // moves it right, so the right edge keeps its place on screen.
                CanvasPanel.WindowRect.x += CanvasPanel.PixelSize.x * ( amount > 0 ? -1 : 1);
            }

            // Moves the delta one pixel's worth toward zero and keeps the remainder. For a right
            // corner with delta.x 12 and pixel size 10, expanding leaves 2; for a left corner with
            // -12, expanding leaves -2.
            _currMouseDelta = new Vector2( _currMouseDelta.x + reqDelta * (amount > 0 ? -1 : 1) * (fromLeft ? -1 : 1),
                _currMouseDelta.y );

            // Net columns added minus removed over the whole drag, checked on release.
            _resizeAmount.x += amount;
        }

        /// <summary>
        /// Height counterpart of AdjustWidth, with row 0 treated as the bottom. Expanding or
        /// shrinking from the bottom adds or removes the lowest rows and shifts the rest. The top
        /// case only touches rows at or past the old height, so kept pixels keep their indices.
        /// </summary>
        public void AdjustHeight( int amount, bool fromTop, float reqDelta )
        {
            if (amount == 0)
                return;

            // Clamp to sane range
            var newHeight = Editor.Anim.Height + amount;
            if (newHeight < CanvasPanel.MIN_HEIGHT)
            {
                amount = CanvasPanel.MIN_HEIGHT - Editor.Anim.Height;
                newHeight = CanvasPanel.MIN_HEIGHT;
            }
            else if (newHeight > CanvasPanel.MAX_HEIGHT)
            {
                amount = CanvasPanel.MAX_HEIGHT - Editor.Anim.Height;
                newHeight = CanvasPanel.MAX_HEIGHT;
            }
            if (amount == 0)
                return;

            var newWidth = Editor.Anim.Width;

            for (int i = 0; i < Editor.Anim.NumFrames; ++i)
            {
                for (int j = 0; j < Editor.Anim.NumLayers; ++j)
                {
                    var currPixels = new Color32[newWidth * newHeight];
                    var prevPixels = Editor.Anim.Frames[i].Layers[j].Pixels;
                    var pixelAssignments = new Dictionary<int, PixelAssignmentData>();

                    // Go through every pixel in the new Pixel[]
                    for (int k = 0; k < currPixels.Length; ++k)
                    {
                        var pos = new IntVector2( k % newWidth, Mathf.FloorToInt( k / (float)newWidth ) );

                        // Expanding
                        if (amount > 0)
                        {
                            // Expanding bottom
                            if (!fromTop)
                            {
                                // If pos is on the bottom edge
                                if (pos.y < amount)
                                {
                                    currPixels[k] = Color.clear;
                                }
                                // Otherwise copy pixel from prevPixels
                                else
                                {
                                    // Old rows move up by amount, so prevI is k minus amount whole
                                    // rows. With width 4 and amount 1, k = 5 at (1, 1) reads old
                                    // index 1.
                                    var prevI = k - Editor.Anim.Width * amount;
                                    currPixels[k] = prevPixels[prevI];

                                    PixelAssignmentData data;
                                    if (PixelAssignmentHandler.GetAssignmentData( i, j, prevI, out data ))
                                    {
                                        pixelAssignments.Add( k, data );
                                    }
                                }
                            }

                            // Expanding top
                            else
                            {
                                // If pos is on the top edge
                                if (pos.y >= Editor.Anim.Height)
                                {
                                    currPixels[k] = Color.clear;
                                }
                                // Copy from the middle
                                else
                                {
                                    // Rows below the old height keep their index, because the
                                    // width is unchanged.
                                    currPixels[k] = prevPixels[k];

                                    PixelAssignmentData data;
                                    if (PixelAssignmentHandler.GetAssignmentData( i, j, k, out data ))
                                    {
                                        pixelAssignments.Add( k, data );
                                    }
                                }
                            }
                        }

                        // Shrinking
                        else
                        {
                            // Shrinking bottom
                            if (!fromTop)
                            {
                                // Skips the removed lowest rows: with width 4 shrinking by 1, k =
                                // 0 reads old index 4.
                                var prevI = k + Editor.Anim.Width * Mathf.Abs( amount );
                                currPixels[k] = prevPixels[prevI];

                                PixelAssignmentData data;
                                if (PixelAssignmentHandler.GetAssignmentData( i, j, prevI, out data ))
                                {
                                    pixelAssignments.Add( k, data );
                                }
                            }

                            // Shrinking top
                            else
                            {
                                currPixels[k] = prevPixels[k];

                                PixelAssignmentData data;
                                if (PixelAssignmentHandler.GetAssignmentData( i, j, k, out data ))
                                {
                                    pixelAssignments.Add( k, data );
                                }
                            }
                        }
                    }
                    Editor.Anim.Frames[i].Layers[j].Pixels = currPixels;
                    Editor.Anim.Frames[i].Layers[j].PixelAssignments = pixelAssignments;
                }
            }
            Editor.Anim.Width = newWidth;
            Editor.Anim.Height = newHeight;

            // Scale follows the unchanged window width here.
            CanvasPanel.Scale = CanvasPanel.WindowRect.width / CanvasPanel.AspectRatio.x;

            Editor.RefreshAll = true;

            // Adjust position offset if it's necessary
            if (fromTop)
            {
                // Top-anchored steps move the window vertically by one canvas pixel, in opposite
                // directions for growing and shrinking.
                CanvasPanel.WindowRect.y += CanvasPanel.PixelSize.y * (amount > 0 ? -1 : 1);
            }

            // Same remainder rule as AdjustWidth, applied to y.
            _currMouseDelta = new Vector2( _currMouseDelta.x, _currMouseDelta.y+ reqDelta * (amount > 0 ? -1 : 1) * (fromTop ? -1 : 1) );

            _resizeAmount.y += amount;
        }


        /// <summary>
        /// Sets the current frames aside for Redo, then puts new FrameData objects built from the
        /// snapshots back into the animation.
        /// </summary>
        public override void Undo()
        {
            // Copy all frame data + pixels
            for (int i = 0; i < Editor.Anim.NumFrames; ++i)
            {
                _newFrameDatas.Add( Editor.Anim.Frames[i] );
            }
            for (int i = 0; i < Editor.Anim.NumFrames; ++i)
            {
                Editor.Anim.Frames[i] = new FrameData( _oldFrameDatas[i] );
            }

            Editor.Anim.Width = _oldNumColumns;
            Editor.Anim.Height = _oldNumRows;

            CanvasPanel.WindowRect.x = _oldWindowRectPosX;
            CanvasPanel.WindowRect.y = _oldWindowRectPosY;

            CanvasPanel.Scale = _oldScale;

            // Only the active flag comes back; the rects cleared in Begin are not restored.
            if (_hadOldSelection)
            {
                Editor.SelectionHandler.IsSelectionActive = true;
            }

            Editor.RefreshAll = true;
        }


        /// <summary>
        /// Takes its frames from the list Undo filled, so Undo must have run first; width, height,
        /// window position and scale come from Finish.
        /// </summary>
        public override void Redo()
        {           
            for (int i = 0; i < Editor.Anim.NumFrames; ++i)
            {
                Editor.Anim.Frames[i] = new FrameData( _newFrameDatas[i] );
            }

            Editor.Anim.Width = _newNumColumns;
            Editor.Anim.Height = _newNumRows;

            CanvasPanel.WindowRect.x = _newWindowRectPosX;
            CanvasPanel.WindowRect.y = _newWindowRectPosY;

            CanvasPanel.Scale = _newScale;

            Editor.SelectionHandler.IsSelectionActive = false;
            Editor.SelectionHandler.SelectionRects.Clear();

            Editor.RefreshAll = true;
        }


        /// <summary>
        /// Restores the snapshots, then clears the resizing flag that Begin set.
        /// </summary>
        public override void Cancel()
        {
            Undo();
            CanvasPanel.IsBeingResized = false;
            base.Cancel();
        }


        /// <summary>
        /// An interruption keeps the resize made so far.
        /// </summary>
        public override void Interrupt()
        {
            Finish();
        }


        /// <summary>
        /// Records the final size, window position and scale for Redo; frames are not copied here,
        /// because Undo captures them.
        /// </summary>
        public override void Finish()
        {
            CanvasPanel.IsBeingResized = false;

            _newNumColumns = Editor.Anim.Width;
            _newNumRows = Editor.Anim.Height;

            _newWindowRectPosX = CanvasPanel.WindowRect.x;
            _newWindowRectPosY = CanvasPanel.WindowRect.y;

            _newScale = CanvasPanel.Scale;

            Editor.RefreshAll = true;

            base.Finish();
        }



        // ------------------------------------------------------------------------
        #region Interface Implementations
        // ------------------------------------------------------------------------

        public override string ToString()
        {
            return "ResizeCanvasPanelCommand";
        }

        #endregion Interface Implementations

        // ------------------------------------------------------------------------
        #region Private Members
        // ------------------------------------------------------------------------

        private readonly PanelCorner _corner;

        /// <summary>
        /// Cursor position at the previous Update.
        /// </summary>
        private Vector2 _lastMousePos;
        /// <summary>
        /// Movement not yet turned into a column or row step.
        /// </summary>
        private Vector2 _currMouseDelta;

        /// <summary>
        /// Net columns (x) and rows (y) changed during the drag; when both are zero on release,
        /// Update cancels.
        /// </summary>
        private IntVector2 _resizeAmount = new IntVector2( 0, 0 );

        /// <summary>
        /// Pre-drag size, window position, scale and selection flag, restored by Undo.
        /// </summary>
        private readonly int _oldNumRows;
        private readonly int _oldNumColumns;
        private readonly float _oldWindowRectPosX;
        private readonly float _oldWindowRectPosY;
        private readonly float _oldScale;
        private readonly bool _hadOldSelection;

        /// <summary>
        /// Post-drag values captured by Finish for Redo.
        /// </summary>
        private int _newNumRows;
        private int _newNumColumns;
        private float _newWindowRectPosX;
        private float _newWindowRectPosY;
        private float _newScale;

        /// <summary>
        /// _oldFrameDatas is filled once, in the constructor; _newFrameDatas is filled by Undo with
        /// the frames it replaces.
        /// </summary>
        private readonly List<FrameData> _oldFrameDatas = new List<FrameData>();
        private readonly List<FrameData> _newFrameDatas = new List<FrameData>();

        #endregion Private Members
    }
}
