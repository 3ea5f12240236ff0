/*
 * Shows or hides one layer and records its earlier hidden flag so Undo can restore it. The command
 * cancels when the flag would not change, and every change requests a full refresh.
 */
using System.Collections.Generic;

namespace ValbeVan
{
	public class SetLayerHiddenCommand : Command
	{
		private readonly int _layerNum;
		private readonly bool _hidden;
		private readonly bool _wasHidden;

		public SetLayerHiddenCommand(int layerNum, bool hidden)
		{
			_layerNum = layerNum;
			_hidden = hidden;
			_wasHidden = Editor.LayerPanel.IsLayerHidden(layerNum);

			CommandType = CommandType.SetLayerHidden;
		}

		public override void Begin()
		{
			// Setting the flag to the value it already has cancels the command.
			if (_hidden == _wasHidden)
			{
				Cancel();
				return;
			}
			
			Editor.LayerPanel.SetLayerHidden(_layerNum, _hidden);
			Editor.RefreshAll = true;
			Finish();
		}

		public override void Undo()
		{
			Editor.LayerPanel.SetLayerHidden(_layerNum, _wasHidden);
			Editor.RefreshAll = true;
		}

		public override void Redo()
		{
			Editor.LayerPanel.SetLayerHidden(_layerNum, _hidden);
			Editor.RefreshAll = true;
		}

		
		/// <summary>
		/// Returns true only when the second-to-last command in the list is the same type; with
		/// fewer than two commands it returns false.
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
			return "SetLayerHiddenCommand - " + _layerNum + ": " + _hidden;
		}
	}
}
