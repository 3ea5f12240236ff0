/*
 * Runs editor commands and keeps their undo and redo history. At most one command is held in
 * CurrentCommand: BeginCommand interrupts any running command and then starts the new one.
 * Finishing or cancelling goes through FinishCurrentCommand or CancelCurrentCommand, which clear
 * that slot. Finished undoable commands go on UndoStack. Undo and redo move commands between the
 * two stacks, and a command can ask for its neighbour to be handled in the same step, so linked
 * commands reverse together. Each update the current command is ticked first, then undo, redo,
 * cancel and held repeats are checked.
 */
using System.Collections.Generic;
using UnityEngine;

namespace ValbeVan
{
    public class CommandHandler : IHandler
    {
        /// <summary>
        /// Cap on UndoStack; once it is reached, the oldest entries are dropped. In this class
        /// RedoStack is filled only by undo, so it stays within the same bound.
        /// </summary>
        private const int MAX_COMMANDS = 500; // max number of previous commands we keep in memory
        
        /// <summary>
        /// Both lists are used as stacks, with the newest entry at the end.
        /// </summary>
        public List<Command> UndoStack = new List<Command>();
        public List<Command> RedoStack = new List<Command>();
        
        public Editor Editor => Editor.Instance;

        public Command CurrentCommand { get; private set; }

        /// <summary>
        /// Returns None when no command is running, so callers can compare the type without a null
        /// check.
        /// </summary>
        public CommandType CurrentCommandType
        {
            get
            {
                if (CurrentCommand == null)
                {
                    return CommandType.None;
                }
                return CurrentCommand.CommandType;
            }
        }

        public Command GetMostRecentUndoCommand()
        {
            return UndoStack.Count > 0 ? UndoStack[UndoStack.Count - 1] : null;
        }

        public Command GetMostRecentRedoCommand()
        {
            return RedoStack.Count > 0 ? RedoStack[RedoStack.Count - 1] : null;
        }

        public bool ShowDebug { get; set; }
        
        /// <summary>
        /// Shared by undo and redo repeats and reset to 0 after every undo or redo, so a held key
        /// repeats once per HELD_TIME. Example: the press undoes once, then after 0.2 of held time
        /// another undo runs and the count restarts.
        /// </summary>
        private float _heldTimer;
        private const float HELD_TIME = .2f; // wait for this long after slamming down the undo/redo buttons before starting to repeat commands


        public bool IsEditingPixels
        {
            get
            {
                // True only while the current command is a drawing, selection, move or eyedropper
                // command.
                if (CurrentCommand == null) return false;
                
                return CurrentCommand.CommandType == CommandType.EditPixels
                       || CurrentCommand.CommandType == CommandType.DrawLine
                       || CurrentCommand.CommandType == CommandType.DrawCircle
                       || CurrentCommand.CommandType == CommandType.DrawRect
                       || CurrentCommand.CommandType == CommandType.MoveSelectedPixels
                       || CurrentCommand.CommandType == CommandType.SelectPixels
                       || CurrentCommand.CommandType == CommandType.EyeDropper;
            }
        }

        public void Setup()
        {
            
        }
        
        public void StartInit()
        {
            
        }

        public void FinishInit()
        {
            
        }

        public void OnUpdate(float dt)
        {
            // The running command is ticked before hotkeys are read, so an undo pressed this frame
            // interrupts it after its update.
            if (CurrentCommand != null)
            {
                CurrentCommand.Update(dt);
            }

            // In this else-if chain at most one of undo, redo, cancel or a held repeat acts per
            // update, and a fresh press wins over a hold.
            if (HotkeyManager.Undo)
            {
                UndoLastCommand();
            }
            else if (HotkeyManager.Redo)
            {
                RedoLastCommand();
            }
            else if (HotkeyManager.Cancel)
            {
                if (CurrentCommand != null)
                {
                    // Cancelling is left to the command; this class clears its slot only when
                    // CancelCurrentCommand or FinishCurrentCommand runs.
                    CurrentCommand.Cancel();
                }
            }
            else if (HotkeyManager.UndoHeld)
            {
                _heldTimer += dt;
                if (_heldTimer >= HELD_TIME) UndoLastCommand();
            }
            else if (HotkeyManager.RedoHeld)
            {
                _heldTimer += dt;
                if (_heldTimer >= HELD_TIME) RedoLastCommand();
            }
        }

