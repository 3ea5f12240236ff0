/*
 * Removes every visible pixel inside the current selection from the current layer in one undoable
 * step, along with any mirror copies of the selection rectangles that the active mirroring modes
 * produce. Begin first expands the selection rectangles. It then clears each non-transparent
 * pixel, recording its color and any pixel-data assignment in two dictionaries keyed by grid
 * index. Finally it either finishes or, when nothing was cleared, cancels. Undo and Redo replay
 * only those dictionaries against the frame and layer that are current when they run.
 */
using System.Collections.Generic;
using UnityEngine;

namespace ValbeVan
{
    public class DeleteSelectedPixelsCommand : Command
    {
        /// <summary>
        /// Selection rectangles plus their mirrored copies, rebuilt on each Begin and used only for
        /// the pixel walk that follows.
        /// </summary>
        private List<IntRect> _rects;
        /// <summary>
        /// Original color of each cleared pixel, keyed by grid index; Undo writes these colors back
        /// and Redo clears exactly these keys.
        /// </summary>
        private readonly Dictionary<int, Color32> _deletedPixels = new Dictionary<int, Color32>();
        /// <summary>
        /// Assigned data index per cleared pixel, stored only for pixels whose lookup returned
        /// something other than -1.
        /// </summary>
        private readonly Dictionary<int, int> _oldAssignments = new Dictionary<int, int>();

