/*
 * Selects, or deselects, the 4-connected region of the color under the cursor as one 1x1 rect per
 * pixel. Unless the add or deselect modifier is held, the existing rects are cleared first. Each
 * region pixel's rect is then added if absent or removed if present, depending on _deselect. Pixel
 * assignments play no part in this region search. The command cancels when the cursor is off the
 * canvas or nothing changed. Cancel and Undo restore the rects and active flag saved at
 * construction, and Redo restores the result saved by Finish.
 */
using System.Collections.Generic;
using UnityEngine;

namespace ValbeVan
{
    public class FloodSelectionCommand : Command
    {
        /// <summary>
        /// The active flag as it was at construction, so Undo can return to "no selection" instead
        /// of an empty active one.
        /// </summary>
        private readonly bool _hadOldSelection;
        private readonly List<IntRect> _oldSelectionRects;
        private List<IntRect> _newSelectionRects;

        private readonly bool _deselect;

        public FloodSelectionCommand(bool deselect) : base()
        {
            _deselect = deselect;
            _hadOldSelection = SelectionHandler.IsSelectionActive;
            _oldSelectionRects = new List<IntRect>();
            _oldSelectionRects.AddRange(Editor.SelectionHandler.SelectionRects);
            // Both selecting and deselecting use the SelectColor command type.
            this.CommandType = CommandType.SelectColor;
        }

        public CanvasPanel CanvasPanel { get { return Editor.CanvasPanel; } }
        public SelectionHandler SelectionHandler { get { return Editor.SelectionHandler; } }

        public override void Begin()
        {
            // The clearing happens before the cursor check. If the command then cancels, Undo puts
            // the old rects back. With _deselect true but no modifier held, the list is emptied
            // here, no rect can be removed, numChanges stays 0, and Cancel restores the old
            // selection.
            if (!HotkeyManager.SelectAddModifier && !HotkeyManager.DeselectModifier)
            {
                SelectionHandler.SelectionRects.Clear();
            }

            int numChanges = 0;
            IntVector2 pixelPos;

            if (CanvasPanel.GetPixelPosForMousePos(CanvasPanel.MousePosAABB, out pixelPos))
            {
                List<IntVector2> floodPixelPositions = new List<IntVector2>();
                Color32 colorToReplace = CanvasPanel.GetCurrentPixel(pixelPos);
                FindFillPositions(pixelPos, colorToReplace, floodPixelPositions);
                for (int y = 0; y < Editor.Anim.Height; y++)
                {
                    for (int x = 0; x < Editor.Anim.Width; x++)
                    {
                        if (floodPixelPositions.Contains(new IntVector2(x, y)))
                        {
                            IntVector2 rectPos = new IntVector2(x, y);
                            // Each pixel is matched by equality with a 1x1 rect at that position,
                            // not by containment as in DeselectPixelsCommand.
                            IntRect rect = new IntRect(rectPos, new IntVector2(1, 1));
                            if (_deselect && SelectionHandler.SelectionRects.Contains(rect))
                            {
                                SelectionHandler.SelectionRects.Remove(rect);
                                numChanges++;
                            }
                            else if (!_deselect && !SelectionHandler.SelectionRects.Contains(rect))
                            {
                                SelectionHandler.SelectionRects.Add(rect);
                                numChanges++;
                            }
                        }
                    }
                }
                
                if (numChanges == 0)
                {
                    Cancel();
                }
                else
                {
                    // The selection is marked active even in deselect mode, where the list may
                    // have become empty.
                    SelectionHandler.IsSelectionActive = true;
                    Finish();
                }
            }
            else
            {
                Cancel();
            }
        }

        /// <summary>
        /// Same stack-based 4-connected search as the assignment fill, but it only checks the color
        /// and whether the pixel was already collected.
        /// </summary>
        public void FindFillPositions(IntVector2 pixelPos, Color32 colorToReplace, List<IntVector2> floodPixelPositions)
        {
            Stack<IntVector2> candidatePixelPositions = new Stack<IntVector2>();
            candidatePixelPositions.Push(pixelPos);
            while (candidatePixelPositions.Count > 0)
            {
                IntVector2 nextPos = candidatePixelPositions.Pop();

                if (!CanvasPanel.GetCurrentPixel(nextPos).Equals(colorToReplace) || floodPixelPositions.Contains(nextPos))
                    continue;

                floodPixelPositions.Add(nextPos);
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

        public override void Cancel()
        {
            // Restores the saved selection, undoing both the modifier-less clear and any partial
            // changes.
            Undo();
            base.Cancel();
        }

        public override void Undo()
        {
            if (_hadOldSelection)
            {
                SelectionHandler.IsSelectionActive = true;
                SelectionHandler.SelectionRects = new List<IntRect>(_oldSelectionRects);

            }
            else
            {
                SelectionHandler.IsSelectionActive = false;
                SelectionHandler.SelectionRects.Clear();
            }
        }

        public override void Redo()
        {
            // Redo always marks the selection active, whatever _hadOldSelection was.
            SelectionHandler.IsSelectionActive = true;
            SelectionHandler.SelectionRects = new List<IntRect>(_newSelectionRects);
        }

        public override void Finish()
        {
            // Copies the finished rects so that Redo is independent of later selection edits.
            _newSelectionRects = new List<IntRect>(SelectionHandler.SelectionRects);
            base.Finish();
        }

        public override string ToString()
        {
            return "FillSelectionCommand - deselect: " + _deselect;
        }
    }
}
