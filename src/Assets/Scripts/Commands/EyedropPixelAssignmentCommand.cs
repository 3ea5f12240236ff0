using UnityEngine;

namespace ValbeVan
{
    public class EyedropPixelAssignmentCommand : Command
    {
        private readonly int _oldCurrentDataNum;
        private int _newCurrentDataNum;
        private readonly IntVector2 _pixelPos;

        public EyedropPixelAssignmentCommand(IntVector2 pixelPos)
        {
            // Read at construction, so it is the number that was current before the eyedrop.
            _oldCurrentDataNum = PixelAssignmentHandler.CurrentDataNum;
            _pixelPos = pixelPos;
            this.CommandType = CommandType.EyedropPixelAssignment;
        }

        public PixelAssignmentHandler PixelAssignmentHandler { get { return Editor.PixelAssignmentHandler; } }

        public override void Begin()
        {
            int foundDataNum = -1;

            // Search all layers, out of the current frame, in descending order of layer number for the first tile at pixelPos to eyedrop
            for (int i = Editor.CurrentFrameData.Layers.Count - 1; i >= 0; i--)
            {
                foundDataNum = PixelAssignmentHandler.GetAssignedDataIndex(Editor.CurrentFrameNum, i, Editor.CanvasPanel.GetGridIndexForPixelPos(_pixelPos));
                if (foundDataNum != -1)
                    break;
            }
            // No assignment on any layer: the tool becomes the eraser and the command cancels,
            // leaving the tool change in place.
            if (foundDataNum == -1)
            {
                Editor.MenuPanel.SetToolMode(ToolMode.Eraser);
                Cancel();
                return;
            }
            else
            {
                // Only the eraser is switched to the brush; any other tool mode stays as it was.
                if (Editor.MenuPanel.CurrentToolMode == ToolMode.Eraser)
                    Editor.MenuPanel.SetToolMode(ToolMode.Brush);
                // The tool switch above has already happened even when this cancels.
                if (_oldCurrentDataNum == foundDataNum)
                {
                    Cancel();
                    return;
                }

                PixelAssignmentHandler.SetCurrentDataNum(foundDataNum);
                _newCurrentDataNum = foundDataNum;
                Finish();
            }
        }

        public override void Undo()
        {
            PixelAssignmentHandler.SetCurrentDataNum(_oldCurrentDataNum);
        }

        public override void Redo()
        {
            PixelAssignmentHandler.SetCurrentDataNum(_newCurrentDataNum);
        }

        public override bool ShouldContinueUndoRedo(System.Collections.Generic.List<Command> commands)
        {
            if (commands.Count > 1)
            {
                // True only when two or more commands exist and the second-to-last is of the same
                // type.
                Command prevCommand = commands[commands.Count - 2];
                if (prevCommand.CommandType == CommandType)
                    return true;
            }
            return false;

        }

        public override string ToString()
        {
            // For example "(3->7)". When the command was cancelled, _newCurrentDataNum is never
            // set, so it prints 0.
            return "EyedropPixelAssignmentCommand (" + _oldCurrentDataNum + "->" + _newCurrentDataNum + ")";
        }
    }
}
