/*
 * Interactive right-button deselect. While the right mouse button stays down, each Update removes
 * every selection rect that contains the pixel under the cursor and counts the removals. On
 * release it finishes if anything was removed and cancels otherwise. The constructor saves the
 * rects for Undo and Cancel, and Finish saves the resulting rects for Redo. The active flag is
 * always recomputed from whether any rects remain.
 */
using UnityEngine;
using System.Collections.Generic;

namespace ValbeVan
{
    public class DeselectPixelsCommand : Command
    {
        private readonly List<IntRect> _oldSelectionRects;

        /// <summary>
        /// Set only in Finish. Redo depends on Finish having run first.
        /// </summary>
        private List<IntRect> _newSelectionRects;

        /// <summary>
        /// Counts rects removed during the drag. Zero on release means Cancel.
        /// </summary>
        private int _numRemovedRects;

        public DeselectPixelsCommand() : base()
        {
            _oldSelectionRects = new List<IntRect>();
            _oldSelectionRects.AddRange(Editor.SelectionHandler.SelectionRects);
            this.CommandType = CommandType.DeselectPixels;
        }

        public CanvasPanel CanvasPanel { get { return Editor.CanvasPanel; } }
        public SelectionHandler SelectionHandler { get { return Editor.SelectionHandler; } }

        public override void Begin()
        {
            // With an active selection Begin does nothing; the work happens in Update on later
            // frames.
            if (SelectionHandler.IsSelectionActive == false)
            {
                Cancel();
            }
        }

        public override void Update(float dt)
        {
            if(Input.GetMouseButtonUp((int)MouseButton.Right))
            {
                if(_numRemovedRects == 0)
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
                IntVector2 pixelPos;
                // Frames where the cursor is off the canvas remove nothing but keep the command
                // running.
                if(CanvasPanel.GetPixelPosForMousePos(CanvasPanel.MousePosAABB, out pixelPos))
                {
                    // The loop runs from the end so that removing an element does not shift the
                    // indices still to be visited.
                    for (int i = SelectionHandler.SelectionRects.Count - 1; i >= 0; i--)
                    {
                        IntRect rect = SelectionHandler.SelectionRects[i];
                        if(rect.Contains(pixelPos))
                        {
                            SelectionHandler.SelectionRects.Remove(rect);
                            _numRemovedRects++;
                        }
                    }
                }
            }
        }

        public override void Undo()
        {
            SelectionHandler.SelectionRects = new List<IntRect>(_oldSelectionRects);
            // The selection stays active only if the restored list is non-empty.
            SelectionHandler.IsSelectionActive = SelectionHandler.SelectionRects.Count > 0;
        }

        public override void Redo()
        {
            SelectionHandler.SelectionRects = new List<IntRect>(_newSelectionRects);
            SelectionHandler.IsSelectionActive = SelectionHandler.SelectionRects.Count > 0;
        }

        public override void Cancel()
        {

            // Undo runs first so that any rects removed during the drag are restored before the
            // command is discarded.
            Undo();
            base.Cancel();
        }

        public override void Interrupt()
        {
            Cancel();
        }

        public override void Finish()
        {
            // Captures the selection as it stands after the drag, so Redo can reproduce it
            // exactly.
            _newSelectionRects = new List<IntRect>(SelectionHandler.SelectionRects);
            SelectionHandler.IsSelectionActive = SelectionHandler.SelectionRects.Count > 0;
            base.Finish();
        }

        public override bool ShouldContinueUndoRedo(List<Command> commands)
        {
            return false;
        }

        public override string ToString()
        {
            return "DeselectPixelsCommand";
        }

    }
}
