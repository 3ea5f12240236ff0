namespace ValbeVan
{
    /// <summary>
    /// Inserts an empty frame after the frame current at construction and selects it. Undo removes
    /// it and restores the old selection.
    /// </summary>
    public class AddBlankFrameCommand : Command
    {
        private readonly int _oldFrameNum;

        private readonly int _newFrameNum;

        public AddBlankFrameCommand()
        {
            // Captured here, so Redo reinserts the frame at the same index.
            _oldFrameNum = Editor.CurrentFrameNum;
            _newFrameNum = Editor.CurrentFrameNum + 1;
            CommandType = CommandType.AddBlankFrame;
        }

        public override void Begin()
        {
            Editor.FramePanel.AddBlankFrame(_newFrameNum);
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
            Editor.FramePanel.AddBlankFrame(_newFrameNum);
            Editor.FramePanel.SetCurrentFrameNum(_newFrameNum);
        }

        public override string ToString()
        {
            return "AddBlankFrameCommand: " + _newFrameNum;
        }
    }
}
