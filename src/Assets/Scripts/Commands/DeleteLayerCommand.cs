/*
 * Removes the layer at one index from every frame and keeps each frame's removed layer in frame
 * order. It also records the current layer number and the layer's hidden flag, so Undo can put
 * everything back at the same index. Begin cancels when the animation has only one layer.
 */
using System.Collections.Generic;

namespace ValbeVan
{
	public class DeleteLayerCommand : Command
	{
		private readonly int _layerNumToRemove;
		private readonly List<LayerData> _removedLayerDatas = new List<LayerData>();
		private readonly int _oldCurrentLayerNum;
		private readonly bool _wasHidden;

		public DeleteLayerCommand(int layerNum)
		{
			CommandType = CommandType.DeleteLayer;
			
			_layerNumToRemove = layerNum;
			_oldCurrentLayerNum = Editor.CurrentLayerNum;
			_wasHidden = Editor.LayerPanel.IsLayerHidden(layerNum);
			foreach (FrameData fd in Editor.Anim.Frames)
			{
				// Gathered at construction, one entry per frame, in the same order
				// AddLayersToAllFrames receives them in Undo.
				_removedLayerDatas.Add(fd.Layers[layerNum]);
			}
		}

		public override void Begin()
		{
			if (Editor.Anim.NumLayers == 1)
			{
				Cancel(); // there must be at least one layer
				return;
			}
			Editor.LayerPanel.RemoveLayerFromAllFrames(_layerNumToRemove);
			Finish();
		}

		public override void Undo()
		{
			Editor.LayerPanel.AddLayersToAllFrames(_layerNumToRemove, _removedLayerDatas);
			// The current layer is restored after reinsertion, and the hidden flag is reapplied
			// only if the layer was hidden.
			Editor.LayerPanel.SetCurrentLayerNum(_oldCurrentLayerNum);
			if (_wasHidden)
			{
				Editor.LayerPanel.SetLayerHidden(_layerNumToRemove, true);
			}
		}

		public override void Redo()
		{
			Editor.LayerPanel.RemoveLayerFromAllFrames(_layerNumToRemove);
		}

		public override string ToString()
		{
			return "DeleteLayerCommand: " + _layerNumToRemove;
		}
	}
}
