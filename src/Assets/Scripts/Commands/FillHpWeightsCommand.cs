/*
 * Flood-fills weight values into the region of same-coloured pixels under the mouse, on the
 * current layer, as one undoable step. Begin finds the connected region, then walks the canvas row
 * by row and edits every cell in the region plus its mirrored copies. Edit sets or removes entries
 * in the animation's weight table and notes whether anything actually changed. Finish cancels a
 * fill that changed nothing, which restores the table copied at construction; otherwise it stores
 * the resulting table for Redo.
 */
using System.Collections.Generic;
using UnityEngine;

namespace ValbeVan
{
    public class FillHpWeightsCommand : Command
    {
        private readonly Dictionary<int, float> _oldHpWeights;
        private Dictionary<int, float> _newHpWeights;
        private readonly bool _erase;
        /// <summary>
        /// Set by Edit only when an entry is added, removed or changed to a different percent;
        /// Finish relies on it.
        /// </summary>
        private bool _madeChanges;


        public FillHpWeightsCommand(bool erase = false)
        {
            _oldHpWeights = new Dictionary<int, float>(Editor.Anim.HpWeights);
            _erase = erase;
            CommandType = CommandType.FillHpWeights;
        }

        public CanvasPanel CanvasPanel
        {
            get { return ValbeVan.Editor.Instance.CanvasPanel; }
        }

        public HpWeightHandler HpWeightHandler
        {
            get { return ValbeVan.Editor.Instance.HpWeightHandler; }
        }

        public PixelAssignmentHandler PixelAssignmentHandler
        {
            get { return ValbeVan.Editor.Instance.PixelAssignmentHandler; }
        }

        public bool MirrorX { get { return Editor.MirroringHandler.MirrorX; } }
        public bool MirrorY { get { return Editor.MirroringHandler.MirrorY; } }
        public bool MirrorDiamondX { get { return Editor.MirroringHandler.MirrorDiamondX; } }
        public bool MirrorDiamondY { get { return Editor.MirroringHandler.MirrorDiamondY; } }

        public override void Begin()
        {
            IntVector2 pixelPos;
            // If the mouse is not over a canvas pixel, the command cancels without editing.
            if (CanvasPanel.GetPixelPosForMousePos(CanvasPanel.MousePosAABB, out pixelPos))
            {
                var fillPositions = new List<IntVector2>();
                // The region is every pixel reachable through up, down, left and right steps whose
                // colour exactly matches this one.
                var colorToReplace = CanvasPanel.GetCurrentPixel(pixelPos);
                FindFillPositions(pixelPos, colorToReplace, fillPositions);
                // Edits run in row-major order over the whole canvas, testing each position
                // against the region list, not in the order the flood reached them.
                for (var j = 0; j < Editor.Anim.Height; j++)
                {
                    for (var i = 0; i < Editor.Anim.Width; i++)
                    {
                        if (fillPositions.Contains(new IntVector2(i, j)))
                        {
                            EditHpWeightAtPixelPos(new IntVector2(i, j));
                        }
                    }
                }
                Finish();
            }
            else
            {
                Cancel();
            }
        }

