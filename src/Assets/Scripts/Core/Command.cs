using System.Collections.Generic;

namespace ValbeVan
{
    /// <summary>
    /// Base of every command run by the CommandHandler.
    /// </summary>
    public abstract class Command
    {
        public Editor Editor => Editor.Instance;

        public CommandType CommandType { get; set; }

        public bool IsNotUndoable { get; set; }

        public virtual void Begin() { }

        public virtual void Update(float dt) { }

        public virtual void Undo() { }

        public virtual void Redo() { }

        public virtual void Finish()
        {
            Editor.CommandHandler.FinishCurrentCommand(this);
        }

        public virtual void Cancel()
        {
            Editor.CommandHandler.CancelCurrentCommand(this);
        }

        /// <summary>
        /// Another command begins or an undo/redo happens: by default the command keeps what it did.
        /// </summary>
        public virtual void Interrupt()
        {
            Finish();
        }

        /// <summary>
        /// Whether undo/redo goes on with the next command of the stack.
        /// </summary>
        public virtual bool ShouldContinueUndoRedo(List<Command> commands)
        {
            return false;
        }
    }
}
