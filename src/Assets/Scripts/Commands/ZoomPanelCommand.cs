/*
 * Zooms a panel around the mouse position in a single step and then finishes. The command is not
 * undoable.
 */
using UnityEngine;

namespace ValbeVan
{
	public class ZoomPanelCommand : Command
	{
		private readonly Panel _panel;
		private readonly float _zoomAmount;
		

		public ZoomPanelCommand(Panel panel, float zoomAmount)
		{
			_panel = panel;
			_zoomAmount = zoomAmount;
			CommandType = CommandType.ZoomPanel;
			IsNotUndoable = true;
		}

		public override void Begin()
		{
			// Mouse position as a fraction of the panel's size before the zoom.
			Vector2 oldMousePosPercentage = new Vector2((Editor.MousePosGUI.x - _panel.WindowRect.x)/_panel.WindowRect.width, (Editor.MousePosGUI.y - _panel.WindowRect.y)/_panel.WindowRect.height);
			
			float zoomChange = _zoomAmount * _panel.ZoomSpeed;
			// The scale never drops below the panel's MinScale.
			_panel.Scale = Mathf.Max(_panel.Scale + zoomChange, _panel.MinScale);
			
			// The new size is the aspect ratio times the scale, rounded to whole pixels.
			Vector2 newRectSize = new Vector2(Mathf.Round(_panel.AspectRatio.x * _panel.Scale), Mathf.Round(_panel.AspectRatio.y * _panel.Scale));
			
			Vector2 newMousePosPercentage = new Vector2((Editor.MousePosGUI.x - _panel.WindowRect.x)/newRectSize.x, (Editor.MousePosGUI.y - _panel.WindowRect.y)/newRectSize.y);
			
			// Shifts the window so the mouse stays at the same fraction. For example, at an offset
			// of 50 in a width of 100 zoomed to 200, the change is (50/200-0.5)*200 = -50.
			Vector2 positionChange = new Vector2(Mathf.Round((newMousePosPercentage.x - oldMousePosPercentage.x)*newRectSize.x), Mathf.Round((newMousePosPercentage.y - oldMousePosPercentage.y)*newRectSize.y));
			
			_panel.WindowRect = new Rect(_panel.WindowRect.position + positionChange, newRectSize);
			
			Finish();
		}
		
		public override void Finish()
		{
			// Base finishing runs before the panel is told zooming has ended.
			base.Finish();
			_panel.FinishedZooming();
		}

		public override string ToString()
		{
			return "ZoomPanelCommand: " + _zoomAmount;
		}
	}
}
