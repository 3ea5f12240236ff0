/*
 * Pastes copied pixel blocks onto the current layer as a preview that the left mouse can drag,
 * then commits the result as an undoable step. The constructor copies the incoming pixels and
 * assignment map and snapshots the layer and selection. Begin expands each pasted rect into one
 * entry per active mirroring mode, and Refresh repaints the snapshot plus every entry at the
 * current drag offset. Update turns mouse input into drag offsets or into Finish, which snapshots
 * the result and clips the selection to the canvas. Undo and Redo swap between the two snapshots,
 * and Cancel undoes and then deselects.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace ValbeVan
{
    public class PastePixelsCommand : Command
    {
        /// <summary>
        /// Expects pixels to hold one row-major array per rect, in the same order as rects, because
        /// Begin pairs them by index and Refresh reads each array using its rect's width.
        /// </summary>
        public PastePixelsCommand( List<IntRect> rects, List<Color32[]> pixels,
            Dictionary<int, int> relativePixelAssignments, bool pasteAssignments )
        {
            // The selection is replaced before it is saved further down, so _oldSelectionRects
            // ends up holding these paste rects in the same order as pixels; Refresh relies on
            // that pairing to find each array's size.
            this.SelectionHandler.SelectionRects = rects;
            _lastMousePixelPos = new IntVector2( -1, -1 );

            // Copy pixels
            _pastedPixels = new List<Color32[]>();
            // Running offset of each array within the whole copy. For arrays of 4 and 6 pixels the
            // starts are 0 and 4, so pixel 2 of the second array is looked up in the assignments
            // as 6.
            var copyStart = 0;
            foreach (var rectPixels in pixels)
            {
                // Each array is copied so that later changes to the caller's arrays do not reach
                // the preview; the new array also serves as a distinct reference key in
                // _copyStarts.
                var pixelsCopy = new Color32[rectPixels.Length];
                rectPixels.CopyTo( pixelsCopy, 0 );
                _pastedPixels.Add( pixelsCopy );
                _copyStarts.Add( pixelsCopy, copyStart );
                copyStart += pixelsCopy.Length;
            }
            // Copy assignments
            _pixelAssignments = new Dictionary<int,int>(relativePixelAssignments);
            _pasteAssignments = pasteAssignments;


            // Save all currLayerData.Pixels
            _oldPixels = new Color32[Editor.Anim.Width * Editor.Anim.Height];
            Editor.CurrentLayerData.Pixels.CopyTo( _oldPixels, 0 );
            // Save all currLayerData.PixelAssignments
            _oldPixelAssignments = new Dictionary<int, PixelAssignmentData>( Editor.CurrentLayerData.PixelAssignments );

            // Save selection
            _hadOldSelection = Editor.SelectionHandler.IsSelectionActive;
            _oldSelectionRects = new List<IntRect>();
            _oldSelectionRects.AddRange( Editor.SelectionHandler.SelectionRects );

            CommandType = CommandType.PastePixels;
        }


        public CanvasPanel CanvasPanel
        {
            get { return Editor.CanvasPanel; }
        }

        public SelectionHandler SelectionHandler
        {
            get { return Editor.SelectionHandler; }
        }

        public List<IntRect> SelectionRects
        {
            get { return Editor.SelectionHandler.SelectionRects; }
        }


        /// <summary>
        /// Builds _rectDatas once. For each selection rect it adds an unmirrored entry plus one
        /// entry per rect returned by each active mirroring mode, and all of them share the same
        /// pixel array. pixelFunc maps a position in the copied block to a position inside the
        /// target rect, and moveFunc maps the drag offset so that mirrored copies move the mirrored
        /// way.
        /// </summary>
        public override void Begin()
        {
            // Generate the paste rects
            for (int i = 0; i < SelectionRects.Count; ++i)
            {
                var rect = SelectionRects[i];
                var pixels = _pastedPixels[i];
                // Identity entry: pixel (x, y) lands at (x, y) in the rect and follows the drag
                // unchanged.
                _rectDatas.Add( new PasteRectData( (v, vr) => new IntVector2( v.x, v.y ),
                    v => new IntVector2( v.x, v.y ),
                    rect,
                    pixels ) );

                if (Editor.MirroringHandler.MirrorX)
                {
                    var mirroredRects = Editor.MirroringHandler.GetHorizontallyMirroredIntRect( rect );
                    foreach (var mr in mirroredRects)
                    {
                        // Horizontal mirror flips x within the mirrored rect. In a rect 5 wide, x
                        // = 0 lands at 4, and a drag of +2 in x moves this copy by -2.
                        _rectDatas.Add( new PasteRectData( (v, vr) => new IntVector2( vr.width - 1 - v.x, v.y ),
                            v => new IntVector2( -v.x, v.y ),
                            mr,
                            pixels ) );
                    }
                }

                if (Editor.MirroringHandler.MirrorY)
                {
                    var mirroredRects = Editor.MirroringHandler.GetVerticallyMirroredIntRect( rect );
                    foreach (var mr in mirroredRects)
                    {
                        // Vertical mirror flips y the same way. In a rect 3 high, y = 0 lands at
                        // 2, and the drag in y is negated.
                        _rectDatas.Add( new PasteRectData( (v, vr) => new IntVector2( v.x, vr.height - 1 - v.y ),
                            v => new IntVector2( v.x, -v.y ),
                            mr,
                            pixels ) );
                    }
                }

                if (Editor.MirroringHandler.MirrorX && Editor.MirroringHandler.MirrorY)
                {
                    var mirroredRects = Editor.MirroringHandler.GetBothMirroredIntRect( rect );
                    foreach (var mr in mirroredRects)
                    {
                        // Both axes are flipped, so the copy is turned half a turn and the whole
                        // drag is negated.
                        _rectDatas.Add( new PasteRectData( (v, vr) => new IntVector2( vr.width - 1 - v.x, vr.height - 1 - v.y ),
                            v => new IntVector2( -v.x, -v.y ),
                            mr,
                            pixels ) );
                    }
                }

                if (Editor.MirroringHandler.MirrorDiamondX)
                {
                    var mirroredRects = Editor.MirroringHandler.GetHorizontallyMirroredIntRectDiamond( rect );
                    foreach (var mr in mirroredRects)
                    {
                        // Diamond modes swap x and y, which reflects across a diagonal; here both
                        // are also flipped. In a 4 by 4 rect, copied pixel (0, 1) lands at (2, 3),
                        // and a drag of (1, 0) becomes (0, -1).
                        _rectDatas.Add( new PasteRectData( (v, vr) => new IntVector2( vr.width - 1 - v.y, vr.height - 1 - v.x ),
                            v => new IntVector2( -v.y, -v.x ),
                            mr,
                            pixels ) );
                    }
                }

                if (Editor.MirroringHandler.MirrorDiamondY)
                {
                    var mirroredRects = Editor.MirroringHandler.GetVerticallyMirroredIntRectDiamond( rect );
                    foreach (var mr in mirroredRects)
                    {
                        // Plain swap: pixel (x, y) goes to (y, x), and the drag is swapped the
                        // same way.
                        _rectDatas.Add( new PasteRectData( (v, vr) => new IntVector2( v.y, v.x ),
                            v => new IntVector2( v.y, v.x ),
                            mr,
                            pixels ) );
                    }
                }

                if (Editor.MirroringHandler.MirrorDiamondX && Editor.MirroringHandler.MirrorDiamondY)
                {
                    var mirroredRects = Editor.MirroringHandler.GetBothMirroredIntRectDiamond( rect );
                    foreach (var mr in mirroredRects)
                    {
                        _rectDatas.Add( new PasteRectData( (v, vr) => new IntVector2( vr.width - 1 - v.x, vr.height - 1 - v.y ),
                            v => new IntVector2( -v.x, -v.y ),
                            mr,
                            pixels ) );
                    }
                }

                // AllMirror adds two quarter-turn copies. In a 4 by 4 rect, the first puts pixel
                // (1, 0) at (3, 1) and the second puts it at (0, 2).
                if (Editor.MirroringHandler.AllMirror)
                {
                    var mirroredRects1 = Editor.MirroringHandler.GetAllMirroredIntRect1( rect );
                    foreach (var mr in mirroredRects1)
                    {
                        _rectDatas.Add( new PasteRectData( (v, vr) => new IntVector2( vr.width - 1 - v.y, v.x ),
                            v => new IntVector2( -v.y, v.x ),
                            mr,
                            pixels ) );
                    }

                    var mirroredRects2 = Editor.MirroringHandler.GetAllMirroredIntRect2( rect );
                    foreach (var mr in mirroredRects2)
                    {
                        _rectDatas.Add( new PasteRectData( (v, vr) => new IntVector2( v.y, vr.height - 1 - v.x ),
                            v => new IntVector2( v.y, -v.x ),
                            mr,
                            pixels ) );
                    }
                }
            }
            // The paste rects become the active selection, so Update's containment test sees them.
            SelectionHandler.IsSelectionActive = true;

            // Paints the first preview while _currMoveAmount still has its default value.
            Refresh();
        }


        /// <summary>
        /// Handles one frame of input. A left press inside the selection records the drag origin, a
        /// press on the canvas outside it commits the paste and deselects, and a press that maps to
        /// no canvas pixel is ignored. Holding the button moves the preview, and releasing it
        /// commits.
        /// </summary>
        public override void Update( float dt )
        {
            if (Input.GetMouseButtonDown( (int) MouseButton.Left ))
            {
                int mouseX, mouseY;
                if (CanvasPanel.GetPixelPosForMousePos( CanvasPanel.MousePosAABB, out mouseX, out mouseY ))
                {
                    // If the start pos is inside the selection we're about to paste into, start drag operation
                    if (Editor.SelectionHandler.DoesSelectionContainPos( new IntVector2(mouseX, mouseY )))
                    {
                        // The out-of-bounds variant returns a position even off the canvas, so
                        // drag offsets keep counting there.
                        _startPixelPos = CanvasPanel.GetOutOfBoundsPixelPosForMousePos( CanvasPanel.MousePosAABB );
                    }
                    else
                    {
                        Finish();
                        Editor.CommandHandler.BeginCommand( new DeselectAllPixelsCommand() );
                    }
                }
            }

            else if (Input.GetMouseButtonUp( (int) MouseButton.Left ))
            {
                // A release where the last dragged position equals the origin is treated as a
                // click: the paste is committed and the selection dropped. After a real drag only
                // Finish runs, which keeps the moved selection.
                if (_lastMousePixelPos.Equals( _startPixelPos ))
                {
                    Finish();
                    Editor.CommandHandler.BeginCommand( new DeselectAllPixelsCommand() );
                }
                else
                {
                    Finish();
                }
            }

            else if (Input.GetMouseButton( (int) MouseButton.Left ))
            {
                // The offset is measured from the press point and is not summed per frame. A
                // cursor at (7, 4) after a press at (4, 5) gives (3, -1).
                var currMousePixelPos = CanvasPanel.GetOutOfBoundsPixelPosForMousePos( CanvasPanel.MousePosAABB );
                // If the dragged mouse pixel pos has changed
                if (!currMousePixelPos.Equals( _lastMousePixelPos ))
                {
                    _lastMousePixelPos = currMousePixelPos;
                    _currMoveAmount = new IntVector2( currMousePixelPos.x - _startPixelPos.x,
                        currMousePixelPos.y - _startPixelPos.y );
                    Refresh();
                }
            }
        }


        /// <summary>
        /// Rebuilds the preview from scratch. It restores the pre-paste pixels and assignments,
        /// draws every rect entry at the current offset, and shifts the selection by that offset.
        /// Drawing onto the snapshot each time is what erases the preview from its previous
        /// position.
        /// </summary>
        private void Refresh()
        {
            // Reset all pixels to states before pasting
            for (int i = 0; i < Editor.CurrentLayerData.Pixels.Length; ++i)
            {
                Editor.CurrentLayerData.Pixels[i] = _oldPixels[i];
            }
            // Assignments are rebuilt through AssignPixel from the saved map, using each saved
            // entry's pixel data index.
            Editor.CurrentLayerData.PixelAssignments.Clear();
            foreach (var kvp in _oldPixelAssignments)
            {
                Editor.PixelAssignmentHandler.AssignPixel( Editor.CurrentFrameNum, Editor.CurrentLayerNum,
                    kvp.Key, kvp.Value.pixelDataIndex );
            }

            foreach (var pr in _rectDatas)
            {
                var pixelFunc = pr.pixelFunc;
                var moveFunc = pr.moveFunc;
                var rect = pr.rect;
                var pixels = pr.pixels;
                var copyStart = _copyStarts[pixels];
                // The pixels keep the size of the copied rect, which a diagonal mirror's rect swaps
                var copyRect = _oldSelectionRects[_pastedPixels.IndexOf( pixels )];

                for (int x = 0; x < copyRect.width; ++x)
                {
                    for (int y = 0; y < copyRect.height; ++y)
                    {
                        // Row-major index into the copied block, the same formula as
                        // GetIndexForSelectionRectPixelPos: in a block 4 wide, (1, 2) is 9.
                        var pastedPixelIndex = y * copyRect.width + x;
                        // Don't paint alpha 0 pixels
                        // This is really important, because dragging causes PasteRectData positions to go out of bounds often,
                        // causing incorrect alias memory modifications
                        if (pixels[pastedPixelIndex].a <= 0)
                            continue;

                        // The moved rect depends only on the offset, so it is the same for every
                        // pixel of this entry.
                        var moveAmount = moveFunc.Invoke( _currMoveAmount );
                        var newRect = new IntRect( rect.xMin + moveAmount.x, rect.yMin + moveAmount.y,
                            rect.width, rect.height );

                        var selectionRectPixelPos = pixelFunc.Invoke( new IntVector2(x, y), newRect );
                        var canvasPixelPos = GetCanvasPixelPosForRectPixelPos( selectionRectPixelPos.x, selectionRectPixelPos.y,
                            newRect );

                        // Pixels mapped off the canvas are skipped, and the snapshot still holds
                        // the layer underneath them for the next refresh.
                        if (CanvasPanel.IsPixelPosInBounds( canvasPixelPos ))
                        {
                            int canvasPixelIndex = CanvasPanel.GetGridIndexForPixelPos( canvasPixelPos );
                            Editor.CurrentLayerData.Pixels[canvasPixelIndex] = pixels[pastedPixelIndex];

                            // Paint the copied assignment pixel data
                            if (_pasteAssignments && _pixelAssignments.ContainsKey( copyStart + pastedPixelIndex ))
                            {
                                Editor.PixelAssignmentHandler.AssignPixel( Editor.CurrentFrameNum, Editor.CurrentLayerNum,
                                    canvasPixelIndex, _pixelAssignments[copyStart + pastedPixelIndex] );
                            }
                        }
                    }
                }
            }

            // Adjust selection rects as well
            var movedOldSelection = new List<IntRect>();
            // The selection is rebuilt from the paste rects plus the offset each time, so repeated
            // refreshes never add up the move.
            foreach (var r in _oldSelectionRects)
            {
                movedOldSelection.Add( r + _currMoveAmount );
            }
            SelectionHandler.SelectionRects = movedOldSelection;

            Editor.CurrentLayerContentsChanged = true;
            Editor.CurrentFrameContentsChanged = true;
        }


        /// <summary>
        /// Commits the preview as it stands. It stores the layer for Redo, then clips each
        /// selection rect to the canvas. On a canvas 16 wide, a rect with xMin -3 and xMax 5 is cut
        /// to start at 0 with width 6, and a rect that does not overlap the canvas is dropped.
        /// </summary>
        public override void Finish()
        {
            // Save all currLayerData.Pixels
            _newPixels = new Color32[Editor.Anim.Width * Editor.Anim.Height];
            Editor.CurrentLayerData.Pixels.CopyTo( _newPixels, 0 );
            // Save all currLayerData.PixelAssignments
            _newPixelAssignments = new Dictionary<int, PixelAssignmentData>( Editor.CurrentLayerData.PixelAssignments );

            // Cut selection rect to not span off of canvas
            var clippedRects = new List<IntRect>();
            var canvasRect = new IntRect(IntVector2.Zero, new IntVector2( Editor.Anim.Width, Editor.Anim.Height ));
            foreach (var r in SelectionRects)
            {
                // Skip if this rect isn't in bounds
                if (!r.Overlaps( canvasRect ))
                    continue;

                var minX = Mathf.Max( r.xMin, 0 );
                var minY = Mathf.Max( r.yMin, 0 );
                var maxX = Mathf.Min( r.xMax, Editor.Anim.Width - 1 );
                var maxY = Mathf.Min( r.yMax, Editor.Anim.Height - 1 );
                clippedRects.Add( new IntRect( minX, minY, maxX - minX + 1, maxY - minY + 1 ) );
            }
            SelectionHandler.SelectionRects = clippedRects;
            _newSelectionRects = new List<IntRect>( clippedRects );

            base.Finish();
        }


        /// <summary>
        /// Restores the layer snapshot taken in the constructor. The assignment map is copied into
        /// a new dictionary so that later edits to the layer leave the snapshot unchanged.
        /// </summary>
        public override void Undo()
        {
            _oldPixels.CopyTo( Editor.CurrentLayerData.Pixels, 0 );

            Editor.CurrentLayerData.PixelAssignments = new Dictionary<int, PixelAssignmentData>( _oldPixelAssignments );

            if (_hadOldSelection)
            {
                SelectionHandler.IsSelectionActive = true;
                SelectionHandler.SelectionRects = new List<IntRect>( _oldSelectionRects );
            }
            else
            {
                SelectionHandler.IsSelectionActive = false;
                SelectionHandler.SelectionRects.Clear();
            }

            Editor.CurrentLayerContentsChanged = true;
            Editor.CurrentFrameContentsChanged = true;
        }


        /// <summary>
        /// Requires Finish to have run, since Finish is what fills _newPixels. The selection is
        /// always switched on here, using a copy of the clipped rects.
        /// </summary>
        public override void Redo()
        {
            _newPixels.CopyTo( Editor.CurrentLayerData.Pixels, 0 );

            SelectionHandler.IsSelectionActive = true;
            SelectionHandler.SelectionRects = new List<IntRect>( _newSelectionRects );

            Editor.CurrentLayerData.PixelAssignments = new Dictionary<int, PixelAssignmentData>( _newPixelAssignments );

            Editor.CurrentLayerContentsChanged = true;
            Editor.CurrentFrameContentsChanged = true;
        }


        /// <summary>
        /// Discards the paste: Undo restores the layer before base.Cancel, and a deselect command
        /// is started afterwards.
        /// </summary>
        public override void Cancel()
        {
            Undo();
            base.Cancel();
            Editor.CommandHandler.BeginCommand( new DeselectAllPixelsCommand() );
        }
        /// <summary>
        /// An interrupted paste is committed where it stands, not discarded.
        /// </summary>
        public override void Interrupt()
        {
            Finish();
        }

        private int GetIndexForSelectionRectPixelPos( int x, int y, IntRect rect )
        {
            return y * rect.width + x;
        }

        /// <summary>
        /// Inverse of the row-major index: in a rect 4 wide, index 9 gives (1, 2).
        /// </summary>
        private IntVector2 GetSelectionRectPixelPosForIndex( int index, IntRect rect )
        {
            return new IntVector2( index % rect.width, Mathf.FloorToInt( index / (float)rect.width ) );
        }

        private IntVector2 GetCanvasPixelPosForSelectionRectPixelPos( int x, int y, IntRect rect )
        {
            return rect.XMinYMin + new IntVector2( x, y );
        }

        /// <summary>
        /// Offsets a rect-local position by the rect's minimum corner: (2, 1) in a rect at (10, 5)
        /// is canvas pixel (12, 6).
        /// </summary>
        private IntVector2 GetCanvasPixelPosForRectPixelPos( int x, int y, IntRect rect )
        {
            return rect.XMinYMin + new IntVector2( x, y );
        }

        // ------------------------------------------------------------------------
        #region Interface Implementations
        // ------------------------------------------------------------------------

        public override string ToString()
        {
            return "PastePixelsCommand";
        }

        #endregion Interface Implementations

        // ------------------------------------------------------------------------
        #region Private Members
        // ------------------------------------------------------------------------

        // Original pixels
        private readonly List<Color32[]> _pastedPixels;
        // Relative positions of paired pixel assignments
        private readonly Dictionary<int, int> _pixelAssignments;
        // Where each rect's pixels begin in the whole copy, which keys the assignments
        private readonly Dictionary<Color32[], int> _copyStarts = new Dictionary<Color32[], int>();

        // Complete list of rects to paste, generated from Mirroring settings
        private readonly List<PasteRectData> _rectDatas = new List<PasteRectData>();

        // Before doing anything
        private readonly Color32[] _oldPixels;
        /// <summary>
        /// Layer assignments before the paste, keyed by canvas index. Refresh replays them, and
        /// Undo restores a copy.
        /// </summary>
        private readonly Dictionary<int, PixelAssignmentData> _oldPixelAssignments;

        // Selection from before
        private readonly bool _hadOldSelection;
        // Data from before a Finish()
        private readonly List<IntRect> _oldSelectionRects;

        // After Finish(), so after moving preview
        private List<IntRect> _newSelectionRects;
        /// <summary>
        /// Layer pixels and assignments as Finish found them, restored by Redo; both stay null
        /// until Finish runs.
        /// </summary>
        private Color32[] _newPixels;
        private Dictionary<int, PixelAssignmentData> _newPixelAssignments;

        /// <summary>
        /// Canvas pixel under the press that started the drag; it may lie off the canvas.
        /// </summary>
        private IntVector2 _startPixelPos;
        /// <summary>
        /// Starts at (-1, -1) and is compared with the origin on release to tell a click from a
        /// drag.
        /// </summary>
        private IntVector2 _lastMousePixelPos;


        /// <summary>
        /// Offset of the preview from where it was pasted, which is the cursor minus the drag
        /// origin. Refresh applies it to every entry through that entry's moveFunc.
        /// </summary>
        private IntVector2 _currMoveAmount;

        // Do we support pasting pixel assignments at the same time as pixel colors?
        // If we paste without pixel assignments:
        //      - Keep old pixel assignments
        private readonly bool _pasteAssignments;

        #endregion Private Members
    }
}
