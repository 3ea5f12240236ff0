namespace ValbeVan
{
    /// <summary>
    /// Removes one frame. Begin cancels when it is the only frame, so an animation always keeps at
    /// least one.
    /// </summary>
    public class DeleteFrameCommand : Command
    {
        private readonly int _frameNum;

        private readonly FrameData _removedFrameData;

        private readonly int _oldFrameNum;

        private int _newFrameNum;

        public DeleteFrameCommand(int frameNum)
        {
            _frameNum = frameNum;
            // Kept from construction so Undo can reinsert it at _frameNum.
            _removedFrameData = Editor.Anim.Frames[frameNum];
            _oldFrameNum = Editor.CurrentFrameNum;
            CommandType = CommandType.DeleteFrame;
        }

        public override void Begin()
        {
            if (Editor.Anim.NumFrames == 1)
            {
                Cancel();
                return;
            }
            Editor.FramePanel.RemoveFrame(_frameNum);
            // Reads the current frame as RemoveFrame left it, and records it so Redo selects the
            // same one.
            _newFrameNum = Editor.CurrentFrameNum;
            Editor.FramePanel.SetCurrentFrameNum(_newFrameNum);
            Finish();
        }

        public override void Undo()
        {
            Editor.FramePanel.AddFrame(_frameNum, _removedFrameData);
            Editor.FramePanel.SetCurrentFrameNum(_oldFrameNum);
        }

        public override void Redo()
        {
            Editor.FramePanel.RemoveFrame(_frameNum);
            Editor.FramePanel.SetCurrentFrameNum(_newFrameNum);
        }

        public override string ToString()
        {
            return "DeleteFrameCommand: " + _frameNum;
        }
    }
}
