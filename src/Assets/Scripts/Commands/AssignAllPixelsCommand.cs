/*
 * Assigns a data number to each visible (alpha above zero) pixel of the current layer that has no
 * assignment yet. When a selection is active, only the pixels inside the selection rectangles are
 * considered; otherwise the whole canvas is scanned. Begin does all the work in one pass and then
 * calls Finish, which snapshots the resulting assignment dictionary and the handler's current data
 * number. Undo and Redo put copies of the before and after snapshots back into the layer. Before
 * every assignment, DetermineNextAssignmentNum moves the candidate number past any value already
 * stored as a pixelDataIndex.
 */
using System.Collections.Generic;

namespace ValbeVan
{
	public class AssignAllPixelsCommand : Command
	{
		/// <summary>
		/// Copied in the constructor, so Undo returns to the state from when the command was
		/// created, not from when Begin ran.
		/// </summary>
		private readonly Dictionary<int, PixelAssignmentData> _oldAssignments;
		private Dictionary<int, PixelAssignmentData> _newAssignments;
		
		private readonly int _oldCurrentDataNum;
		private int _newCurrentDataNum;
		
		/// <summary>
		/// Starts at zero for each command, so the search for a free number always begins at 0.
		/// </summary>
		private int _currAssignmentNum;
		
		public AssignAllPixelsCommand()
		{
			_oldAssignments = new Dictionary<int, PixelAssignmentData>(Editor.CurrentLayerData.PixelAssignments);
			_oldCurrentDataNum = Editor.PixelAssignmentHandler.CurrentDataNum;
			CommandType = CommandType.AssignAllPixels;
		}
		
		public CanvasPanel CanvasPanel
		{
			get { return Editor.Instance.CanvasPanel; }
		}
		
		public PixelAssignmentHandler PixelAssignmentHandler
		{
			get { return Editor.Instance.PixelAssignmentHandler; }
		}

		public override void Begin()
		{
			// Finds the first free number before the first pixel is assigned.
			DetermineNextAssignmentNum();
			
			if (Editor.SelectionHandler.IsSelectionActive)
			{
				foreach (IntRect selectionRect in Editor.SelectionHandler.SelectionRects)
				{
					// Both bounds are inclusive, so yMin and yMax rows (and xMin and xMax columns)
					// are all visited.
					for (int y = selectionRect.yMin; y <= selectionRect.yMax; y++)
					{
						for (int x = selectionRect.xMin; x <= selectionRect.xMax; x++)
						{
							int index = Editor.CanvasPanel.GetGridIndexForPixelPos(x, y);
							// Transparent pixels and pixels that already have an assignment are
							// skipped, so existing assignments are never overwritten.
							if (Editor.CurrentLayerData.Pixels[index].a > 0 && !Editor.CurrentLayerData.PixelAssignments.ContainsKey(index))
							{
								PixelAssignmentHandler.AssignPixel(Editor.CurrentFrameNum, Editor.CurrentLayerNum, index, _currAssignmentNum);
								DetermineNextAssignmentNum();
							}
						}
					}
				}
			}
			else
			{
				// Here the loop counter is the grid index itself, covering Width*Height cells in
				// storage order.
				for (int i = 0; i < Editor.Anim.Width*Editor.Anim.Height; i++)
				{
					if (Editor.CurrentLayerData.Pixels[i].a > 0 && !Editor.CurrentLayerData.PixelAssignments.ContainsKey(i))
					{
						PixelAssignmentHandler.AssignPixel(Editor.CurrentFrameNum, Editor.CurrentLayerNum, i, _currAssignmentNum);
						DetermineNextAssignmentNum();
					}
				}
			}

			
			
			Finish();
		}
		
		private void DetermineNextAssignmentNum()
		{
			// Linear scan for each candidate: with used indices {0,1,3}, 0 is found, then 1 is
			// found, then 2 is not found, so the loop stops at 2.
			while (true)
			{
				bool found = false;
				foreach (KeyValuePair<int, PixelAssignmentData> pad in Editor.CurrentLayerData.PixelAssignments)
				{
					if (pad.Value.pixelDataIndex == _currAssignmentNum)
					{
						found = true;
						break;
					}
				}
				if (!found)
				{
					break;
				}
				_currAssignmentNum++;
			}
		}

		public override void Finish()
		{
			// Taken after the pass so Redo can restore the finished result without repeating the
			// scan.
			_newAssignments = new Dictionary<int, PixelAssignmentData>(Editor.CurrentLayerData.PixelAssignments);
			_newCurrentDataNum = Editor.PixelAssignmentHandler.CurrentDataNum;
			
			base.Finish();
		}

		public override void Undo()
		{
			// A fresh copy is installed so that later edits to the layer cannot alter the stored
			// snapshot.
			Editor.CurrentLayerData.PixelAssignments = new Dictionary<int, PixelAssignmentData>(_oldAssignments);
			Editor.PixelAssignmentHandler.SetCurrentDataNum(_oldCurrentDataNum);
		}

		public override void Redo()
		{
			Editor.CurrentLayerData.PixelAssignments = new Dictionary<int, PixelAssignmentData>(_newAssignments);
			Editor.PixelAssignmentHandler.SetCurrentDataNum(_newCurrentDataNum);
		}

		public override string ToString()
		{
			return "AssignAllPixelsCommand";
		}
	}
}
