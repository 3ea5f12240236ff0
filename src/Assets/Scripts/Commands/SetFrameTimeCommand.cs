/*
 * Changes the display time of one frame as an undoable step. The old time is read from the frame
 * at construction, so frameNum must already index an existing frame. Undo and Redo write the
 * stored value back and set the editor's refresh-all flag.
 */
using UnityEngine;

namespace ValbeVan
{
    public class SetFrameTimeCommand : Command
    {
        private readonly int _frameNum;
        private readonly float _oldFrameTime;
        private readonly float _newFrameTime;

        public SetFrameTimeCommand(int frameNum, float frameTime)
        {
            CommandType = CommandType.SetFrameTime;
            _frameNum = frameNum;
            _oldFrameTime = Editor.Anim.Frames[frameNum].Time;
            _newFrameTime = frameTime;
        }

        public override void Begin()
        {
            // Exact float comparison: setting the same time cancels, but any different value,
            // however small the gap, is recorded.
            if (_oldFrameTime.Equals(_newFrameTime))
            {
                Cancel();
                return;
            }
            Editor.Anim.Frames[_frameNum].Time = _newFrameTime;
            Finish();
        }

        public override void Undo()
        {
            Editor.Anim.Frames[_frameNum].Time = _oldFrameTime;
            Editor.RefreshAll = true;
        }

        public override void Redo()
        {
            Editor.Anim.Frames[_frameNum].Time = _newFrameTime;
            Editor.RefreshAll = true;
        }

        public override bool ShouldContinueUndoRedo(System.Collections.Generic.List<Command> commands)
        {
            // Returns true when the entry just before the last one in the list has the same
            // command type; fewer than two entries give false.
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
            return "SetFrameTimeCommand (" + _oldFrameTime + "->" + _newFrameTime + ")";
        }
    }
}