        public DeleteSelectedPixelsCommand()
        {
            CommandType = CommandType.DeleteSelectedPixels;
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

        public override void Begin()
        {
            _rects = new List<IntRect>();

            foreach (var rect in SelectionRects)
            {
                _rects.Add(rect);
                // X and Y mirroring each add their own copies, and with both on the diagonal
                // copies are added too, so one selection rect can yield several, possibly
                // overlapping, entries.
                if (Editor.MirroringHandler.MirrorX)
                {
                    foreach (var r in Editor.MirroringHandler.GetHorizontallyMirroredIntRect(rect))
                    {
                        _rects.Add(r);
                    }
                }
                if (Editor.MirroringHandler.MirrorY)
                {
                    foreach (var r in Editor.MirroringHandler.GetVerticallyMirroredIntRect(rect))
                    {
                        _rects.Add(r);
                    }
                }
                if (Editor.MirroringHandler.MirrorX &&
                    Editor.MirroringHandler.MirrorY)
                {
                    foreach (var r in Editor.MirroringHandler.GetBothMirroredIntRect(rect))
                    {
                        _rects.Add(r);
                    }
                }
                // Diamond mirroring follows the same pattern as X and Y above, and AllMirror adds
                // two further sets of copies on top.
                if (Editor.MirroringHandler.MirrorDiamondX)
                {
                    foreach (var r in Editor.MirroringHandler.GetHorizontallyMirroredIntRectDiamond(rect))
                    {
                        _rects.Add(r);
                    }
                }
                if (Editor.MirroringHandler.MirrorDiamondY)
                {
                    foreach (var r in Editor.MirroringHandler.GetVerticallyMirroredIntRectDiamond(rect))
                    {
                        _rects.Add(r);
                    }
                }
                if (Editor.MirroringHandler.MirrorDiamondX &&
                    Editor.MirroringHandler.MirrorDiamondY)
                {
                    foreach (var r in Editor.MirroringHandler.GetBothMirroredIntRectDiamond(rect))
                    {
                        _rects.Add(r);
                    }
                }
                if (Editor.MirroringHandler.AllMirror)
                {
                    foreach (var r in Editor.MirroringHandler.GetAllMirroredIntRect1(rect))
                    {
                        _rects.Add(r);
                    }
                    foreach (var r in Editor.MirroringHandler.GetAllMirroredIntRect2(rect))
                    {
                        _rects.Add(r);
                    }
                }
            }

            foreach (var rect in _rects)
            {
                for (var x = 0; x < rect.width; x++)
                {
                    for (var y = 0; y < rect.height; y++)
                    {
                        var gridIndex = CanvasPanel.GetGridIndexForPixelPos(GetCanvasPixelPosForSelectionRectPixelPos(x, y, rect));
                        // Overlapping rects revisit grid indices; ContainsKey skips them so
                        // Dictionary.Add never meets a duplicate key. The length test skips
                        // indices past the layer array, and pixels with alpha 0 are not recorded
                        // since clearing them changes nothing.
                        if (_deletedPixels.ContainsKey(gridIndex) || (gridIndex >= Editor.CurrentLayerData.Pixels.Length) ||
                            Editor.CurrentLayerData.Pixels[gridIndex].a == 0) continue;
                        // The color is saved before the pixel is overwritten so Undo has the
                        // original value.
                        _deletedPixels.Add(gridIndex, Editor.CurrentLayerData.Pixels[gridIndex]);
                        Editor.CurrentLayerData.Pixels[gridIndex] = Color.clear;
                        // asignación
                        var assignedDataIndex = Editor.PixelAssignmentHandler.GetAssignedDataIndex(Editor.CurrentFrameNum, Editor.CurrentLayerNum, gridIndex);
                        // -1 means the pixel has no assignment; only real assignments are saved
                        // and removed, so Undo reassigns just those.
                        if (assignedDataIndex != -1)
                        {
                            _oldAssignments.Add(gridIndex, assignedDataIndex);
                            Editor.PixelAssignmentHandler.UnassignPixel(Editor.CurrentFrameNum, Editor.CurrentLayerNum, gridIndex);
                        }
                    }
                }
            }

            // When no visible pixel was found, Cancel runs instead of Finish, which also begins a
            // DeselectAllPixelsCommand.
            if (_deletedPixels.Count == 0)
            {
                Cancel();
                return;
            }

            Editor.CurrentLayerContentsChanged = true;
            Editor.CurrentFrameContentsChanged = true;
            Finish();
        }

        /// <summary>
        /// Restores every saved color and then every saved assignment, writing into whichever frame
        /// and layer are current at the time of the call.
        /// </summary>
        public override void Undo()
        {
            // pixeles
            foreach (var kvp in _deletedPixels)
            {
                Editor.CurrentLayerData.Pixels[kvp.Key] = kvp.Value;
            }
            // asignación
            foreach (var kvp in _oldAssignments)
            {
                Editor.PixelAssignmentHandler.AssignPixel(Editor.CurrentFrameNum, Editor.CurrentLayerNum, kvp.Key, kvp.Value);
            }

            Editor.CurrentLayerContentsChanged = true;
            Editor.CurrentFrameContentsChanged = true;
        }

        /// <summary>
        /// Repeats Begin's effect using only the recorded keys, without walking the rectangles
        /// again.
        /// </summary>
        public override void Redo()
        {
            // pixeles
            foreach (var kvp in _deletedPixels)
            {
                Editor.CurrentLayerData.Pixels[kvp.Key] = Color.clear;
            }
            // asignación
            foreach (var kvp in _oldAssignments)
            {
                Editor.PixelAssignmentHandler.UnassignPixel(Editor.CurrentFrameNum, Editor.CurrentLayerNum, kvp.Key);
            }

            Editor.CurrentLayerContentsChanged = true;
            Editor.CurrentFrameContentsChanged = true;
        }

        /// <summary>
        /// Besides the base cancellation, this starts a DeselectAllPixelsCommand through the
        /// command handler, so cancelling a delete also clears the selection.
        /// </summary>
        public override void Cancel()
        {
            base.Cancel();
            Editor.CommandHandler.BeginCommand(new DeselectAllPixelsCommand());
        }

        /// <summary>
        /// Interrupting is handled exactly like cancelling, including the deselect.
        /// </summary>
        public override void Interrupt()
        {
            Cancel();
        }

        public override void Finish()
        {
            base.Finish();
        }

        /// <summary>
        /// Row-major index: for a rect of width 4, local (1, 2) gives 2 * 4 + 1 = 9.
        /// </summary>
        private int GetIndexForSelectionRectPixelPos(int x, int y, IntRect rect)
        {
            return y * rect.width + x;
        }

        /// <summary>
        /// Inverse of the row-major index: with width 4, index 9 gives (9 % 4, floor(9 / 4)) = (1,
        /// 2).
        /// </summary>
        private IntVector2 GetSelectionRectPixelPosForIndex(int index, IntRect rect)
        {
            return new IntVector2(index % rect.width, Mathf.FloorToInt((float)index / rect.width));
        }

        /// <summary>
        /// Adds the local offset to the rect's minimum corner: a rect at (3, 5) maps local (1, 2)
        /// to canvas (4, 7).
        /// </summary>
        private IntVector2 GetCanvasPixelPosForSelectionRectPixelPos(int x, int y, IntRect rect)
        {
            return rect.XMinYMin + new IntVector2(x, y);
        }

        /// <summary>
        /// True only when the list holds at least two commands and the second-to-last has this
        /// command's type; a list of zero or one command gives false.
        /// </summary>
        public override bool ShouldContinueUndoRedo(List<Command> commands)
        {
            if (commands.Count > 1)
            {
                var prevCommand = commands[commands.Count - 2];
                if (prevCommand.CommandType == CommandType)
                {
                    return true;
                }
            }

            return false;
        }

        public override string ToString()
        {
            return "DeleteSelectedPixelsCommand";
        }
    }
}
