/*
 * Applies a brush stroke of weight values to pixels of the current layer while the left mouse
 * button is held, writing straight into the animation's weight table as the mouse moves. The table
 * is copied at construction. Each Update turns the mouse position into a pixel and edits it and
 * any mirrored copies the mirroring settings ask for, recording which grid cells were touched.
 * Releasing the button finishes the stroke and stores the final table for Redo; a stroke that
 * touched no cell is cancelled instead, which restores the copy.
 */
using System.Collections.Generic;
using UnityEngine;

namespace ValbeVan
{
    public class EditHpWeightsCommand : Command
    {
        private readonly Dictionary<int, float> _oldHpWeights;
        private Dictionary<int, float> _newHpWeights;
        private readonly bool _erase;
        public EditHpWeightsCommand(bool erase)
        {
            _oldHpWeights = new Dictionary<int, float>(Editor.Anim.HpWeights);
            _erase = erase;
            CommandType = CommandType.EditPixelAssignments;
        }

        public CanvasPanel CanvasPanel
        {
            get { return ValbeVan.Editor.Instance.CanvasPanel; }
        }

        public PixelAssignmentHandler PixelAssignmentHandler
        {
            get { return ValbeVan.Editor.Instance.PixelAssignmentHandler; }
        }

        public HpWeightHandler HpWeightHandler
        {
            get { return ValbeVan.Editor.Instance.HpWeightHandler; }
        }

        public bool MirrorX { get { return Editor.MirroringHandler.MirrorX; } }
        public bool MirrorY { get { return Editor.MirroringHandler.MirrorY; } }
        public bool MirrorDiamondX { get { return Editor.MirroringHandler.MirrorDiamondX; } }
        public bool MirrorDiamondY { get { return Editor.MirroringHandler.MirrorDiamondY; } }

        /// <summary>
        /// Grid cells already handled in this stroke. Edit skips them, so holding the mouse over
        /// one cell, or mirror copies that land on the same cell, change it only once; Finish uses
        /// the count to tell whether anything happened.
        /// </summary>
        readonly List<int> _gridIndexesChanged = new List<int>();

        /// <summary>
        /// Empty because editing starts with the first Update call.
        /// </summary>
        public override void Begin()
        {
            
        }

        public override void Update(float dt)
        {
            if (Input.GetMouseButtonUp((int)MouseButton.Left))
            {
                Finish();
            }
            else
            {
                IntVector2 pixelPos;
                if (CanvasPanel.GetPixelPosForMousePos(CanvasPanel.MousePosAABB, out pixelPos))
                {
                    EditHpWeightAtPixelPos(pixelPos);
                }
            }
        }