        private void EditHpWeightAtPixelPos(IntVector2 pixelPos)
        {
            var gridIndex = CanvasPanel.GetGridIndexForPixelPos(pixelPos);
            // Visibility and assignment are checked for the clicked cell here and again for each
            // cell inside Edit, because mirrored cells may have no assignment.
            if (Editor.CurrentLayerData.PixelAssignments.ContainsKey(gridIndex) &&
                !Editor.LayerPanel.IsLayerHidden(Editor.CurrentLayerNum))
            {
                Edit(gridIndex);

                if (MirrorX)
                {
                    // Flip in x: on an 8-wide canvas x = 2 goes to 5.
                    var mirroredPixelPos = new IntVector2(Editor.Anim.Width - 1 - pixelPos.x, pixelPos.y);
                    var mirroredGridIndex = CanvasPanel.GetGridIndexForPixelPos(mirroredPixelPos);
                    Edit(mirroredGridIndex);
                }
                if (MirrorY)
                {
                    var mirroredPixelPos = new IntVector2(pixelPos.x, Editor.Anim.Height - 1 - pixelPos.y);
                    var mirroredGridIndex = CanvasPanel.GetGridIndexForPixelPos(mirroredPixelPos);
                    Edit(mirroredGridIndex);
                }
                if (MirrorX && MirrorY)
                {
                    var mirroredPixelPos = new IntVector2(Editor.Anim.Width - 1 - pixelPos.x, Editor.Anim.Height - 1 - pixelPos.y);
                    var mirroredGridIndex = CanvasPanel.GetGridIndexForPixelPos(mirroredPixelPos);
                    Edit(mirroredGridIndex);
                }
                if (MirrorDiamondX)
                {
                    // On an 8 by 8 canvas (1, 3) goes to (4, 6).
                    var mirroredPixelPos = new IntVector2(Editor.Anim.Width - 1 - pixelPos.y, Editor.Anim.Height - 1 - pixelPos.x);
                    var mirroredGridIndex = CanvasPanel.GetGridIndexForPixelPos(mirroredPixelPos);
                    Edit(mirroredGridIndex);
                }
                if (MirrorDiamondY)
                {
                    // Swap: (1, 3) goes to (3, 1).
                    var mirroredPixelPos = new IntVector2(pixelPos.y, pixelPos.x);
                    var mirroredGridIndex = CanvasPanel.GetGridIndexForPixelPos(mirroredPixelPos);
                    Edit(mirroredGridIndex);
                }
                if (MirrorDiamondX && MirrorDiamondY)
                {
                    var mirroredPixelPos = new IntVector2(Editor.Anim.Width - 1 - pixelPos.x,
                        Editor.Anim.Height - 1 - pixelPos.y);
                    var mirroredGridIndex = CanvasPanel.GetGridIndexForPixelPos(mirroredPixelPos);
                    Edit(mirroredGridIndex);
                }
                // With all four settings on, two extra points are edited: on an 8 by 8 canvas (1,
                // 3) yields (3, 6) and (4, 1).
                if (MirrorX && MirrorY && MirrorDiamondX && MirrorDiamondY)
                {
                    var mirroredPixelPos = new IntVector2(Editor.Anim.Width - 1 - pixelPos.y,
                        Editor.Anim.Height - 1 - pixelPos.x);
                    mirroredPixelPos = new IntVector2(Editor.Anim.Width - 1 - mirroredPixelPos.x, mirroredPixelPos.y);
                    var mirroredGridIndex = CanvasPanel.GetGridIndexForPixelPos(mirroredPixelPos);
                    Edit(mirroredGridIndex);

                    mirroredPixelPos = new IntVector2(pixelPos.x, Editor.Anim.Height - 1 - pixelPos.y);
                    mirroredPixelPos = new IntVector2(mirroredPixelPos.y, mirroredPixelPos.x);
                    mirroredGridIndex = CanvasPanel.GetGridIndexForPixelPos(mirroredPixelPos);
                    Edit(mirroredGridIndex);
                    
                }
            }
        }

