/*
 * Picks the color shown at one pixel: it looks through the visible layers of the current frame
 * from the last index down and takes the first pixel with non-zero alpha. That color becomes the
 * current color and the swatch color, and the color picker selects it when one of its hue pages
 * produces it. The previous color and picker indices are captured in the constructor, so Undo can
 * put them back. The whole action happens in Begin, which either cancels or finishes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;


namespace ValbeVan
{
	public class EyedropperCommand : Command
	{
	    public ColorPickerPanel ColorPickerPanel { get { return Editor.ColorPickerPanel; } }
        public SwatchPanel SwatchPanel { get { return Editor.SwatchPanel; } }

        /// <summary>
        /// These are captured at construction time, so the command has to be created before
        /// anything changes the current color or the picker selection.
        /// </summary>
        private readonly Color32 _oldColor;
        private readonly int _oldPickerIndex;
        private readonly int _oldHueIndex;

        private Color32 _newColor;
        private int _newPickerIndex;
        private int _newHueIndex;
	    private readonly IntVector2 _pixelPos;

        public EyedropperCommand(IntVector2 pixelPos)
        {
            _pixelPos = pixelPos;
            _oldColor = Editor.Anim.Settings.CurrentColor;
            _oldPickerIndex = Editor.ColorPickerPanel.SelectedPickerColorIndex;
            _oldHueIndex = Editor.ColorPickerPanel.SelectedHueIndex;  
            CommandType = CommandType.EyeDropper;
        }

        public override void Begin()
        {
            //get the pixel at that pos going from the last index to the first
            Color32 pixel = new Color32(0,0,0,0);
			// Layers are walked from the highest index down to 0, and hidden layers are skipped.
			// The loop stops at the first pixel with alpha above 0. If no visible layer has such a
			// pixel, the last value read has zero alpha, and so does the initial value when no
			// layer is read.
			for(int layerNum = Editor.CurrentFrameData.Layers.Count - 1; layerNum >= 0; layerNum--)
			{
				if(!Editor.LayerPanel.IsLayerHidden(layerNum))
				{				 
					pixel = Editor.CurrentFrameData.Layers[layerNum].Pixels[Editor.CanvasPanel.GetGridIndexForPixelPos(_pixelPos)];
					if(pixel.a > 0)
						break;
				}
			}
            //cancel if the pixel is transparent
            if (pixel.a == 0)
            {
                // Sampling a transparent pixel switches to the eraser tool and cancels, so no
                // color change enters the undo history.
                Editor.MenuPanel.SetToolMode(ToolMode.Eraser);
                Cancel();
                return;
            }
            // An opaque sample switches from the eraser back to the brush, so the picked color can
            // be painted at once.
            if(Editor.MenuPanel.CurrentToolMode == ToolMode.Eraser)
            {
                Editor.MenuPanel.SetToolMode(ToolMode.Brush);
            }
            _newColor = pixel;
            //cancel if the color is already selected
            if (_newColor.Equals(_oldColor))
            {
                Cancel();
                return;
            }

            // The value -1 marks "not found" for both indices until one of the searches below
            // matches.
            _newPickerIndex = -1;
            _newHueIndex = -1;

            //If the color is in the currently generated picker colors, then we can just set the index

            for (int i = 0; i < ColorPickerPanel.PickerColors.Length; i++)
            {
                // A match in the current picker colors sets only _newPickerIndex. _newHueIndex
                // stays at -1, and the check below later replaces it with the old hue.
                if (_newColor.Equals(ColorPickerPanel.PickerColors[i]))
                {
                    _newPickerIndex = i;
                    break;
                }
            }

            //Otherwise, we have to check all hue indices which will generate picker colors, seeing if there's a match

            if (_newPickerIndex == -1)
            {
                // Each hue index regenerates the picker colors before they are compared, so after
                // a failed search PickerColors holds the colors of the last hue tried. The outer
                // loop stops at the first hue that contains an exact match.
                for (int hueIndex = 0; hueIndex < ColorPickerPanel.HueColors.Length; hueIndex++)
                {
                    ColorPickerPanel.GeneratePickerColorsForHueIndex(hueIndex);
                    for (int pickerIndex = 0; pickerIndex < ColorPickerPanel.PickerColors.Length; pickerIndex++)
                    {
                        if (_newColor.Equals(ColorPickerPanel.PickerColors[pickerIndex]))
                        {
                            _newPickerIndex = pickerIndex;
                            _newHueIndex = hueIndex;
                            break;
                        }
                    }
                    if (_newHueIndex != -1)
                    {
                        //found a match so break out
                        break;
                    }
                }
            }
            // The hue index is still -1 either when the match was in the current picker or when no
            // hue matched. In both cases the old hue is kept, and the picker index may stay at -1.
            if (_newHueIndex == -1)
            {
                _newHueIndex = _oldHueIndex;
            }
            ColorPickerPanel.SetSelectedHueIndex(_newHueIndex);
            ColorPickerPanel.SetSelectedPickerIndex(_newPickerIndex);
            Editor.Anim.Settings.CurrentColor = _newColor;
            SwatchPanel.SetColorA(_newColor);
            Finish();
        }

        public override void Undo()
        {
            ColorPickerPanel.SetSelectedHueIndex(_oldHueIndex);
            ColorPickerPanel.SetSelectedPickerIndex(_oldPickerIndex);
            Editor.Anim.Settings.CurrentColor = _oldColor;
            SwatchPanel.SetColorA(_oldColor);
        }

        public override void Redo()
        {
            ColorPickerPanel.SetSelectedHueIndex(_newHueIndex);
            ColorPickerPanel.SetSelectedPickerIndex(_newPickerIndex);
            Editor.Anim.Settings.CurrentColor = _newColor;
            SwatchPanel.SetColorA(_newColor);
        }

        /// <summary>
        /// Returns true only when the list has at least two entries and the entry second from the
        /// end has the same command type as this one.
        /// </summary>
        public override bool ShouldContinueUndoRedo(List<Command> commands)
        {
            if(commands.Count > 1)
            {
                Command peekCommand = commands[commands.Count - 2];
                if (peekCommand.CommandType == CommandType)
                    return true;
            }
            return false;
        }

        public override string ToString()
        {
            return "EyedropperCommand (" + _newColor + ")";
        }
	}
}
