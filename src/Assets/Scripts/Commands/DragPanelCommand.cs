/*
 * Moves a panel with the mouse while the right button is held, adding each frame's mouse movement
 * to the panel position. The command is not undoable. Cancel returns the panel to where it
 * started, while Finish and Interrupt leave it where it was dropped.
 */
using UnityEngine;

namespace ValbeVan
{
	public class DragPanelCommand : Command
	{
		private readonly Panel _panel;
		private Vector2 _lastMousePos;
		private readonly Vector2 _originalPos;

		public DragPanelCommand(Panel panel)
		{
			_panel = panel;
			_lastMousePos = Editor.MousePosGUI;
			_originalPos = panel.WindowRect.position;
			CommandType = CommandType.DragPanel;
			IsNotUndoable = true;
		}
		
		public override void Begin()
		{
			_panel.IsBeingDragged = true;
		}

		public override void Update(float dt)
		{
			if (!Input.GetMouseButton((int)MouseButton.Right))
			{
				Finish();
				return;
			}
			
			// Movement since the previous frame. _lastMousePos is updated afterwards so the next
			// frame measures only new motion.
			Vector2 delta = Editor.MousePosGUI - _lastMousePos;
			_panel.WindowRect = new Rect(_panel.WindowRect.position + delta, _panel.WindowRect.size);
			_lastMousePos = Editor.MousePosGUI;
		}

		public override void Cancel()
		{
			_panel.WindowRect = new Rect(_originalPos, _panel.WindowRect.size);
			_panel.IsBeingDragged = false;
			base.Cancel();
		}
		
		public override void Interrupt()
		{
			Finish();
		}

		public override void Finish()
		{
			_panel.IsBeingDragged = false;
			base.Finish();
		}

		public override string ToString()
		{
			return "DragPanelCommand";
		}
	}
}
