/*
 * Removes every pixel assignment of the current frame and layer that lies inside any selection
 * rect. Begin walks each rect, and for each assigned pixel it records the grid index and old data
 * index in _oldAssignments, then unassigns it. Undo reassigns the recorded pairs and Redo
 * unassigns them again. Both use the frame and layer that are current at the time of the call, not
 * the ones from Begin. When nothing was removed, Begin cancels. Cancel restores the recorded pairs
 * and then begins a DeselectAllPixelsCommand, so the selection is cleared either way.
 */
using UnityEngine;
using System.Collections.Generic;

namespace ValbeVan
{
    public class DeleteSelectedAssignmentsCommand : Command
    {
        /// <summary>
        /// Grid index to the data index it held before deletion. Only Begin fills this map, and
        /// only with pixels that actually had an assignment.
        /// </summary>
        private readonly Dictionary<int, int> _oldAssignments = new Dictionary<int, int>();


        public DeleteSelectedAssignmentsCommand()
        {
            this.CommandType = CommandType.DeleteSelectedAssignments;
        }

        public CanvasPanel CanvasPanel { get { return Editor.CanvasPanel; } }
        public SelectionHandler SelectionHandler { get { return Editor.SelectionHandler; } }

        public List<IntRect> SelectionRects { get { return Editor.SelectionHandler.SelectionRects; } }

        public override void Begin()
        {
            int numDeletions = 0;
            // Each rect is walked column by column in its own local coordinates and then shifted
            // to the canvas. A 2x2 rect whose minimum corner is (3,2) visits (3,2), (3,3), (4,2)
            // and (4,3).
            foreach(IntRect rect in SelectionRects)
            {
                for (int x = 0; x < rect.width; x++)
                {
                    for (int y = 0; y < rect.height; y++)
                    {
                        int editIndex = CanvasPanel.GetGridIndexForPixelPos(GetCanvasPixelPosForSelectionRectPixelPos(x, y, rect));
                        int oldAssignedDataIndex = Editor.PixelAssignmentHandler.GetAssignedDataIndex(Editor.CurrentFrameNum, Editor.CurrentLayerNum, editIndex);
                        // A result of -1 means no assignment, so empty pixels are neither recorded
                        // nor counted.
                        if(oldAssignedDataIndex != -1)
                        {
                            _oldAssignments.Add(editIndex, oldAssignedDataIndex);
                            Editor.PixelAssignmentHandler.UnassignPixel(Editor.CurrentFrameNum, Editor.CurrentLayerNum, editIndex);
                            numDeletions++;
                        }
                    }
                }
            }
            // Zero deletions, including the case of no selection rects at all, takes the Cancel
            // path rather than recording an empty command.
            if(numDeletions == 0)
            {
                Cancel();
            }
            else
            {
                Finish();
            }
        }

        public override void Undo()
        {
            foreach (KeyValuePair<int, int> assignDataPair in _oldAssignments)
            {
                Editor.PixelAssignmentHandler.AssignPixel(Editor.CurrentFrameNum, Editor.CurrentLayerNum, assignDataPair.Key, assignDataPair.Value);
            }
        }

        public override void Redo()
        {
            foreach (KeyValuePair<int, int> assignDataPair in _oldAssignments)
            {
                Editor.PixelAssignmentHandler.UnassignPixel(Editor.CurrentFrameNum, Editor.CurrentLayerNum, assignDataPair.Key);
            }
        }

        public override void Cancel()
        {
            base.Cancel();
            // Reached from Begin, this map is empty, so nothing is reassigned. Reached through
            // Interrupt, it restores whatever was deleted so far.
            foreach (KeyValuePair<int, int> assignDataPair in _oldAssignments)
            {
                Editor.PixelAssignmentHandler.AssignPixel(Editor.CurrentFrameNum, Editor.CurrentLayerNum, assignDataPair.Key, assignDataPair.Value);
            }
            Editor.CommandHandler.BeginCommand(new DeselectAllPixelsCommand());
        }

        public override void Interrupt()
        {
            Cancel();
        }

        public override void Finish()
        {
            base.Finish();
        }

        /// <summary>
        /// Row-major index within a rect. For width 4, position (2,1) gives 1*4+2 = 6.
        /// </summary>
        int GetIndexForSelectionRectPixelPos(int x, int y, IntRect rect)
        {
            return y * rect.width + x;
        }
        /// <summary>
        /// Inverse of the above. For width 4, index 6 gives x = 6 % 4 = 2 and y = floor(6/4) = 1.
        /// </summary>
        IntVector2 GetSelectionRectPixelPosForIndex(int index, IntRect rect)
        {
            return new IntVector2(index % rect.width, Mathf.FloorToInt((float)index / rect.width));
        }

        IntVector2 GetCanvasPixelPosForSelectionRectPixelPos(int x, int y, IntRect rect)
        {
            // Rect-local (x,y) is offset by the rect's minimum corner to get a canvas pixel
            // position.
            return rect.XMinYMin + new IntVector2(x, y);
        }

        /// <summary>
        /// True only when there are at least two commands and the second-to-last is of the same
        /// type.
        /// </summary>
        public override bool ShouldContinueUndoRedo(List<Command> commands)
        {
            if (commands.Count > 1)
            {
                Command prevCommand = commands[commands.Count - 2];
                if (prevCommand.CommandType == CommandType)
                    return true;
            }
            return false;

        }

        public override string ToString()
        {
            return "DeleteSelectedAssignmentsCommand";
        }

    }
}
