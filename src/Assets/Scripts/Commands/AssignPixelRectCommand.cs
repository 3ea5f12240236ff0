/*
 * Interactive rectangle tool that starts at a given pixel and follows the mouse until the right
 * button is released. It shows the rectangle as the only selection rectangle and numbers the
 * visible pixels inside it with consecutive data numbers. Each time the mouse reaches a new pixel,
 * RefreshAssignments first restores the assignments captured at construction, then assigns numbers
 * row by row starting from the handler's starting number. On release, the command cancels if there
 * was no earlier selection and the rectangle is empty; otherwise it finishes. Finish records the
 * assignments, data number and selection for Redo, while Undo and Cancel restore the captured
 * selection and assignments.
 */
using System.Collections.Generic;
using UnityEngine;

namespace ValbeVan
{
	public class AssignPixelRectCommand : Command
	{
		private IntVector2 _startPixelPos;
		private IntVector2 _lastMousePixelPos;
		
		private readonly bool _hadOldSelection;
		private readonly List<IntRect> _oldSelectionRects;
		private List<IntRect> _newSelectionRects;
		private IntRect _rect;

		private readonly Dictionary<int, PixelAssignmentData> _oldPixelAssignments;
		private Dictionary<int, PixelAssignmentData> _newAssignments;
		
		/// <summary>
		/// Every refresh starts numbering from this value, so redrawing the rectangle reuses the
		/// same range instead of using up new numbers.
		/// </summary>
		private readonly int _startingPixelNum;
		private int _newCurrentDataNum;

		public AssignPixelRectCommand(IntVector2 pixelPos)
		{
			_startPixelPos = pixelPos;

			_hadOldSelection = Editor.SelectionHandler.IsSelectionActive;
			_oldSelectionRects = new List<IntRect>();
			_oldSelectionRects.AddRange(Editor.SelectionHandler.SelectionRects);
			
			_oldPixelAssignments = new Dictionary<int, PixelAssignmentData>(Editor.CurrentLayerData.PixelAssignments);
			_startingPixelNum = PixelAssignmentHandler.CurrentDataNum;

			CommandType = CommandType.AssignPixelRect;
		}
		
		public CanvasPanel CanvasPanel
		{
			get { return Editor.CanvasPanel; }
		}
		
		public SelectionHandler SelectionHandler
		{
			get { return Editor.SelectionHandler; }
		}

		public PixelAssignmentHandler PixelAssignmentHandler
		{
			get { return Editor.PixelAssignmentHandler; }
		}
		
		public override void Begin()
		{
			// The selection is switched on at the start so the rectangle is visible while
			// dragging.
			SelectionHandler.IsSelectionActive = true;
		}

		public override void Update(float dt)
		{
			if (Input.GetMouseButtonUp((int)MouseButton.Right))
			{
				// With no earlier selection, a zero-width or zero-height rectangle counts as
				// nothing done, and Cancel rolls everything back through Undo.
				if (_hadOldSelection == false && (_rect.width == 0 || _rect.height == 0))
				{
					Cancel();
				}
				else
				{
					Finish();
				}
				return;
			}

			// Out-of-bounds positions are allowed so dragging past the canvas edge still gives
			// coordinates; they are clamped further down.
			IntVector2 mousePixelPos = CanvasPanel.GetOutOfBoundsPixelPosForMousePos(CanvasPanel.MousePosAABB);
			
			// Each branch puts the origin at the smaller coordinate on each axis and sets the size
			// to the difference plus 2. For example, start (5,5) and mouse (3,2) give origin (3,2)
			// and size (4,5).
			if (mousePixelPos.x < _startPixelPos.x)
			{
				if (mousePixelPos.y < _startPixelPos.y)
				{
					_rect = new IntRect(mousePixelPos,
						_startPixelPos - mousePixelPos + new IntVector2(2, 2));
				}
				else
				{
					_rect = new IntRect(mousePixelPos.x, _startPixelPos.y,
						_startPixelPos.x - mousePixelPos.x + 2, mousePixelPos.y - _startPixelPos.y + 2);
				}
			}
			else
			{
				if (mousePixelPos.y > _startPixelPos.y)
				{
					_rect = new IntRect(_startPixelPos, mousePixelPos - _startPixelPos + new IntVector2(2, 2));
				}
				else
				{
					_rect = new IntRect(_startPixelPos.x, mousePixelPos.y, mousePixelPos.x - _startPixelPos.x + 2,
						_startPixelPos.y - mousePixelPos.y + 2);
				}
			}
			
			

			// The rectangle is rebuilt every frame, but clamping, selection and renumbering happen
			// only when the mouse pixel changes.
			if (!mousePixelPos.Equals(_lastMousePixelPos))
			{
				_lastMousePixelPos = mousePixelPos;
				
				// Clamps the origin into the canvas and limits the width and height to the room
				// left before the edge. All arguments read the unclamped _rect, because _rect is
				// only replaced once the constructor returns.
				_rect = new IntRect(Mathf.Clamp(_rect.xMin, 0, Editor.Anim.Width - 1),
					Mathf.Clamp(_rect.yMin, 0, Editor.Anim.Height - 1),
					Mathf.Clamp(_rect.xMax - Mathf.Max(_rect.xMin, 0), 0, Editor.Anim.Width - _rect.xMin),
					Mathf.Clamp(_rect.yMax - Mathf.Max(_rect.yMin, 0), 0, Editor.Anim.Height - _rect.yMin));

				SelectionHandler.SelectionRects = new List<IntRect>() { _rect };

				RefreshAssignments(_rect);
			}

			
		}

