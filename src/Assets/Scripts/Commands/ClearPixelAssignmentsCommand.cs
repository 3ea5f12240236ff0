/*
 * Empties every pixel assignment of one frame and layer and resets the current data number to 0.
 * The constructor copies the layer's assignment dictionary and the current data number before
 * anything is cleared. Begin clears both and finishes straight away, so the command is recorded in
 * a single step. Undo puts back a copy of the saved state, and Redo clears again.
 */
using System.Collections.Generic;
using UnityEngine;

namespace ValbeVan
{
    // Has to be begun

    public class ClearPixelAssignmentsCommand : Command
    {
        private readonly int _frameNum;
        private readonly int _layerNum;

        /// <summary>
        /// Copy of the layer's assignments taken at construction, keyed by grid index.
        /// </summary>
        private readonly Dictionary<int, PixelAssignmentData> _oldPixelAssignments;
        private readonly int _oldCurrentDataNum;

        public ClearPixelAssignmentsCommand(int frameNum, int layerNum)
        {
            _frameNum = frameNum;
            _layerNum = layerNum;
            // A new dictionary is built here because Begin clears the live one in place, which
            // would otherwise empty this snapshot too.
            _oldPixelAssignments = new Dictionary<int, PixelAssignmentData>(Editor.Anim.Frames[_frameNum].Layers[_layerNum].PixelAssignments);
            _oldCurrentDataNum = Editor.PixelAssignmentHandler.CurrentDataNum;
            this.CommandType = CommandType.ClearLayerPixels;

        }

        public override void Begin()
        {
            Editor.Anim.Frames[_frameNum].Layers[_layerNum].PixelAssignments.Clear();
            Editor.PixelAssignmentHandler.SetCurrentDataNum(0);
            Finish();

        }

        public override void Undo()
        {
            // Undo assigns a fresh copy rather than the snapshot itself, so later edits cannot
            // alter it and undo can run again after a redo.
            Editor.Anim.Frames[_frameNum].Layers[_layerNum].PixelAssignments = new Dictionary<int, PixelAssignmentData>(_oldPixelAssignments);
            Editor.PixelAssignmentHandler.SetCurrentDataNum(_oldCurrentDataNum);

        }

        public override void Redo()
        {
            Editor.Anim.Frames[_frameNum].Layers[_layerNum].PixelAssignments.Clear();
            Editor.PixelAssignmentHandler.SetCurrentDataNum(0);

        }

        public override void Cancel()
        {
            base.Cancel();
        }

        public override void Finish()
        {
            base.Finish();
        }

        public override bool ShouldContinueUndoRedo(List<Command> commands)
        {
            // Returns true only when the list holds two or more commands and the second-to-last
            // has this same command type; with zero or one command it returns false.
            if(commands.Count > 1)
            {
                Command prevCommand = commands[commands.Count - 2];
                if (prevCommand.CommandType == CommandType)
                    return true;
            }
            return false;

        }

        public override string ToString()
        {
            return "ClearPixelAssignmentsCommand";
        }
    }
}
