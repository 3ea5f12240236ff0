/*
 * Switches the current frame as an undoable step. The frame that was current at construction is
 * remembered so Undo can return to it, and Begin and Redo both pass the new frame to the frame
 * panel's setter.
 */
using UnityEngine;

namespace ValbeVan
{
    public class SetCurrentFrameNumCommand : Command
    {
        private readonly int _oldFrameNum;

        private readonly int _newFrameNum;

        public SetCurrentFrameNumCommand(int newFrameNum)
        {
            _oldFrameNum = Editor.CurrentFrameNum;
            _newFrameNum = newFrameNum;
            CommandType = CommandType.SetCurrentFrameNum;
        }

        public FramePanel FramePanel
        {
            get { return Editor.FramePanel; }
        }

        public SelectionHandler SelectionHandler
        {
            get { return Editor.SelectionHandler; }
        }

        public override void Begin()
        {
            // Choosing the frame that is already current cancels instead of recording a step.
            if (_oldFrameNum == _newFrameNum)
            {
                Cancel();
                return;
            }
            FramePanel.SetCurrentFrameNum(_newFrameNum);
            Finish();
        }

        public override void Undo()
        {
            FramePanel.SetCurrentFrameNum(_oldFrameNum);
        }

        public override void Redo()
        {
            FramePanel.SetCurrentFrameNum(_newFrameNum);
        }

        public override bool ShouldContinueUndoRedo(System.Collections.Generic.List<Command> commands)
        {
            // True only when the entry just before the last one in the list is also a frame
            // switch; fewer than two entries give false.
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
            // Label shows the switch, for example "SetCurrentFrameNumCommand (2->5)".
            return "SetCurrentFrameNumCommand (" + _oldFrameNum + "->" + _newFrameNum + ")";
        }
    }
}
