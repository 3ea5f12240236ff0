/*
 * Picks up the weight under a canvas pixel and makes it the current brush percent, as an undoable
 * step. Begin also changes the tool: a lookup result of -1 selects the eraser and cancels, and a
 * pick made while the eraser is active switches back to the brush. Undo and Redo restore only the
 * percent, not the tool mode.
 */
using UnityEngine;

namespace ValbeVan
{
    public class EyedropHpWeightCommand : Command
    {
        private readonly int _oldCurrentHpWeight;
        private int _newCurrentHpWeight;
        readonly IntVector2 _pixelPos;

        public EyedropHpWeightCommand(IntVector2 pixelPos)
        {
            _oldCurrentHpWeight = HpWeightHandler.CurrentWeightPercent;
            _pixelPos = pixelPos;
            CommandType = CommandType.EyedropPixelAssignment;
        }

        public CanvasPanel CanvasPanel
        {
            get { return ValbeVan.Editor.Instance.CanvasPanel; }
        }

        public HpWeightHandler HpWeightHandler
        {
            get { return ValbeVan.Editor.Instance.HpWeightHandler; }
        }

        public override void Begin()
        {
            var weight = HpWeightHandler.GetWeightForPixelPos(_pixelPos);
            if (weight == -1)
            {
                Editor.MenuPanel.SetToolMode(ToolMode.Eraser);
                Cancel();
                return;
            }
            if (Editor.MenuPanel.CurrentToolMode == ToolMode.Eraser)
            {
                Editor.MenuPanel.SetToolMode(ToolMode.Brush);
            }
            // Picking the percent already in use cancels, but a switch from eraser to brush made
            // just above stays in effect.
            if (_oldCurrentHpWeight == weight)
            {
                Cancel();
                return;
            }
            HpWeightHandler.CurrentWeightPercent = weight;
            _newCurrentHpWeight = weight;
            Finish();
        }

        public override void Undo()
        {
            HpWeightHandler.CurrentWeightPercent = _oldCurrentHpWeight;
        }

        public override void Redo()
        {
            HpWeightHandler.CurrentWeightPercent = _newCurrentHpWeight;
        }

        public override bool ShouldContinueUndoRedo(System.Collections.Generic.List<Command> commands)
        {
            // Returns true only when the entry just before the last one in the list has the same
            // command type; lists with fewer than two entries give false.
            if (commands.Count > 1)
            {
                var prevCommand = commands[commands.Count - 2];
                if (prevCommand.CommandType == CommandType)
                {
                    return true;
                }
            }
            return false;
        }

        public override string ToString()
        {
            return "EyedropHpWeightCommand (" + _oldCurrentHpWeight +"->" + _newCurrentHpWeight + ")";
        }
    }
}