        /// <summary>
        /// Edit keeps no list of visited cells. A cell reached more than once, through the region
        /// or a mirror, is set to the same value again, and the second visit does not raise the
        /// change flag.
        /// </summary>
        private void Edit(int gridIndex)
        {
            if (_erase)
            {
                if (Editor.CurrentLayerData.PixelAssignments.ContainsKey(gridIndex) &&
                    !Editor.LayerPanel.IsLayerHidden(Editor.CurrentLayerNum))
                {
                    // When erasing, the entry for the cell's pixel data index is removed only if
                    // it exists; a missing entry counts as no change.
                    var pixelDataIndex = Editor.CurrentLayerData.PixelAssignments[gridIndex].pixelDataIndex;
                    if (Editor.Anim.HpWeights.ContainsKey(pixelDataIndex))
                    {
                        Editor.Anim.HpWeights.Remove(pixelDataIndex);
                        _madeChanges = true;
                        HpWeightHandler.RefreshTexture();
                    }
                }
            }
            else if (Editor.CurrentLayerData.PixelAssignments.ContainsKey(gridIndex) && !Editor.LayerPanel.IsLayerHidden(Editor.CurrentLayerNum))
            {
                var pixelDataIndex = Editor.CurrentLayerData.PixelAssignments[gridIndex].pixelDataIndex;
                if (Editor.Anim.HpWeights.ContainsKey(pixelDataIndex))
                {
                    // Compares in whole percents: a stored 0.5 rounds to 50, so filling at 50
                    // leaves it alone and does not count as a change.
                    var existingPercent = Mathf.RoundToInt(Editor.Anim.HpWeights[pixelDataIndex]*100);
                    if (HpWeightHandler.CurrentWeightPercent != existingPercent)
                    {
                        // The percent is stored as a fraction, so 75 becomes 0.75.
                        Editor.Anim.HpWeights[pixelDataIndex] = HpWeightHandler.CurrentWeightPercent / 100f;
                        _madeChanges = true;
                        HpWeightHandler.RefreshTexture();
                    }
                }
                else
                {
                    Editor.Anim.HpWeights.Add(pixelDataIndex, HpWeightHandler.CurrentWeightPercent / 100f);
                    _madeChanges = true;
                    HpWeightHandler.RefreshTexture();
                }
            }
            // Refreshes once more after every call, whether or not anything changed.
            HpWeightHandler.RefreshTexture();
        }

        /// <summary>
        /// Stack-based flood fill in four directions, starting at pixelPos. A popped position is
        /// skipped if its colour differs from colorToReplace or it is already listed, so a position
        /// pushed twice is added once. Neighbours are pushed only inside 0..Width-1 and
        /// 0..Height-1. Results are appended to the caller's list, which also serves as the visited
        /// set.
        /// </summary>
        public void FindFillPositions(IntVector2 pixelPos, Color32 colorToReplace, List<IntVector2> floodPixelPositions)
        {
            var stack = new Stack<IntVector2>();
            stack.Push(pixelPos);

            while (stack.Count > 0)
            {
                var stackPixelPos = stack.Pop();
                // Example on a 2 by 1 strip of one colour: (0,0) is added and (1,0) pushed; (1,0)
                // is added and (0,0) pushed again; (0,0) is then discarded as already listed.
                if (!CanvasPanel.GetCurrentPixel(stackPixelPos).Equals(colorToReplace) || floodPixelPositions.Contains(stackPixelPos))
                {
                    continue;
                }
                floodPixelPositions.Add(stackPixelPos);
                if (stackPixelPos.x > 0)
                {
                    stack.Push(stackPixelPos + new IntVector2(-1, 0));
                }
                if (stackPixelPos.x < Editor.Anim.Width - 1)
                {
                    stack.Push(stackPixelPos + new IntVector2(1, 0));
                }
                if (stackPixelPos.y > 0)
                {
                    stack.Push(stackPixelPos + new IntVector2(0, -1));
                }
                if (stackPixelPos.y < Editor.Anim.Height - 1)
                {
                    stack.Push(stackPixelPos + new IntVector2(0, 1));
                }
            }
        }

        public override void Finish()
        {
            // No cell actually changed, so Cancel restores the copy and the fill is not finished.
            if (!_madeChanges)
            {
                Cancel();
                return;
            }
            // Table after the fill, reapplied on Redo. Undo and Redo assign fresh copies so the
            // stored tables are not changed by later edits.
            _newHpWeights = new Dictionary<int, float>(Editor.Anim.HpWeights);
            base.Finish();
        }

        public override void Undo()
        {
            Editor.Anim.HpWeights = new Dictionary<int, float>(_oldHpWeights);
            Editor.HpWeightHandler.RefreshTexture();
        }

        public override void Redo()
        {
            Editor.Anim.HpWeights = new Dictionary<int, float>(_newHpWeights);
            Editor.HpWeightHandler.RefreshTexture();
        }

        public override void Cancel()
        {
            // Runs Undo first because Edit writes into the live table while Begin runs.
            Undo();
            base.Cancel();
        }

        public override string ToString()
        {
            return "FillHpWeightsCommand";
        }
    }
}
