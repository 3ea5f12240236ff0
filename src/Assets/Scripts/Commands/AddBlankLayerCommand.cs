/*
 * Adds an empty layer at a given index to every frame and makes a chosen layer current, as one
 * undoable step. Undo removes the added layer and returns to the layer that was current when the
 * command was built. Redo repeats what Begin does.
 */
namespace ValbeVan
{
    public class AddBlankLayerCommand : Command
    {
        private readonly int _newLayerNum;

        private readonly int _newCurrentLayerNum;

        private readonly int _oldCurrentLayerNum;

        public AddBlankLayerCommand(int newLayerNum, int newCurrentLayerNum)
        {
            CommandType = CommandType.AddBlankLayer;
            _newLayerNum = newLayerNum;
            _newCurrentLayerNum = newCurrentLayerNum;
            // Read in the constructor rather than in Begin, so it records the layer that was
            // current before any change.
            _oldCurrentLayerNum = Editor.CurrentLayerNum;
        }

        public override void Begin()
        {
            Editor.LayerPanel.AddBlankLayerToAllFrames(_newLayerNum);
            Editor.LayerPanel.SetCurrentLayerNum(_newCurrentLayerNum);
            Finish();
        }

        public override void Undo()
        {
            Editor.LayerPanel.RemoveLayerFromAllFrames(_newLayerNum);
            Editor.LayerPanel.SetCurrentLayerNum(_oldCurrentLayerNum);
        }

        public override void Redo()
        {
            Editor.LayerPanel.AddBlankLayerToAllFrames(_newLayerNum);
            Editor.LayerPanel.SetCurrentLayerNum(_newCurrentLayerNum);
        }

        public override string ToString()
        {
            return "AddBlankLayerCommand";
        }
    }
}
