/*
 * Clears one layer of one frame by making every pixel transparent and removing all of its pixel
 * assignments. A copy of the layer made at construction lets Undo restore it. Begin applies the
 * change at once and finishes, and Redo repeats it. Every path sets the layer-changed and
 * frame-changed flags.
 */
using System.Collections.Generic;
using UnityEngine;

namespace ValbeVan
{
	public class ClearLayerCommand : Command
	{
		private readonly int _frameNum;
		private readonly int _layerNum;
		private readonly LayerData _oldLayerData;

		public ClearLayerCommand(int frameNum, int layerNum)
		{
			_frameNum = frameNum;
			_layerNum = layerNum;
			
			// Taken before Begin runs, so it holds the pixels and assignments as they were before
			// clearing.
			_oldLayerData = new LayerData(Editor.Anim.Frames[frameNum].Layers[layerNum]);
			CommandType = CommandType.ClearLayerPixels;
		}
		
		public override void Begin()
		{
			for (int i = 0; i < Editor.Anim.Frames[_frameNum].Layers[_layerNum].Pixels.Length; i++)
			{
				Editor.Anim.Frames[_frameNum].Layers[_layerNum].Pixels[i] = Color.clear;
			}
			Editor.Anim.Frames[_frameNum].Layers[_layerNum].PixelAssignments.Clear();
			
			Editor.CurrentLayerContentsChanged = true;
			Editor.CurrentFrameContentsChanged = true;
			
			Finish();
		}

		public override void Undo()
		{
			// A new LayerData built from the snapshot is installed, not the snapshot itself.
			Editor.Anim.Frames[_frameNum].Layers[_layerNum] = new LayerData(_oldLayerData);
			Editor.CurrentLayerContentsChanged = true;
			Editor.CurrentFrameContentsChanged = true;
		}

		public override void Redo()
		{
			for (int i = 0; i < Editor.Anim.Frames[_frameNum].Layers[_layerNum].Pixels.Length; i++)
			{
				Editor.Anim.Frames[_frameNum].Layers[_layerNum].Pixels[i] = Color.clear;
			}
			Editor.Anim.Frames[_frameNum].Layers[_layerNum].PixelAssignments.Clear();
			
			Editor.CurrentLayerContentsChanged = true;
			Editor.CurrentFrameContentsChanged = true;
		}

		public override void Cancel()
		{
			base.Cancel();
		}

		public override void Finish()
		{
			base.Finish();
		}

		
		/// <summary>
		/// Returns true only when the second-to-last command in the list has the same type. For
		/// example, [SetLayer, Clear, Clear] gives true, while a list with fewer than two commands
		/// gives false.
		/// </summary>
		public override bool ShouldContinueUndoRedo(List<Command> commands)
		{
			if (commands.Count > 1)
			{
				Command lastCommand = commands[commands.Count - 2];
				if (lastCommand.CommandType == CommandType)
				{
					return true;
				}
			}

			return false;
		}

		public override string ToString()
		{
			return "ClearLayerPixelsCommand";
		}
	}
}