		private void RefreshAssignments(IntRect rect)
		{
			// Restoring the starting snapshot first keeps assignments made at earlier mouse
			// positions from piling up.
			Editor.CurrentLayerData.PixelAssignments = new Dictionary<int, PixelAssignmentData>(_oldPixelAssignments);
			
			int pixelNum = _startingPixelNum;

			// Row-major walk in which pixelNum advances only on visible pixels. For example,
			// starting at 10 with three visible pixels, they get 10, 11 and 12.
			for (int j = 0; j < rect.height; j++)
			{
				for (int i = 0; i < rect.width; i++)
				{
					int canvasIndex = CanvasPanel.GetGridIndexForPixelPos(GetCanvasPixelPosForSelectionRectPixelPos(i, j, rect));
					if (Editor.CurrentLayerData.Pixels[canvasIndex].a > 0)
					{
						// The handler's current number follows each assignment, so after the loop
						// it holds the last number used.
						PixelAssignmentHandler.SetCurrentDataNum(pixelNum);
						Editor.PixelAssignmentHandler.AssignPixel(Editor.CurrentFrameNum, Editor.CurrentLayerNum, canvasIndex, pixelNum);
						pixelNum++;
					}
				}
			}
		}

		private int GetIndexForSelectionRectPixelPos(int x, int y, IntRect rect)
		{
			return y * rect.width + x;
		}

		/// <summary>
		/// Inverse of the index helper: width 4 and index 6 give (2,1).
		/// </summary>
		private IntVector2 GetSelectionRectPixelPosForIndex(int index, IntRect rect)
		{
			return new IntVector2(index % rect.width, Mathf.FloorToInt((float)index / rect.width));
		}

		/// <summary>
		/// Local rectangle coordinates become canvas coordinates by adding the rectangle's minimum
		/// corner.
		/// </summary>
		private IntVector2 GetCanvasPixelPosForSelectionRectPixelPos(int x, int y, IntRect rect)
		{
			return rect.XMinYMin + new IntVector2(x, y);
		}

		public override void Undo()
		{
			// Restores the selection that existed before the drag, or clears it if there was none.
			if (_hadOldSelection)
			{
				SelectionHandler.IsSelectionActive = true;
				SelectionHandler.SelectionRects = _oldSelectionRects;
			}
			else
			{
				SelectionHandler.IsSelectionActive = false;
				SelectionHandler.SelectionRects.Clear();
			}
			
			
			Editor.CurrentLayerData.PixelAssignments = new Dictionary<int, PixelAssignmentData>(_oldPixelAssignments);
			PixelAssignmentHandler.SetCurrentDataNum(_startingPixelNum);
		}

		public override void Redo()
		{
			SelectionHandler.IsSelectionActive = true;
			SelectionHandler.SelectionRects = _newSelectionRects;
			Editor.CurrentLayerData.PixelAssignments = new Dictionary<int, PixelAssignmentData>(_newAssignments);
			Editor.PixelAssignmentHandler.SetCurrentDataNum(_newCurrentDataNum);
		}

		public override void Cancel()
		{
			Undo();
			base.Cancel();
		}

		/// <summary>
		/// An interrupted drag is discarded rather than kept.
		/// </summary>
		public override void Interrupt()
		{
			Cancel();
		}

		public override void Finish()
		{
			_newAssignments = new Dictionary<int, PixelAssignmentData>(Editor.CurrentLayerData.PixelAssignments);
			// Moves one past the last number set during refresh. For example, after 10, 11 and 12,
			// the stored value is 13.
			PixelAssignmentHandler.SetCurrentDataNum(PixelAssignmentHandler.CurrentDataNum + 1);
			_newCurrentDataNum = Editor.PixelAssignmentHandler.CurrentDataNum;
			
			// Captured before the next line replaces the live selection, so Redo brings back the
			// rectangle from the drag.
			_newSelectionRects = new List<IntRect>();
			_newSelectionRects.AddRange(SelectionHandler.SelectionRects);
			SelectionHandler.SelectionRects = new List<IntRect>() {new IntRect(_rect.xMin, _rect.yMin, _rect.xMax - _rect.xMin, _rect.yMax - _rect.yMin)};
			
			base.Finish();
		}

		public override string ToString()
		{
			return "AssignPixelRectCommand";
		}
	}
}
