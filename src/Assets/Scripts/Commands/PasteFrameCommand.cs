/*
 * Inserts a stored frame directly after the current frame and makes it current, as an undoable
 * step. Undo removes that frame and returns to the frame that was current at construction.
 */
namespace ValbeVan
{
    public class PasteFrameCommand : Command
    {
        private readonly FrameData _frameData;

        private readonly int _oldFrameNum;

        private readonly int _newFrameNum;

        public PasteFrameCommand(FrameCopyData copyData)
        {
            _frameData = copyData.frameData;
            _oldFrameNum = Editor.CurrentFrameNum;
            // Slot just after the current frame: with frame 3 current, the paste lands at 4.
            _newFrameNum = Editor.CurrentFrameNum + 1;
            CommandType = CommandType.PasteFrame;
        }

        public override void Begin()
        {
            // A new FrameData is built from the stored one on Begin and on every Redo, so each
            // insertion gets its own instance.
            Editor.FramePanel.AddFrame(_newFrameNum, new FrameData(_frameData));
            Editor.FramePanel.SetCurrentFrameNum(_newFrameNum);
            Finish();
        }

        public override void Undo()
        {
            Editor.FramePanel.RemoveFrame(_newFrameNum);
            Editor.FramePanel.SetCurrentFrameNum(_oldFrameNum);
        }

        public override void Redo()
        {
            Editor.FramePanel.AddFrame(_newFrameNum, new FrameData(_frameData));
            Editor.FramePanel.SetCurrentFrameNum(_newFrameNum);
        }

        public override string ToString()
        {
            return "PasteFrameCommand";
        }
    }
}
