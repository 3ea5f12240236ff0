using UnityEngine;

namespace ValbeVan
{
    /// <summary>
    /// Selects a hue, and color A follows the selected picker cell.
    /// </summary>
    public class SetColorPickerHueCommand : Command
    {
        private readonly int _oldHueIndex;
        private readonly int _newHueIndex;

        private readonly Color32 _oldColor;
        /// <summary>
        /// Fixed in Begin and reused by Redo.
        /// </summary>
        private Color32 _newColor;

        public SetColorPickerHueCommand(int hueIndex)
        {
            _oldHueIndex = ColorPickerPanel.SelectedHueIndex;
            _newHueIndex = hueIndex;
            _oldColor = Editor.Anim.Settings.CurrentColor;
            CommandType = CommandType.SetColorPickerHue;
        }

        public ColorPickerPanel ColorPickerPanel { get { return Editor.ColorPickerPanel; } }

        public override void Begin()
        {
            if (_newHueIndex == _oldHueIndex)
            {
                Cancel();
                return;
            }
            // The hue is set before PickerColors is read. The color stored for Redo is the one
            // read after the change.
            ColorPickerPanel.SetSelectedHueIndex(_newHueIndex);
            // Color A follows the picker color at the selected index, if one is selected (the eyedropper can leave none).
            _newColor = ColorPickerPanel.SelectedPickerColorIndex == -1
                        ? _oldColor
                        : ColorPickerPanel.PickerColors[ColorPickerPanel.SelectedPickerColorIndex];
            SetColor(_newColor);
            Finish();
        }

        private void SetColor(Color32 color)
        {
            Editor.Anim.Settings.CurrentColor = color;
            Editor.SwatchPanel.SetColorA(color);
        }

        public override void Undo()
        {
            // The hue is restored first, then the color that was current before.
            ColorPickerPanel.SetSelectedHueIndex(_oldHueIndex);
            SetColor(_oldColor);
        }

        public override void Redo()
        {
            ColorPickerPanel.SetSelectedHueIndex(_newHueIndex);
            SetColor(_newColor);
        }

        public override string ToString()
        {
            return "SetColorPickerHueCommand (" + _oldHueIndex + "->" + _newHueIndex + ")";
        }
    }
}
