using System.Collections.Generic;
using UnityEngine;

namespace ValbeVan
{
    /// <summary>
    /// Rubber-band selection anchored at the pixel where the right button went down. Once the mouse
    /// moves to another pixel it is a drag. A release without any move is handled as a click.
    /// </summary>
    public class SelectPixelsCommand : Command
    {
        private readonly IntVector2 _startPixelPos;
        private IntVector2 _lastMousePixelPos;
        private bool _hasDragged;

        private readonly bool _isNormalSelect;
        private readonly bool _isAssignmentMode;
        private readonly bool _addToSelection;
        private readonly bool _quickFill;
        private readonly Color32 _color;

        private readonly bool _hadOldSelection;
        private readonly List<IntRect> _oldSelectionRects;
        private List<IntRect> _newSelectionRects;

        public SelectPixelsCommand(IntVector2 pixelPos, bool isNormalSelect, bool isAssignmentMode, bool addToSelection, bool quickFill = false, Color32 color = default)
        {
            _startPixelPos = pixelPos;
            _lastMousePixelPos = pixelPos;
            _isNormalSelect = isNormalSelect;
            _isAssignmentMode = isAssignmentMode;
            _addToSelection = addToSelection;
            _quickFill = quickFill;
            _color = color;
            // Snapshot of the selection before the command. Undo and Cancel restore it, and
            // add-mode drags build on it.
            _hadOldSelection = SelectionHandler.IsSelectionActive;
            // Copied, because SelectRect assigns a fresh list to SelectionHandler.SelectionRects
            // on every move.
            _oldSelectionRects = new List<IntRect>(SelectionHandler.SelectionRects);
            CommandType = CommandType.SelectPixels;
        }

        public CanvasPanel CanvasPanel { get { return Editor.CanvasPanel; } }
        public SelectionHandler SelectionHandler { get { return Editor.SelectionHandler; } }

        public override void Update(float dt)
        {
            // This position can lie off the canvas. SelectRect clips the rect to the canvas, not
            // the raw position.
            IntVector2 mousePixelPos = CanvasPanel.GetOutOfBoundsPixelPosForMousePos(CanvasPanel.MousePosAABB);
            // Only a change of pixel counts as dragging. Jitter inside the start pixel still ends
            // as a click.
            if (!mousePixelPos.Equals(_lastMousePixelPos))
            {
                _lastMousePixelPos = mousePixelPos;
                _hasDragged = true;
                SelectRect(mousePixelPos);
            }

            // While the right button is held the drag continues. The first frame without it ends
            // the command.
            if (Input.GetMouseButton((int)MouseButton.Right))
            {
                return;
            }
            // A release after a drag keeps the selection that is current now.
            if (_hasDragged)
            {
                Finish();
                return;
            }
            // A click: the selection stays as it was, and a click without a selection begins its own command.
            Cancel();
            if (_isNormalSelect)
            {
                // Quick fill takes precedence over assignment mode. Both only apply to a normal
                // select.
                if (_quickFill)
                {
                    Editor.CommandHandler.BeginCommand(new FillPixelsCommand(_color, true));
                }
                else if (_isAssignmentMode)
                {
                    Editor.CommandHandler.BeginCommand(new EyedropPixelAssignmentCommand(_startPixelPos));
                }
                else
                {
                    Editor.CommandHandler.BeginCommand(new EyedropperCommand(_startPixelPos));
                }
            }
        }

        /// <summary>
        /// Selects the rect from the start pixel to the mouse pixel, clipped to the canvas.
        /// </summary>
        private void SelectRect(IntVector2 mousePixelPos)
        {
            // Min/max orders the corners, and the clamp keeps the rect on the canvas. Example on
            // an 8x8 canvas: start (3,5) and mouse (-2,9) give columns 0..3 and rows 5..7, so
            // IntRect(0, 5, 4, 3).
            int xMin = Mathf.Max(Mathf.Min(_startPixelPos.x, mousePixelPos.x), 0);
            int yMin = Mathf.Max(Mathf.Min(_startPixelPos.y, mousePixelPos.y), 0);
            int xMax = Mathf.Min(Mathf.Max(_startPixelPos.x, mousePixelPos.x), Editor.Anim.Width - 1);
            int yMax = Mathf.Min(Mathf.Max(_startPixelPos.y, mousePixelPos.y), Editor.Anim.Height - 1);

            // Add mode starts from the snapshot, not from the current selection. Each move
            // therefore replaces the previous drag rect instead of stacking one rect per mouse
            // move.
            List<IntRect> rects = _addToSelection ? new List<IntRect>(_oldSelectionRects) : new List<IntRect>();
            rects.Add(new IntRect(xMin, yMin, xMax - xMin + 1, yMax - yMin + 1));
            SelectionHandler.SelectionRects = rects;
            SelectionHandler.IsSelectionActive = true;
        }

        public override void Undo()
        {
            SelectionHandler.SelectionRects = new List<IntRect>(_oldSelectionRects);
            SelectionHandler.IsSelectionActive = _hadOldSelection;
        }

        public override void Redo()
        {
            SelectionHandler.SelectionRects = new List<IntRect>(_newSelectionRects);
            SelectionHandler.IsSelectionActive = true;
        }

        public override void Finish()
        {
            // The final rects are kept for Redo. _newSelectionRects stays null until Finish runs.
            _newSelectionRects = new List<IntRect>(SelectionHandler.SelectionRects);
            base.Finish();
        }

        public override void Cancel()
        {
            // Cancel puts back the pre-command selection before the base class ends the command.
            Undo();
            base.Cancel();
        }

        public override void Interrupt()
        {
            // An interrupted drag is discarded, just like a cancelled one.
            Cancel();
        }

        public override string ToString()
        {
            return "SelectPixelsCommand";
        }
    }
}
