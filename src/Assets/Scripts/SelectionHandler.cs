/*
 * Holds the editor's pixel selection as a list of integer rectangles plus an active flag. Other
 * handlers query it, and commands started here or elsewhere change it. OnUpdate turns the cancel,
 * deselect-all and select-all hotkeys into commands. The queries respect IsSelectionActive, except
 * the pixel count, which sums the rects directly.
 */
namespace ValbeVan {
    using System.Collections.Generic;
    using UnityEngine;

    public class SelectionHandler : IHandler {
        #region INTERFACE PROPERTIES
        public Editor Editor { get { return Editor.Instance; } }
        public CanvasPanel CanvasPanel { get { return Editor.Instance.CanvasPanel; } }
        #endregion
        #region PROPERTIES
        public bool IsSelectionActive { get; set; }
        #endregion

        #region MEMBER VARIABLES
        /// <summary>
        /// Rects may overlap; each one is treated as inclusive of its max edges by callers that
        /// iterate it.
        /// </summary>
        public List<IntRect> SelectionRects = new List<IntRect>();
        #endregion

        #region IHANDLER METHODS
        public void Setup() {
        }

        /// <summary>
        /// Clears any previous selection; a new list is created rather than the old one emptied.
        /// </summary>
        public void StartInit() {
            IsSelectionActive = false;
            SelectionRects = new List<IntRect>();
        }

        public void FinishInit() {
        }
        #endregion

        #region EVENT HANDLING
        public void OnUpdate(float dt) {
            // Cancel deselects only when a selection exists and no command is in progress, so it
            // can cancel an ongoing command instead. The deselect-all hotkey deselects without
            // those checks and takes priority over select-all.
            if((HotkeyManager.Cancel && Editor.SelectionHandler.IsSelectionActive && Editor.CommandHandler.CurrentCommand == null) ||
                    HotkeyManager.DeselectAll) {
                Editor.CommandHandler.BeginCommand(new DeselectAllPixelsCommand());
            } else if(HotkeyManager.SelectAll) {
                Editor.CommandHandler.BeginCommand(new SelectAllCommand());
            }
        }
        #endregion

        #region INTERACTION
        #region GENERIC METHODS
        public void LoadSettings(EditorSettingsData settings) {

        }

        public void SaveSettings(EditorSettingsData settings) {

        }

        public void AssignDefaultSettings(EditorSettingsData settings) {

        }


        #region callbacks from Editor object
        public void FrameContentsChanged(int frameNum) {

        }

        public void FrameNumChanged(int newFrameNum) {

        }

        public void LayerContentsChanged(int layerNum) {

        }

        public void LayerNumChanged(int layerNum) {

        }
        #endregion

        public void Refresh() {
        }
        #endregion

        /// <summary>
        /// Checks if the existing selection rects contain the pos.
        /// </summary>
        public bool DoesSelectionContainPos(IntVector2 pos) {
            // An inactive selection contains nothing even if rects remain in the list.
            if(!IsSelectionActive) {return false;}
            foreach(IntRect rect in SelectionRects) {
                if(rect.Contains(pos)) {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Checks if any of the existing selection rects fully contain the new rect.
        /// </summary>
        public bool DoesAnExistingRectFullyContainRect(IntRect rect) {
            if(!IsSelectionActive) {return false;}
            foreach(IntRect r in SelectionRects) {
                if(r.FullyContains(rect)) {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Sums each rect's volume, so pixels in overlapping rects are counted more than once. It
        /// does not check IsSelectionActive.
        /// </summary>
        public int GetNumSelectedPixels() {
            int ret = 0;
            foreach(IntRect rect in SelectionRects) {
                ret += rect.GetVolume();
            }
            return ret;
        }
        #endregion
    }
}
