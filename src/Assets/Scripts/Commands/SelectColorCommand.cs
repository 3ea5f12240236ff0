using System.Collections.Generic;
using UnityEngine;

namespace ValbeVan
{
    /// <summary>
    /// Selects or deselects every pixel of the current layer that exactly matches _color, each as a
    /// 1 x 1 rect.
    /// </summary>
    public class SelectColorCommand : Command
    {
        private readonly Color32 _color;
        private readonly bool _deselect;

        private readonly bool _hadOldSelection;
        private readonly List<IntRect> _oldSelectionRects;
        private List<IntRect> _newSelectionRects;

        public SelectColorCommand(Color32 color, bool deselect)
        {
            _color = color;
            _deselect = deselect;
            _hadOldSelection = SelectionHandler.IsSelectionActive;
            // A separate list, so later changes to the handler's list leave it unchanged.
            _oldSelectionRects = new List<IntRect>(SelectionHandler.SelectionRects);
            CommandType = CommandType.SelectColor;
        }

        public CanvasPanel CanvasPanel { get { return Editor.CanvasPanel; } }
        public SelectionHandler SelectionHandler { get { return Editor.SelectionHandler; } }

        public override void Begin()
        {
            // With the add or deselect modifier held, the work starts from the old selection.
            // Otherwise it starts empty.
            List<IntRect> rects = HotkeyManager.SelectAddModifier || HotkeyManager.DeselectModifier
                                  ? new List<IntRect>(_oldSelectionRects)
                                  : new List<IntRect>();
            int numChanges = 0;
            Color32[] pixels = Editor.CurrentLayerData.Pixels;
            for (int i = 0; i < pixels.Length; i++)
            {
                if (!pixels[i].Equals(_color))
                {
                    continue;
                }
                IntRect rect = new IntRect(CanvasPanel.GetPixelPosForGridIndex(i), new IntVector2(1, 1));
                // Rects are compared with Remove and Contains, so a pixel is never added twice.
                if (_deselect && rects.Remove(rect))
                {
                    numChanges++;
                }
                else if (!_deselect && !rects.Contains(rect))
                {
                    rects.Add(rect);
                    numChanges++;
                }
            }

            // If nothing matched or changed, the command cancels instead of finishing.
            if (numChanges == 0)
            {
                Cancel();
                return;
            }
            _newSelectionRects = rects;
            Redo();
            Finish();
        }

        public override void Undo()
        {
            SelectionHandler.SelectionRects = new List<IntRect>(_oldSelectionRects);
            SelectionHandler.IsSelectionActive = _hadOldSelection;
        }

        public override void Redo()
        {
            // Copied so that edits to the handler's list leave _newSelectionRects intact for later
            // Redo calls.
            SelectionHandler.SelectionRects = new List<IntRect>(_newSelectionRects);
            // An empty result leaves the selection inactive.
            SelectionHandler.IsSelectionActive = _newSelectionRects.Count > 0;
        }

        public override string ToString()
        {
            return "SelectColorCommand (" + _color + ") - deselect: " + _deselect;
        }
    }
}
