using UnityEngine;

namespace ValbeVan
{
    /// <summary>
    /// Selects a cell of the color picker and makes its color color A.
    /// </summary>
    public class SetColorPickerColorCommand : Command
    {
        private readonly int _oldPickerIndex;
        private readonly int _newPickerIndex;

        private readonly Color32 _oldColor;
        private Color32 _newColor;

        public SetColorPickerColorCommand(int pickerIndex)
        {
            // This can be -1 when no cell is selected. Undo then passes -1 back to
            // SetSelectedPickerIndex.
            _oldPickerIndex = ColorPickerPanel.SelectedPickerColorIndex;
            _newPickerIndex = pickerIndex;
            // The old color is taken from the settings, not the picker, so Undo also restores a
            // color that came from the eyedropper.
            _oldColor = Editor.Anim.Settings.CurrentColor;
            CommandType = CommandType.SetColorPickerColor;
        }

        public ColorPickerPanel ColorPickerPanel { get { return Editor.ColorPickerPanel; } }

        public override void Begin()
        {
            // Reselecting the same cell records nothing.
            if (_newPickerIndex == _oldPickerIndex)
            {
                Cancel();
                return;
            }
            // The color is read once here and kept, so Redo sets this exact color even if the
            // picker colors change later.
            _newColor = ColorPickerPanel.PickerColors[_newPickerIndex];
            SetColor(_newPickerIndex, _newColor);
            Finish();
        }

        private void SetColor(int pickerIndex, Color32 color)
        {
            ColorPickerPanel.SetSelectedPickerIndex(pickerIndex);
            Editor.Anim.Settings.CurrentColor = color;
            Editor.SwatchPanel.SetColorA(color);
        }

        public override void Undo()
        {
            SetColor(_oldPickerIndex, _oldColor);
        }

        public override void Redo()
        {
            SetColor(_newPickerIndex, _newColor);
        }

        public override string ToString()
        {
            return "SetColorPickerColorCommand (" + _oldPickerIndex + "->" + _newPickerIndex + ")";
        }
    }
}
