/*
 * Replaces the selection with one rect covering the whole canvas. The constructor saves the active
 * flag and a copy of the current rects. Begin cancels when the selection is already a single
 * full-size active rect. Undo restores the saved state, or clears the selection if none was
 * active, and Redo rebuilds the full-canvas rect.
 */
using System.Collections.Generic;
using UnityEngine;

namespace ValbeVan
{
    public class SelectAllCommand : Command
    {
        /// <summary>
        /// Lets Undo tell an empty active selection apart from no selection.
        /// </summary>
        private readonly bool _hadOldSelection;
        private readonly List<IntRect> _oldSelectionRects;

        public SelectAllCommand() : base()
        {
            _hadOldSelection = Editor.SelectionHandler.IsSelectionActive;
            _oldSelectionRects = new List<IntRect>();
            _oldSelectionRects.AddRange(Editor.SelectionHandler.SelectionRects);
            this.CommandType = CommandType.SelectAll;
        }

        public CanvasPanel CanvasPanel { get { return Editor.CanvasPanel; } }
        public SelectionHandler SelectionHandler { get { return Editor.SelectionHandler; } }

        public override void Begin()
        {
            // Only width and height are compared to the canvas size. The rect's position is not
            // checked.
            if (SelectionHandler.IsSelectionActive && SelectionHandler.SelectionRects.Count == 1 && SelectionHandler.SelectionRects[0].width == Editor.Anim.Width && SelectionHandler.SelectionRects[0].height == Editor.Anim.Height)
            {
                Cancel();
            }
            else
            {
                // The rect starts at (0,0) and spans Editor.Anim.Width by Editor.Anim.Height.
                SelectionHandler.SelectionRects = new List<IntRect> { new IntRect(0, 0, Editor.Anim.Width, Editor.Anim.Height) };
                SelectionHandler.IsSelectionActive = true;
                Finish();
            }
        }

        public override void Undo()
        {
            if (_hadOldSelection)
            {
                SelectionHandler.IsSelectionActive = true;
                SelectionHandler.SelectionRects = _oldSelectionRects;

            }
            else
            {
                SelectionHandler.IsSelectionActive = false;
                SelectionHandler.SelectionRects.Clear();
            }
        }

        public override void Redo()
        {
            // Redo rebuilds the rect from the animation size at the time of the call.
            SelectionHandler.SelectionRects = new List<IntRect> { new IntRect(0, 0, Editor.Anim.Width, Editor.Anim.Height) };
            SelectionHandler.IsSelectionActive = true;
        }

        public override void Finish()
        {
            base.Finish();
        }

        public override string ToString()
        {
            return "SelectAllCommand";
        }
    }
}
