namespace ValbeVan
{
    /// <summary>
    /// Sets all four mirror flags together. The old values are captured at construction, so Undo
    /// restores that exact state.
    /// </summary>
    public class SwitchMirrorModeCommand : Command
    {
        private readonly bool _oldMirrorX;
        private readonly bool _oldMirrorY;
        private readonly bool _oldMirrorDiamondX;
        private readonly bool _oldMirrorDiamondY;

        private readonly bool _newMirrorX;
        private readonly bool _newMirrorY;
        private readonly bool _newMirrorDiamondX;
        private readonly bool _newMirrorDiamondY;

        /// <summary>
        /// The arguments are the complete target state, not a toggle. The Toggle helpers pass the
        /// current values for the flags they leave alone.
        /// </summary>
        public SwitchMirrorModeCommand(bool mirrorX, bool mirrorY, bool mirrorDiamondX, bool mirrorDiamondY)
        {
            _oldMirrorX = MirroringHandler.MirrorX;
            _oldMirrorY = MirroringHandler.MirrorY;
            _oldMirrorDiamondX = MirroringHandler.MirrorDiamondX;
            _oldMirrorDiamondY = MirroringHandler.MirrorDiamondY;
            _newMirrorX = mirrorX;
            _newMirrorY = mirrorY;
            _newMirrorDiamondX = mirrorDiamondX;
            _newMirrorDiamondY = mirrorDiamondY;
            CommandType = CommandType.SwitchMirrorMode;
        }

        public MirroringHandler MirroringHandler { get { return Editor.MirroringHandler; } }

        public override void Begin()
        {
            // When nothing changes, the command is cancelled instead of finished.
            if (_oldMirrorX == _newMirrorX && _oldMirrorY == _newMirrorY
                && _oldMirrorDiamondX == _newMirrorDiamondX && _oldMirrorDiamondY == _newMirrorDiamondY)
            {
                Cancel();
                return;
            }
            SetMirrors(_newMirrorX, _newMirrorY, _newMirrorDiamondX, _newMirrorDiamondY);
            Finish();
        }

        private void SetMirrors(bool mirrorX, bool mirrorY, bool mirrorDiamondX, bool mirrorDiamondY)
        {
            MirroringHandler.MirrorX = mirrorX;
            MirroringHandler.MirrorY = mirrorY;
            MirroringHandler.MirrorDiamondX = mirrorDiamondX;
            MirroringHandler.MirrorDiamondY = mirrorDiamondY;
        }

        public override void Undo()
        {
            SetMirrors(_oldMirrorX, _oldMirrorY, _oldMirrorDiamondX, _oldMirrorDiamondY);
        }

        public override void Redo()
        {
            SetMirrors(_newMirrorX, _newMirrorY, _newMirrorDiamondX, _newMirrorDiamondY);
        }

        public override string ToString()
        {
            // Only the new state is shown.
            return "SwitchMirrorModeCommand (" + _newMirrorX + ", " + _newMirrorY + ", " + _newMirrorDiamondX + ", " + _newMirrorDiamondY + ")";
        }
    }
}