        private void EditHpWeightAtPixelPos(IntVector2 pixelPos)
        {
            var gridIndex = CanvasPanel.GetGridIndexForPixelPos(pixelPos);
            // Painting with the weight set to the neutral percent removes entries instead of
            // storing that percent.
            var shouldErase =
                _erase || HpWeightHandler.CurrentWeightPercent == Editor.NEUTRAL_HP_WEIGHT_PERCENT;
            // Nothing is edited unless the clicked cell has an assignment on the current layer and
            // that layer is visible; Edit checks each mirrored cell's assignment again.
            if (Editor.CurrentLayerData.PixelAssignments.ContainsKey(gridIndex) && 
                !Editor.LayerPanel.IsLayerHidden(Editor.CurrentLayerNum))
            {
                // The percent is stored as a fraction, so 75 becomes 0.75.
                Edit(gridIndex, HpWeightHandler.CurrentWeightPercent / 100f, shouldErase);

                if (MirrorX)
                {
                    // Flip across the vertical centre line: on an 8-wide canvas x = 2 maps to 8 -
                    // 1 - 2 = 5.
                    var mirroredPixelPos = new IntVector2(Editor.Anim.Width - 1 - pixelPos.x, pixelPos.y);
                    var mirroredGridIndex = CanvasPanel.GetGridIndexForPixelPos(mirroredPixelPos);
                    Edit(mirroredGridIndex, HpWeightHandler.CurrentWeightPercent / 100f, shouldErase);
                }
                if (MirrorY)
                {
                    // mirror horizontal
                    var mirroredPixelPos = new IntVector2(pixelPos.x, Editor.Anim.Height - 1 - pixelPos.y);
                    var mirroredGridIndex = CanvasPanel.GetGridIndexForPixelPos(mirroredPixelPos);
                    Edit(mirroredGridIndex, HpWeightHandler.CurrentWeightPercent / 100f, shouldErase);
                }
                if (MirrorX && MirrorY)
                {
                    // mirror x and y
                    var mirroredPixelPos = new IntVector2(Editor.Anim.Width - 1 - pixelPos.x, Editor.Anim.Height - 1 - pixelPos.y);
                    var mirroredGridIndex = CanvasPanel.GetGridIndexForPixelPos(mirroredPixelPos);
                    Edit(mirroredGridIndex, HpWeightHandler.CurrentWeightPercent / 100f, shouldErase);
                }
                // Swaps and flips both coordinates: on an 8 by 8 canvas (1, 3) maps to (7 - 3, 7 -
                // 1) = (4, 6).
                if (MirrorDiamondX)
                {
                    // mirror diamond x
                    var mirroredPixelPos = new IntVector2(Editor.Anim.Width - 1 - pixelPos.y, Editor.Anim.Height - 1 - pixelPos.x);
                    var mirroredGridIndex = CanvasPanel.GetGridIndexForPixelPos(mirroredPixelPos);
                    Edit(mirroredGridIndex, HpWeightHandler.CurrentWeightPercent / 100f, shouldErase);
                }
                // Plain coordinate swap: (1, 3) maps to (3, 1).
                if (MirrorDiamondY)
                {
                    // mirror diamond y
                    var mirroredPixelPos = new IntVector2(pixelPos.y, pixelPos.x);
                    var mirroredGridIndex = CanvasPanel.GetGridIndexForPixelPos(mirroredPixelPos);
                    Edit(mirroredGridIndex, HpWeightHandler.CurrentWeightPercent / 100f, shouldErase);
                }
                if (MirrorDiamondX && MirrorDiamondY)
                {
                    // mirror diamond x and y
                    var mirroredPixelPos = new IntVector2(Editor.Anim.Width - 1 - pixelPos.x,
                        Editor.Anim.Height - 1 - pixelPos.y);
                    var mirroredGridIndex = CanvasPanel.GetGridIndexForPixelPos(mirroredPixelPos);
                    Edit(mirroredGridIndex, HpWeightHandler.CurrentWeightPercent / 100f, shouldErase);
                }
                // With all four mirror settings on, two more points are edited. On an 8 by 8
                // canvas, (1, 3) gives (4, 6) flipped in x, which is (3, 6), and (1, 4) swapped,
                // which is (4, 1).
                if (MirrorX && MirrorY && MirrorDiamondX && MirrorDiamondY)
                {
                    var mirroredPixelPos = new IntVector2(Editor.Anim.Width - 1 - pixelPos.y,
                        Editor.Anim.Height - 1 - pixelPos.x);
                    mirroredPixelPos = new IntVector2(Editor.Anim.Width - 1 - mirroredPixelPos.x, mirroredPixelPos.y);
                    var mirroredGridIndex = CanvasPanel.GetGridIndexForPixelPos(mirroredPixelPos);
                    Edit(mirroredGridIndex, HpWeightHandler.CurrentWeightPercent / 100f, shouldErase);

                    mirroredPixelPos = new IntVector2(pixelPos.x, Editor.Anim.Height - 1 - pixelPos.y);
                    mirroredPixelPos = new IntVector2(mirroredPixelPos.y, mirroredPixelPos.x);
                    mirroredGridIndex = CanvasPanel.GetGridIndexForPixelPos(mirroredPixelPos);
                    Edit(mirroredGridIndex, HpWeightHandler.CurrentWeightPercent / 100f, shouldErase);
                }
            }
        }

        private void Edit(int gridIndex, float weight, bool shouldErase)
        {
            // Skips cells already handled in this stroke and cells with no assignment on the
            // current layer; this also filters out mirror targets that land on empty cells.
            if (_gridIndexesChanged.Contains(gridIndex) || !Editor.CurrentLayerData.PixelAssignments.ContainsKey(gridIndex))
            {
                return;
            }
            // Weights are keyed by the assignment's pixel data index rather than by grid cell, so
            // cells that share an index share one weight.
            var pixelDataIndex = Editor.CurrentLayerData.PixelAssignments[gridIndex].pixelDataIndex;
            if (Editor.Anim.HpWeights.ContainsKey(pixelDataIndex))
            {
                if (shouldErase)
                {
                    Editor.Anim.HpWeights.Remove(pixelDataIndex);
                }
                else
                {
                    Editor.Anim.HpWeights[pixelDataIndex] = weight;
                }
            }
            else
            {
                if (!shouldErase)
                {
                    Editor.Anim.HpWeights.Add(pixelDataIndex, weight);
                }
            }
            // Recorded even when erasing a cell that had no weight, so such a stroke still counts
            // as a change for Finish.
            _gridIndexesChanged.Add(gridIndex);
            Editor.HpWeightHandler.RefreshTexture();
        }

        /// <summary>
        /// Edits are applied live during the stroke, so cancelling restores the construction-time
        /// copy before the base cancel runs.
        /// </summary>
        public override void Cancel()
        {
            Undo();
            base.Cancel();
        }

        /// <summary>
        /// An interrupted stroke keeps its edits because it finishes rather than cancels.
        /// </summary>
        public override void Interrupt()
        {
            Finish();   
        }

        public override void Finish()
        {
            if (_gridIndexesChanged.Count == 0)
            {
                Cancel();
                return;
            }
            // Copy of the table after the stroke, reapplied on Redo.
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

        public override string ToString()
        {
            return "EditHpWeightsCommand";
        }
    }
}