        public void BeginCommand(Command command)
        {
            // The old command is interrupted before the new one takes the slot, so the new command
            // starts with the old one already interrupted.
            if (CurrentCommand != null)
            {
                InterruptCurrentCommand();
            }
            
            if (ShowDebug) Debug.Log("BEGIN: " + command.ToString());

            CurrentCommand = command;
            CurrentCommand.Begin();

            Editor.MenuPanel.UnfocusControl();
        }

        public void FinishCurrentCommand(Command command)
        {
            if (ShowDebug) Debug.Log("FINISH: " + command.ToString());

            // Cleared before the undoable check, so a non-undoable command also frees the slot.
            CurrentCommand = null;

            if (command.IsNotUndoable) // e.g., saving a json or opening the json browser
            {
                return;
            }
            
            // A loop rather than a single removal, so even an oversized stack is trimmed to
            // MAX_COMMANDS - 1, which leaves room for the new entry.
            while (UndoStack.Count >= MAX_COMMANDS)
            {
                UndoStack.RemoveAt(0);
            }

            UndoStack.Add(command);
            RedoStack.Clear(); // can no longer redo commands that happened prior to this command
        }

        public void CancelCurrentCommand(Command command)
        {
            if (ShowDebug) Debug.Log("CANCEL: " + command.ToString());

            // A cancelled command leaves both stacks untouched.
            CurrentCommand = null;
        }

        /// <summary>
        /// Undoes the most recent command. If that command has children commands, those
        /// are also undone.
        /// </summary>
        public void UndoLastCommand()
        {
            if (CurrentCommand != null)
            {
                InterruptCurrentCommand();
            }

            while (GetMostRecentUndoCommand() != null)
            {
                var command = GetMostRecentUndoCommand();
                if (ShowDebug) Debug.Log("UNDO: " + command.ToString());

                command.Undo();

                // Asked before removal, so the command sees the stack with itself still on top. If
                // it returns true, the next command down is undone in the same call, and a chain
                // of linked commands reverses with one keypress.
                var doContinue = command.ShouldContinueUndoRedo(UndoStack);

                UndoStack.RemoveAt(UndoStack.Count - 1);
                // The undone command moves to RedoStack, so redo replays commands in the reverse
                // of their undo order.
                RedoStack.Add(command);

                Editor.AnimationHandler.Pause(); // pause the animation whenever performing an action

                if (!doContinue)
                {
                    break;
                }
            }
            // Restarts the repeat delay after each undo, whether it came from a press or from a
            // hold.
            _heldTimer = 0f;
        }

        public void RedoLastCommand()
        {
            if (CurrentCommand != null)
            {
                InterruptCurrentCommand();
            }

            while (GetMostRecentRedoCommand() != null)
            {
                var command = GetMostRecentRedoCommand();
                if (ShowDebug) Debug.Log("REDO: " + command.ToString());

                command.Redo();

                // Follows the same grouping rule as undo, checked against RedoStack while the
                // command is still its top entry.
                var doContinue = command.ShouldContinueUndoRedo(RedoStack);

                RedoStack.RemoveAt(RedoStack.Count - 1);
                UndoStack.Add(command);

                Editor.AnimationHandler.Pause(); // pause the animation whenever performing an action

                if (!doContinue)
                {
                    break;
                }
            }
            _heldTimer = 0f;
        }

        private void InterruptCurrentCommand()
        {
            if (CurrentCommand != null)
            {
                if (ShowDebug) Debug.Log("INTERRUPT: " + CurrentCommand.ToString());
                // This does not clear CurrentCommand itself.
                CurrentCommand.Interrupt();
            }
        }

        /// <summary>
        /// Empties both histories but leaves any current command running.
        /// </summary>
        public void Clear()
        {
            UndoStack.Clear();
            RedoStack.Clear();
        }

        /// <summary>
        /// No settings or change notifications affect the command history.
        /// </summary>
        public void LoadSettings(EditorSettingsData settings) { }
        
        public void SaveSettings(EditorSettingsData settings) { }

        public void AssignDefaultSettings(EditorSettingsData settings) { }

        public void FrameContentsChanged(int frameNum) { }

        public void FrameNumChanged(int newFrameNum) { }

        public void LayerContentsChanged(int layerNum) { }
        
        public void LayerNumChanged(int layerNum) { }

        public void Refresh() { }
    }
}
