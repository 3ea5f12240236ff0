/*
 * Transposes the current layer across one of its diagonals into a new array. The pixels are copied
 * at construction for Undo, and Undo keeps the flipped array for Redo.
 */
using UnityEngine;

namespace ValbeVan
{
	public class FlipLayerDiagonallyCommand : Command
	{
		private readonly bool _horizontal;
		private readonly Color32[] _oldPixels;
		private Color32[] _newPixels; 

		public FlipLayerDiagonallyCommand(bool horizontal)
		{
			_horizontal = horizontal;
			
			_oldPixels = new Color32[Editor.Anim.Width * Editor.Anim.Height];
			Editor.CurrentLayerData.Pixels.CopyTo(_oldPixels, 0);
			CommandType = CommandType.FlipLayerDiagonally;
		}

		public override void Begin()
		{
			Flip(_horizontal);
			Finish();
		}

		private void Flip(bool horizontal)
		{
			int aW = Editor.Anim.Width;
			int aH = Editor.Anim.Height;
			Color32[] flippedArray = new Color32[aW * aH];
			for (int x = 0; x < aW; x++)
			{
				for (int y = 0; y < aH; y++)
				{
					IntVector2 newPixelPos = new IntVector2(x, y);
					// When false, each target (x,y) reads source (y,x). When true, it reads
					// (width-1-y, height-1-x). On a 4x4 canvas, target (0,1) reads (1,0) when
					// false and (2,3) when true.
					IntVector2 oldPixelPos = horizontal ? new IntVector2(Editor.Anim.Width - 1 - newPixelPos.y,
						Editor.Anim.Height - 1 - newPixelPos.x) : new IntVector2(newPixelPos.y, newPixelPos.x);
					
					// On a canvas that is not square the source can fall outside it. For example,
					// with width 4 and height 2, target (3,0) reads (0,3). Such targets keep the
					// default Color32, which has all channels at zero.
					if (Editor.CanvasPanel.IsPixelPosInBounds(oldPixelPos))
					{
						int index = Editor.CanvasPanel.GetGridIndexForPixelPos(newPixelPos);
						int oldIndex = Editor.CanvasPanel.GetGridIndexForPixelPos(oldPixelPos);
						flippedArray[index] = Editor.CurrentLayerData.Pixels[oldIndex];
					}
				}
			}

			Editor.CurrentLayerData.Pixels = flippedArray;
			Editor.RefreshAll = true;
		}

		public override void Undo()
		{
			// As in the plain flip, Redo relies on the array saved here.
			_newPixels = Editor.CurrentLayerData.Pixels;
			Editor.CurrentLayerData.Pixels = _oldPixels;
			Editor.RefreshAll = true;
		}

		public override void Redo()
		{
			Editor.CurrentLayerData.Pixels = _newPixels;
			Editor.RefreshAll = true;
		}

		public override string ToString()
		{
			return "FlipLayerDiagonallyCommand";
		}
	}
}
