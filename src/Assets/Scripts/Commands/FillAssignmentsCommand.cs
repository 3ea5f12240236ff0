/*
 * Flood fill of pixel assignments on the current layer. Begin reads the color under the cursor and
 * cancels if the cursor is off the canvas or the pixel is transparent. FindFillPositions then
 * collects the 4-connected region of that same color, limited to unassigned pixels when filling or
 * assigned pixels when erasing. Begin scans the canvas row by row, assigning increasing data
 * numbers or unassigning each region pixel. Finish cancels if nothing changed, and otherwise saves
 * the new dictionary and data number. Cancel and Undo restore the copies made at construction, and
 * Redo restores the saved result.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Collections;

namespace ValbeVan
{
    public class FillAssignmentsCommand : Command
    {
        private readonly Dictionary<int, PixelAssignmentData> _oldAssignments;
        private Dictionary<int, PixelAssignmentData> _newAssignments;

        private readonly int _oldCurrentDataNum;
        private int _newCurrentDataNum;

        private readonly bool _erase;

        /// <summary>
        /// Set only when a pixel was actually assigned or unassigned; Finish cancels while it is
        /// false.
        /// </summary>
        private bool _madeChanges;

        public FillAssignmentsCommand(bool erase)
        {
            // Copied because the fill edits the live dictionary in place.
            _oldAssignments = new Dictionary<int, PixelAssignmentData>(Editor.CurrentLayerData.PixelAssignments);
            _oldCurrentDataNum = Editor.PixelAssignmentHandler.CurrentDataNum;
            _erase = erase;
            this.CommandType = CommandType.FillAssignments;
        }


        public CanvasPanel CanvasPanel { get { return Editor.Instance.CanvasPanel; } }
        public PixelAssignmentHandler PixelAssignmentHandler { get { return Editor.Instance.PixelAssignmentHandler; } }

        public override void Begin()
        {
            IntVector2 pixelPos;
            if (CanvasPanel.GetPixelPosForMousePos(CanvasPanel.MousePosAABB, out pixelPos))
            {
                List<IntVector2> floodPixelPositions = new List<IntVector2>();
                Color32 colorToReplace = CanvasPanel.GetCurrentPixel(pixelPos);
                // A transparent start pixel cancels in both fill and erase mode, so transparent
                // areas are never filled.
                if (colorToReplace.a == 0)
                {
                    Cancel();
                    return;
                }

                FindFillPositions(pixelPos, colorToReplace, floodPixelPositions);
                // The scan order, not the flood order, decides the numbering, which comes out
                // row-major. With a region of (1,0), (0,1) and (1,1) and a current number of 5,
                // (1,0) gets 5, (0,1) gets 6, (1,1) gets 7, and the current number ends at 8.
                for (int y = 0; y < Editor.Anim.Height; y++)
                {
                    for (int x = 0; x < Editor.Anim.Width; x++)
                    {
                        if (floodPixelPositions.Contains(new IntVector2(x, y)))
                        {
                            int editIndex = CanvasPanel.GetGridIndexForPixelPos(new IntVector2(x, y));
                            if (_erase)
                            {
                                // delete
                                if (PixelAssignmentHandler.GetAssignedDataIndex(Editor.CurrentFrameNum, Editor.CurrentLayerNum, editIndex) != -1)
                                {
                                    PixelAssignmentHandler.UnassignPixel(Editor.CurrentFrameNum, Editor.CurrentLayerNum, editIndex);
                                    _madeChanges = true;
                                }
                            }
                            else
                            {
                                // assign
                                PixelAssignmentHandler.AssignPixel(Editor.CurrentFrameNum, Editor.CurrentLayerNum, editIndex, PixelAssignmentHandler.CurrentDataNum);
                                // Each assigned pixel advances the current data number by one.
                                PixelAssignmentHandler.SetCurrentDataNum(PixelAssignmentHandler.CurrentDataNum + 1);
                                _madeChanges = true;
                            }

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

        /// <summary>
        /// Depth-first search with an explicit stack. The caller passes the list to fill, and it
        /// receives every position reached. A pixel can be pushed more than once; the duplicate
        /// check happens when it is popped.
        /// </summary>
        public void FindFillPositions(IntVector2 pixelPos, Color32 colorToReplace, List<IntVector2> floodPixelPositions)
        {
            Stack<IntVector2> candidatePixelPositions = new Stack<IntVector2>();
            candidatePixelPositions.Push(pixelPos);
            while (candidatePixelPositions.Count > 0)
            {
                IntVector2 nextPos = candidatePixelPositions.Pop();
                int assignedDataIndex = PixelAssignmentHandler.GetAssignedDataIndex(Editor.CurrentFrameNum, Editor.CurrentLayerNum, Editor.CanvasPanel.GetGridIndexForPixelPos(nextPos));
                // A popped pixel is skipped if its color differs from the start color, it was
                // already collected, it is already assigned while filling, or it is unassigned
                // while erasing. Skipped pixels also stop the spread, so assigned pixels act as
                // walls for a fill.
                if (!CanvasPanel.GetCurrentPixel(nextPos).Equals(colorToReplace) || floodPixelPositions.Contains(nextPos) || (!_erase && assignedDataIndex != -1) || (_erase && assignedDataIndex == -1))
                    continue;

                floodPixelPositions.Add(nextPos);
                // Neighbours are pushed only inside 0..Width-1 and 0..Height-1, so every position
                // read stays on the canvas.
                if (nextPos.x > 0)
                    candidatePixelPositions.Push(nextPos + new IntVector2(-1, 0));
                if (nextPos.x < Editor.Anim.Width - 1)
                    candidatePixelPositions.Push(nextPos + new IntVector2(1, 0));
                if (nextPos.y > 0)
                    candidatePixelPositions.Push(nextPos + new IntVector2(0, -1));
                if (nextPos.y < Editor.Anim.Height - 1)
                    candidatePixelPositions.Push(nextPos + new IntVector2(0, 1));
            }
        }

        public override void Finish()
        {
            // Nothing changed: Cancel runs Undo, which restores the same snapshots that are
            // already in effect.
            if (!_madeChanges)
            {
                Cancel();
            }
            else
            {
                _newAssignments = new Dictionary<int, PixelAssignmentData>(Editor.CurrentLayerData.PixelAssignments);
                _newCurrentDataNum = Editor.PixelAssignmentHandler.CurrentDataNum;
                base.Finish();
            }
        }

        public override void Undo()
        {
            Editor.CurrentLayerData.PixelAssignments = new Dictionary<int, PixelAssignmentData>(_oldAssignments);
            Editor.PixelAssignmentHandler.SetCurrentDataNum(_oldCurrentDataNum);
        }

        public override void Redo()
        {
            Editor.CurrentLayerData.PixelAssignments = new Dictionary<int, PixelAssignmentData>(_newAssignments);
            Editor.PixelAssignmentHandler.SetCurrentDataNum(_newCurrentDataNum);
        }

        public override void Cancel()
        {
            // Undo runs first so a cancelled fill leaves no partial assignments behind.
            Undo();
            base.Cancel();
        }

        public override string ToString()
        {
            return "FillAssignmentsCommand";
        }
    }
}
