/*
 * Merges every frame's layers into one layer made from the frame panel's flattened pixels. The
 * constructor records each frame's layer list, the current layer number and the hidden flag of
 * every layer. Undo reinstates these, and Redo reinstates the flattened layers created in Begin.
 * With fewer than two layers nothing is recorded and Begin cancels.
 */
using System.Collections.Generic;
using UnityEngine;

namespace ValbeVan
{
	public class FlattenLayersCommand : Command
	{
		/// <summary>
		/// One list per frame, holding that frame's layers in layer order.
		/// </summary>
		private readonly List<List<LayerData>> _oldLayers = new List<List<LayerData>>();
		private readonly int _oldCurrentLayerNum;
		private readonly List<bool> _wasHidden = new List<bool>(); 
		
		private readonly List<LayerData> _newLayers = new List<LayerData>();

		public FlattenLayersCommand()
		{
			CommandType = CommandType.FlattenLayers;

			if (Editor.Anim.NumLayers < 2)
			{
				// Returning early leaves all snapshot lists empty.
				return;
			}
			
			for (int i = 0; i < Editor.Anim.NumFrames; i++)
			{
				_oldLayers.Add(new List<LayerData>());
				for (int j = 0; j < Editor.Anim.NumLayers; j++)
				{
					_oldLayers[i].Add(Editor.Anim.Frames[i].Layers[j]);
				}
			}

			_oldCurrentLayerNum = Editor.CurrentLayerNum;

			for (int i = 0; i < Editor.Anim.NumLayers; i++)
			{
				_wasHidden.Add(Editor.LayerPanel.IsLayerHidden(i));
			}
		}
		
		public override void Begin()
		{
			if (Editor.Anim.NumLayers < 2)
			{
				Cancel();
				return;
			}
			
			for (int i = 0; i < Editor.Anim.NumFrames; i++)
			{
				// Each frame is flattened separately; the new layer is kept in _newLayers so Redo
				// can reuse it.
				Color32[] flattenedPixels = Editor.FramePanel.GetFlattenedPixels(i);
				LayerData flattenedLayer = new LayerData(flattenedPixels);
				_newLayers.Add(flattenedLayer);
				Editor.Anim.Frames[i].Layers = new List<LayerData>() { flattenedLayer };
			}

			// Only one layer remains, so the count becomes 1, no hidden flags are kept and layer 0
			// becomes current.
			Editor.Anim.NumLayers = 1;
			Editor.LayerPanel.HiddenLayers.Clear();
			
			Editor.LayerPanel.SetCurrentLayerNum(0);
			
			Editor.RefreshAll = true;
			
			Finish();
		}

		public override void Undo()
		{
			for (int i = 0; i < Editor.Anim.NumFrames; i++)
			{
				Editor.Anim.Frames[i].Layers = _oldLayers[i];
			}

			// The layer count comes from the first frame's saved list; every frame was saved with
			// the same count.
			Editor.Anim.NumLayers = _oldLayers[0].Count;
			for (int i = 0; i < _wasHidden.Count; i++)
			{
				Editor.LayerPanel.SetLayerHidden(i, _wasHidden[i]);
			}
			
			Editor.LayerPanel.SetCurrentLayerNum(_oldCurrentLayerNum);
			
			Editor.RefreshAll = true;
		}

		public override void Redo()
		{
			for (int i = 0; i < Editor.Anim.NumFrames; i++)
			{
				// Redo wraps the same flattened layer objects from Begin in new one-element lists.
				Editor.Anim.Frames[i].Layers = new List<LayerData>() { _newLayers[i] };
			}
			Editor.Anim.NumLayers = 1;
			Editor.LayerPanel.HiddenLayers.Clear();
			
			Editor.LayerPanel.SetCurrentLayerNum(0);
			
			Editor.RefreshAll = true;
		}

		public override string ToString()
		{
			return "FlattenLayers";
		}
	}
}
