/*
 * Replaces the animation with a blank one of the given size while keeping the old editor settings.
 * It selects frame 0, layer 0 and reinitialises every handler. Reinitialising runs four passes
 * over Editor.Handlers: StartInit, LoadSettings, Refresh, then FinishInit. Each pass completes for
 * all handlers before the next starts. Undo puts back the animation and frame and layer numbers
 * saved at construction, and Redo reinstates the animation created in Begin. Both rerun the same
 * four passes.
 */
using UnityEngine;

namespace ValbeVan
{
    public class ResetCommand : Command
    {
        private readonly int _width;
        private readonly int _height;
        /// <summary>
        /// Whatever Editor.Anim held at construction; Undo assigns it back as is.
        /// </summary>
        private readonly AnimData _oldAnimData;
        private readonly int _oldFrameNum;
        private readonly int _oldLayerNum;

        /// <summary>
        /// Created once in Begin and reused by Redo.
        /// </summary>
        private AnimData _newAnimData;

        public ResetCommand(int width, int height)
        {
            _width = width;
            _height = height;
            _oldAnimData = Editor.Anim;
            _oldFrameNum = Editor.CurrentFrameNum;
            _oldLayerNum = Editor.CurrentLayerNum;
        }

        public override void Begin()
        {
            // The old settings are carried over to the blank animation, so a reset keeps the
            // editor settings.
            EditorSettingsData oldSettings = Editor.Anim.Settings;
            _newAnimData = Editor.CreateBlankAnim(_width, _height);
            _newAnimData.Settings = oldSettings;
            Editor.Anim = _newAnimData;
            // The current frame and layer move to index 0 of the new animation.
            Editor.CurrentFrameNum = 0;
            Editor.CurrentLayerNum = 0;

            // Every handler starts initialising before any of them loads settings, and all of them
            // refresh before any finishes.
            foreach (IHandler handler in Editor.Handlers)
            {
                handler.StartInit();
            }
            foreach (IHandler handler in Editor.Handlers)
            {
                handler.LoadSettings(_newAnimData.Settings);
            }
            foreach (IHandler handler in Editor.Handlers)
            {
                handler.Refresh();
            }
            foreach (IHandler handler in Editor.Handlers)
            {
                handler.FinishInit();
            }
            Finish();
        }

        public override void Undo()
        {
            Editor.Anim = _oldAnimData;
            Editor.CurrentFrameNum = _oldFrameNum;
            Editor.CurrentLayerNum = _oldLayerNum;

            foreach (IHandler handler in Editor.Handlers)
            {
                handler.StartInit();
            }
            foreach (IHandler handler in Editor.Handlers)
            {
                // The old animation's own settings are loaded, not the ones copied into the new
                // animation.
                handler.LoadSettings(_oldAnimData.Settings);
            }
            foreach (IHandler handler in Editor.Handlers)
            {
                handler.Refresh();
            }
            foreach (IHandler handler in Editor.Handlers)
            {
                handler.FinishInit();
            }
        }

        public override void Redo()
        {
            Editor.Anim = _newAnimData;
            // Redo also returns to frame 0 and layer 0, matching Begin.
            Editor.CurrentFrameNum = 0;
            Editor.CurrentLayerNum = 0;

            foreach (IHandler handler in Editor.Handlers)
            {
                handler.StartInit();
            }
            foreach (IHandler handler in Editor.Handlers)
            {
                handler.LoadSettings(_newAnimData.Settings);
            }
            foreach (IHandler handler in Editor.Handlers)
            {
                handler.Refresh();
            }
            foreach (IHandler handler in Editor.Handlers)
            {
                handler.FinishInit();
            }
        }

        public override void Finish()
        {
            base.Finish();
        }

        public override string ToString()
        {
            return "ResetCommand";
        }
    }
}
