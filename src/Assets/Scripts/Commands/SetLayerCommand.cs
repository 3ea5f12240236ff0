/*
 * Switches the current layer and records the old and new numbers for Undo and Redo. Choosing the
 * layer that is already current cancels the command.
 */
using System.Collections.Generic;
using UnityEngine;

namespace ValbeVan
{
	public class SetLayerCommand : Command
	{
		private readonly int _oldLayerNum;
		private readonly int _newLayerNum;

		public SetLayerCommand(int newLayerNum)
		{
			CommandType = CommandType.SetLayer;
			
			_oldLayerNum = Editor.CurrentLayerNum;
			_newLayerNum = newLayerNum;
		}
		
		public override void Begin()
		{
			// Switching to the same layer changes nothing, so the command cancels instead of
			// finishing.
			if (_oldLayerNum == _newLayerNum)
			{
				Cancel();
				return;
			}
			Editor.LayerPanel.SetCurrentLayerNum(_newLayerNum);
			Finish();
		}

		public override void Undo()
		{
			Editor.LayerPanel.SetCurrentLayerNum(_oldLayerNum);
		}

		public override void Redo()
		{
			Editor.LayerPanel.SetCurrentLayerNum(_newLayerNum);
		}
		
		
		/// <summary>
		/// Returns true only when the second-to-last command in the list is also a layer switch;
		/// with fewer than two commands it returns false.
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
			return "SetLayerCommand (" + _oldLayerNum + "->" + _newLayerNum + ")";
		}
	}
}
