/*
 * Empties the animation's weight table as an undoable step. A copy taken at construction is
 * restored on Undo. Every change is followed by a texture refresh so the displayed weights match
 * the table.
 */
using System.Collections.Generic;

namespace ValbeVan
{
    public class ClearHpWeightsCommand : Command
    {
        private readonly Dictionary<int, float> _oldHpWeights;

        public ClearHpWeightsCommand()
        {
            _oldHpWeights = new Dictionary<int, float>(Editor.Anim.HpWeights);
            CommandType = CommandType.ClearHpWeights;
        }

        public override void Begin()
        {
            Editor.Anim.HpWeights.Clear();
            Editor.HpWeightHandler.RefreshTexture();
            Finish();
        }

        public override void Undo()
        {
            // Assigns a fresh copy rather than the saved table itself, so edits made after an undo
            // cannot alter what a later undo restores.
            Editor.Anim.HpWeights = new Dictionary<int, float>(_oldHpWeights);
            Editor.HpWeightHandler.RefreshTexture();
        }

        public override void Redo()
        {
            Editor.Anim.HpWeights.Clear();
            Editor.HpWeightHandler.RefreshTexture();
        }

        public override bool ShouldContinueUndoRedo(System.Collections.Generic.List<Command> commands)
        {
            // Looks at the entry just before the last one in the list, and returns true only if it
            // has the same command type; with fewer than two entries the result is false.
            if (commands.Count > 1)
            {
                var prevCommand = commands[commands.Count - 2];
                if (prevCommand.CommandType == CommandType)
                {
                    return true;
                }
            }
            return false;
        }

        public override string ToString()
        {
            return "ClearHpWeights";
        }
    }
}
