/*
 * Resizes the layer panel as a corner is dragged with the right button held. Vertical mouse
 * movement accumulates, and each time it reaches one layer's height, one layer per page is added
 * or removed. Dragging a top corner also shifts the panel's y position by one layer plus border
 * for each step. The count, y position and scale are recorded at construction for Undo and Cancel,
 * and Finish records the new values for Redo. Releasing without changing the count cancels the
 * command.
 */
using UnityEngine;

namespace ValbeVan
{
	public class ResizeLayerPanelCommand : Command
	{
		private readonly PanelCorner _corner;
		private Vector2 _lastMousePos;
		private Vector2 _currMouseDelta;
		
		private readonly int _oldNumLayersPerPage;
		private readonly float _oldWindowRectPosY;
		private readonly float _oldScale;
		
		private int _newNumLayersPerPage;
		private float _newWindowRectPosY;
		private float _newScale;

		public ResizeLayerPanelCommand(PanelCorner corner)
		{
			CommandType = CommandType.ResizeLayerPanel;
			
			_corner = corner;
			_lastMousePos = Editor.MousePosGUI;
			_oldNumLayersPerPage = LayerPanel.NumLayersPerPage;
			_oldWindowRectPosY = LayerPanel.WindowRect.y;
			_oldScale = LayerPanel.Scale;
		}
		
		public LayerPanel LayerPanel
		{
			get { return Editor.LayerPanel; }
		}

		public override void Begin()
		{
			LayerPanel.IsBeingResized = true;
		}

		public override void Update(float dt)
		{
			if (Input.GetMouseButtonUp((int)MouseButton.Right))
			{
				if (LayerPanel.NumLayersPerPage == _oldNumLayersPerPage)
				{
					Cancel();
				}
				else
				{
					Finish();
				}
				return;
			}

			// Movement builds up across frames and is used only in steps of one layer height.
			_currMouseDelta += Editor.MousePosGUI - _lastMousePos;
			
			float layerHeight = LayerPanel.GetLayerSize().y;
			if (Mathf.Abs(_currMouseDelta.y) >= layerHeight)
			{
				// A bottom corner dragged down or a top corner dragged up adds a layer; any other
				// qualifying drag removes one. At most one step is taken per frame.
				AdjustNumLayersPerPage(((LayerPanel.IsBottomCorner(_corner) && _currMouseDelta.y > 0) || (LayerPanel.IsTopCorner(_corner) && _currMouseDelta.y < 0)) ? 1 : -1, LayerPanel.IsTopCorner(_corner), layerHeight);
			}

			_lastMousePos = Editor.MousePosGUI;
		}

		private void AdjustNumLayersPerPage(int amount, bool fromTop, float reqDelta)
		{
			// The panel never goes below one layer per page. In that case the delta is not
			// reduced, so it keeps building.
			if (LayerPanel.NumLayersPerPage == 1 && amount < 0)
			{
				return;
			}
			
			LayerPanel.NumLayersPerPage += amount;
			// Scale is recomputed from the window width and the aspect ratio's x component.
			LayerPanel.Scale = LayerPanel.WindowRect.width / LayerPanel.AspectRatio.x;
			
			LayerPanel.Refresh();

			if (fromTop)
			{
				// From the top, adding a layer moves the window up and removing one moves it down.
				LayerPanel.WindowRect.y += (LayerPanel.GetLayerSize().y + LayerPanel.BorderSize) * (amount > 0 ? -1 : 1);
			}

			// Subtracts the consumed height in the drag direction. For example, with layer height
			// 20: a bottom drag of 25 while adding leaves 5, and a top drag of -25 while adding
			// leaves -5.
			_currMouseDelta = new Vector2(_currMouseDelta.x, _currMouseDelta.y + reqDelta * (amount > 0 ? -1 : 1) * (fromTop ? -1 : 1));
		}

		public override void Undo()
		{
			LayerPanel.NumLayersPerPage = _oldNumLayersPerPage;
			LayerPanel.WindowRect.y = _oldWindowRectPosY;
			LayerPanel.Scale = _oldScale;

			LayerPanel.Refresh();
		}

		public override void Redo()
		{
			LayerPanel.NumLayersPerPage = _newNumLayersPerPage;
			LayerPanel.WindowRect.y = _newWindowRectPosY;
			LayerPanel.Scale = _newScale;
			
			LayerPanel.Refresh();
		}

		public override void Cancel()
		{
			// Cancel resets to the values recorded at construction.
			Undo();
			LayerPanel.IsBeingResized = false;
			base.Cancel();
		}
		
		public override void Interrupt()
		{
			// An interruption keeps the current size.
			Finish();
		}

		public override void Finish()
		{
			LayerPanel.IsBeingResized = false;
			_newNumLayersPerPage = LayerPanel.NumLayersPerPage;
			_newWindowRectPosY = LayerPanel.WindowRect.y;
			_newScale = LayerPanel.Scale;
			base.Finish();
		}

		public override string ToString()
		{
			return "ResizeLayerPanelCommand";
		}
	}
}
