namespace ValbeVan
{
    /// <summary>
    /// Inserts a copy of the current frame at a given position and makes it current.
    /// </summary>
    public class DuplicateFrameCommand : Command
    {
        private readonly FrameData _frameData;

        private readonly int _oldFrameNum;

        private readonly int _newFrameNum;

        public DuplicateFrameCommand(int newFrameNum)
        {
            // The copy is made at construction, so later edits to the source frame do not change
            // what Redo inserts.
            _frameData = new FrameData(Editor.CurrentFrameData);
            _oldFrameNum = Editor.CurrentFrameNum;
            _newFrameNum = newFrameNum;
            CommandType = CommandType.DuplicateFrame;
        }

        public override void Begin()
        {
            // Each insertion gets its own FrameData, so the stored copy itself is never handed to
            // the frame panel.
            Editor.FramePanel.AddFrame(_newFrameNum, new FrameData(_frameData));
            Editor.FramePanel.SetCurrentFrameNum(_newFrameNum);
            // Completes within Begin; this command has no Update phase.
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
            return "DuplicateFrameCommand (" + _oldFrameNum + "->" + _newFrameNum + ")";
        }
    }
}
