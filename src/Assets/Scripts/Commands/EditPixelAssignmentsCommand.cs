/*
 * Brush or eraser stroke on the current layer's pixel assignments. The constructor copies the
 * layer's assignments and the current data number. Each Update until the left button is released
 * assigns the current data number at the cursor's pixel, or unassigns it when erasing. Each
 * assignment advances the data number by one, and each grid index is changed at most once per
 * stroke. Finish cancels if nothing changed, and otherwise saves the new dictionary and data
 * number. Undo and Redo replace the whole dictionary of whatever layer is current at the time of
 * the call.
 */
using System.Collections.Generic;
using UnityEngine;

namespace ValbeVan
{
    /// <summary>
    /// Has to be begun
    /// </summary>
    public class EditPixelAssignmentsCommand : Command
    {
        private readonly Dictionary<int, PixelAssignmentData> _oldAssignments;
        private Dictionary<int, PixelAssignmentData> _newAssignments;

        private readonly int _oldCurrentDataNum;
        private int _newCurrentDataNum;
        /// <summary>
        /// Grid indexes touched in this stroke. Without it, holding the cursor on one pixel would
        /// reassign it every frame and keep advancing the data number.
        /// </summary>
        private readonly List<int> _gridIndexesChanged = new List<int>();

        /// <summary>
        /// Fixed at construction; chooses unassigning instead of assigning for the whole stroke.
        /// </summary>
        private readonly bool _erase;

        public EditPixelAssignmentsCommand(bool erase)
        {
            _oldAssignments = new Dictionary<int, PixelAssignmentData>(Editor.CurrentLayerData.PixelAssignments);
            _oldCurrentDataNum = Editor.PixelAssignmentHandler.CurrentDataNum;
            _erase = erase;
            this.CommandType = CommandType.EditPixelAssignments;
        }

        public CanvasPanel CanvasPanel { get { return Editor.Instance.CanvasPanel; } }
        public PixelAssignmentHandler PixelAssignmentHandler { get { return Editor.Instance.PixelAssignmentHandler; } }
        public bool MirrorX { get { return Editor.MirroringHandler.MirrorX; } }
        public bool MirrorY { get { return Editor.MirroringHandler.MirrorY; } }

        /// <summary>
        /// Begin does nothing, because painting is driven by Update until the mouse is released.
        /// </summary>
        public override void Begin()
        {

        }

        public override void Update(float dt)
        {
            if(Input.GetMouseButtonUp((int)MouseButton.Left))
            {
                Finish();
            }
            else
            {
                IntVector2 pixelPos;
                if (CanvasPanel.GetPixelPosForMousePos(CanvasPanel.MousePosAABB, out pixelPos))
                {
                    // -1 is passed as the data index to mean unassign when erasing.
                    AssignAtPixelPos(pixelPos, _erase ? -1 : PixelAssignmentHandler.CurrentDataNum);
                    Editor.PixelAssignmentHandler.SetCurrentDataNum(Editor.PixelAssignmentHandler.CurrentDataNum);
                }
            }
        }

        private void AssignAtPixelPos(IntVector2 pixelPos, int dataIndex)
        {
            int editIndex = CanvasPanel.GetGridIndexForPixelPos(pixelPos);
            if (!_gridIndexesChanged.Contains(editIndex))
            {
                // if it's not transparent but erase is enabled then that shouldn't do anything
                if (Editor.CurrentLayerData.Pixels[editIndex].a > 0 || _erase)
                {
                    Assign(editIndex, dataIndex);
                    // Only assignments advance the counter, so consecutive pixels get increasing
                    // numbers. Starting at 5, painting three pixels gives them 5, 6 and 7 and
                    // leaves the current number at 8.
                    if (!_erase) PixelAssignmentHandler.SetCurrentDataNum(PixelAssignmentHandler.CurrentDataNum + 1);
                }
            }
        }

        private void Assign(int gridIndex, int dataIndex)
        {

            // -1 is the unassign sentinel from AssignAtPixelPos.
            if (dataIndex == -1)
            {
                PixelAssignmentHandler.UnassignPixel(Editor.CurrentFrameNum, Editor.CurrentLayerNum, gridIndex);
            }
            else
            {
                PixelAssignmentHandler.AssignPixel(Editor.CurrentFrameNum, Editor.CurrentLayerNum, gridIndex, dataIndex);
            }
            // The index is recorded in both branches, so an erase over pixels that had no
            // assignment still counts as a change for Finish.
            _gridIndexesChanged.Add(gridIndex);
        }

        public override void Cancel()
        {
            Undo();
            base.Cancel();
        }

        public override void Interrupt()
        {
            // Interrupt finishes rather than cancels, keeping the part of the stroke painted so
            // far.
            Finish();
        }

        public override void Finish()
        {
            // No touched pixels means nothing to record. Cancel then runs Undo, which restores the
            // snapshots.
            if (_gridIndexesChanged.Count == 0)
            {
                Cancel();
            }
            else
            {
                // A copy is stored so that Redo can restore this exact state even after further
                // edits to the live dictionary.
                _newAssignments = new Dictionary<int, PixelAssignmentData>(Editor.CurrentLayerData.PixelAssignments);
                Editor.PixelAssignmentHandler.SetCurrentDataNum(Editor.PixelAssignmentHandler.CurrentDataNum);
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

        public override string ToString()
        {
            return "EditPixelAssignmentsCommand";
        }
    }
}
