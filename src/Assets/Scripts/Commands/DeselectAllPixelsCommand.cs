/*
 * Clears the whole selection as an undoable step. The constructor copies the current selection
 * rects. Begin cancels when no selection is active, and otherwise marks the selection inactive,
 * empties the rects and finishes. Undo reactivates the selection with a copy of the saved rects,
 * and Redo clears it again.
 */
using UnityEngine;
using System.Collections.Generic;


namespace ValbeVan
{
    public class DeselectAllPixelsCommand : Command
    {
        private readonly List<IntRect> _oldSelectionRects;

        public DeselectAllPixelsCommand() : base()
        {
            _oldSelectionRects = new List<IntRect>();
            // The rects are copied into a new list because Begin and Redo clear the live list in
            // place.
            _oldSelectionRects.AddRange(Editor.SelectionHandler.SelectionRects);
            this.CommandType = CommandType.DeselectAllPixels;
        }

        public CanvasPanel CanvasPanel { get { return Editor.CanvasPanel; } }
        public SelectionHandler SelectionHandler { get { return Editor.SelectionHandler; } }

        /// <summary>
        /// Has to be begun
        /// </summary>
        public override void Begin()
        {
            // With no active selection there is nothing to undo later, so the command cancels.
            if(SelectionHandler.IsSelectionActive == false)
            {
                Cancel();
            }
            else
            {
                SelectionHandler.IsSelectionActive = false;
                SelectionHandler.SelectionRects.Clear();
                Finish();
            }
        }

        public override void Undo()
        {
            SelectionHandler.IsSelectionActive = true;
            // A fresh copy is assigned so the snapshot survives repeated undo and redo.
            SelectionHandler.SelectionRects = new List<IntRect>(_oldSelectionRects);

        }

        public override void Redo()
        {
            SelectionHandler.IsSelectionActive = false;
            SelectionHandler.SelectionRects.Clear();
        }

        public override void Finish()
        {
            base.Finish();
        }

        public override bool ShouldContinueUndoRedo(List<Command> commands)
        {
            // Always false: this command never asks to continue into the neighbouring command
            // during undo or redo.
            return false;
        }

        public override string ToString()
        {
            return "DeselectAllPixelsCommand";
        }

    }
}
