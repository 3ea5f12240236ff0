using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using UnityEngine;

namespace ValbeVan
{
    /// <summary>
    /// Hides pixels that are selected by AABB rect, lasso, or magic wand
    /// </summary>
    public class HideSelectedPixelsCommand : Command
    {
        /// <summary>
        /// Contains pixel data from before the command was executed
        /// </summary>
        private readonly Color32[] _oldPixels;

        /// <summary>
        /// Return instance of the CanvasPanel
        /// </summary>
        public CanvasPanel CanvasPanel { get { return Editor.CanvasPanel; } }

        /// <summary>
        /// Return instance of the Selection Handler
        /// </summary>
        public SelectionHandler SelectionHandler { get { return Editor.SelectionHandler; } }

        /// <summary>
        /// Snapshots the current layer's pixels. The hide is a preview that is always reverted, so
        /// the command is kept off the undo stack.
        /// </summary>
        public HideSelectedPixelsCommand()
        {
            _oldPixels = new Color32[Editor.Anim.Width * Editor.Anim.Height];
            Editor.CurrentLayerData.Pixels.CopyTo(_oldPixels, 0);
            IsNotUndoable = true; //makes more sense to not take up undo stack space when it's just a preview
            CommandType = CommandType.HideSelectedPixels;
        }

        /// <summary>
        /// Hide pixels
        /// </summary>
        public override void Begin()
        {
            if (!SelectionHandler.IsSelectionActive)
            {
                Cancel();
            }
            foreach (IntRect rc in Editor.SelectionHandler.SelectionRects)
            {
                for (int x = rc.xMin; x <= rc.xMax; x++)
                {
                    for (int y = rc.yMin; y <= rc.yMax; y++)
                    {
                        // Selected pixels are set to fully transparent. Rect bounds are inclusive
                        // on both ends.
                        CanvasPanel.SetCurrentPixel(new IntVector2(x, y), new Color32(0, 0, 0,0));
                    }
                }
            }
            this.Editor.CurrentLayerContentsChanged = true;
            this.Editor.CurrentFrameContentsChanged = true;
        }

        /// <summary>
        /// Finish the command if any other altering commands are triggered
        /// </summary>
        /// <param name="dt"></param>
        public override void Update(float dt)
        {
            // The preview ends on the stop hotkey or on any left or right click.
            if (HotkeyManager.HideSelectedPixelsStop || Input.GetMouseButtonDown((int)MouseButton.Left) || Input.GetMouseButtonDown((int)MouseButton.Right))
            {
                Finish();
            }
        }

        /// <summary>
        /// Restore old pixels before Hide Selected Pixels command began
        /// </summary>
        private void RestorePixels()
        {
            // Copies into the existing array. This relies on the layer still being the same size
            // as at construction.
            _oldPixels.CopyTo(Editor.CurrentLayerData.Pixels, 0);
            Editor.CurrentLayerContentsChanged = true;
            Editor.CurrentFrameContentsChanged = true;
        }

        /// <summary>
        /// Cancel the command
        /// </summary>
        public override void Cancel()
        {
            RestorePixels();
            base.Cancel();
        }

        /// <summary>
        /// Interrupt the command, restoring the hidden pixels
        /// </summary>
        public override void Interrupt()
        {
            RestorePixels();
            base.Interrupt();
        }

        /// <summary>
        /// Finish the command, restoring the hidden pixels
        /// </summary>
        public override void Finish()
        {
            // Finish, Cancel and Interrupt all restore the snapshot, so pixels stay hidden only
            // while the command is active.
            RestorePixels();
            base.Finish();
        }
        

        /// <summary>
        /// Get a string representation of the command (for debugging)
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            return "HideSelectedPixelsCommand";
        }
    }
}
