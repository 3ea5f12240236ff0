/*
 * Turns raw UnityEngine.Input state into named editor actions, read fresh on every access, so each
 * value reflects the current frame. Names ending in Down-style checks use GetKeyDown or GetKeyUp
 * and are true only on the frame a key changes, while Held variants, modifiers and other GetKey
 * checks stay true while the key is held. Many actions share a key and are separated only by which
 * modifiers are held or excluded. For example, A alone steps to the previous frame, Shift+A
 * duplicates backwards, and Space+A toggles X mirroring.
 */
using UnityEngine;

public class HotkeyManager : MonoBehaviour {
    /// <summary>
    /// True only for the standalone macOS player. RuntimePlatform.OSXEditor is a different value,
    /// so inside the Unity editor on a Mac this is false and Control is used.
    /// </summary>
    public static bool IsMac { get { return Application.platform == RuntimePlatform.OSXPlayer; } }
    /// <summary>
    /// Only the left-side modifier keys are checked, here and in SHIFT and ALT.
    /// </summary>
    private static bool CTRL_CMD { get { return IsMac ? Input.GetKey(KeyCode.LeftCommand) : Input.GetKey(KeyCode.LeftControl); } }
    public static bool SHIFT { get { return Input.GetKey(KeyCode.LeftShift); } }
    /// <summary>
    /// Holding the 1 key also counts as Alt, so pressing 1 can raise PixelAssign1 and every
    /// Alt-based action at once.
    /// </summary>
    public static bool ALT { get { return Input.GetKey(KeyCode.LeftAlt) || Input.GetKey(KeyCode.Alpha1); } }
    public static bool SPACE { get { return Input.GetKey(KeyCode.Space); } }

    /// <summary>
    /// Undo needs exactly one of Ctrl/Cmd or Shift with Z, and Redo needs both. Ctrl+Shift+Z is
    /// therefore redo only, never undo.
    /// </summary>
    public static bool Undo { get { return ((CTRL_CMD && !SHIFT) || (SHIFT && !CTRL_CMD)) && Input.GetKeyDown(KeyCode.Z); } }
	public static bool Redo { get { return (CTRL_CMD && SHIFT && Input.GetKeyDown(KeyCode.Z)); } }
	public static bool UndoHeld { get { return ((CTRL_CMD && !SHIFT) || (SHIFT && !CTRL_CMD)) && Input.GetKey(KeyCode.Z); } }
	public static bool RedoHeld { get { return (CTRL_CMD && SHIFT && Input.GetKey(KeyCode.Z)); } }
	
    public static bool BrushTool { get { return (!CTRL_CMD && Input.GetKeyDown(KeyCode.B)); } }
    public static bool EraserTool { get { return (!CTRL_CMD && Input.GetKeyDown(KeyCode.E)); } }
    public static bool FillTool { get { return (!CTRL_CMD && !SHIFT && Input.GetKeyDown(KeyCode.G)); } }
	public static bool QuickFloodModifier { get { return CTRL_CMD && !SHIFT && !ALT; } }
	public static bool PixelPerfectToggle { get { return !CTRL_CMD && Input.GetKeyDown(KeyCode.P); } }
	public static bool RotationMirroringToggle { get { return !CTRL_CMD && Input.GetKeyDown(KeyCode.R); } }

    /// <summary>
    /// With Shift, Ctrl/Cmd and Alt all held, all three shape modifiers are true together, so which
    /// shape applies depends on the order a caller tests them.
    /// </summary>
    public static bool LineModifier { get { return SHIFT; } }
    public static bool RectModifier { get { return SHIFT && ALT; } }
    public static bool CircleModifier { get { return SHIFT && CTRL_CMD && ALT; } }

	/// <summary>
	/// Space+F is MirrorToggleModes and Ctrl+F is AssignAllPixels, so both are excluded here.
	/// </summary>
	public static bool FillSelectedPixels { get { return (!CTRL_CMD && !SPACE && Input.GetKeyDown(KeyCode.F)); } }
	
	public static bool HideSelectedPixelsStart { get { return (CTRL_CMD && Input.GetKeyDown(KeyCode.R)); } }
    public static bool HideSelectedPixelsStop { get { return (CTRL_CMD && Input.GetKeyUp(KeyCode.R)); } }
	
	public static bool Cancel { get { return Input.GetKeyDown(KeyCode.Escape); } }
	
	public static bool Copy { get { return (CTRL_CMD && Input.GetKeyDown(KeyCode.C)); } }
    public static bool Cut { get { return (CTRL_CMD && Input.GetKeyDown(KeyCode.X)); } }
    public static bool Paste { get { return (CTRL_CMD && Input.GetKeyDown(KeyCode.V)); } }

    public static bool SelectAll { get { return CTRL_CMD && !SHIFT && !SPACE && Input.GetKeyDown(KeyCode.A); } }
    /// <summary>
    /// Return deselects regardless of any modifier.
    /// </summary>
    public static bool DeselectAll { get { return (CTRL_CMD && !SPACE && Input.GetKeyDown(KeyCode.D)) || Input.GetKeyDown(KeyCode.Return); } }
    public static bool SelectAddModifier { get { return SHIFT; } }
    public static bool SelectPaintModifier { get { return CTRL_CMD; } }
    /// <summary>
    /// L acts as a deselect key unless V is held, and SelectColor likewise yields to V, so V held
    /// makes flood selection take over both.
    /// </summary>
    public static bool DeselectModifier { get { return ALT || (Input.GetKey(KeyCode.L) && !Input.GetKey(KeyCode.V)); } }
    public static bool SelectColor { get { return (!CTRL_CMD && Input.GetKey(KeyCode.C) && !Input.GetKey(KeyCode.V)); } }
    public static bool FloodSelection { get { return Input.GetKey(KeyCode.V); } }

    public static bool ResetSettings { get { return CTRL_CMD && Input.GetKeyDown(KeyCode.U); } }
    /// <summary>
    /// Ctrl/Cmd+Shift+Delete resets. FramePanelDeleteFrames uses XOR, so it needs exactly one of
    /// Ctrl/Cmd or Shift, and CanvasPanelClearPixels needs neither. Each modifier combination on
    /// Delete or Backspace therefore maps to one action.
    /// </summary>
    public static bool Reset { get { return CTRL_CMD && SHIFT && (Input.GetKeyDown(KeyCode.Backspace) || Input.GetKeyDown(KeyCode.Delete)); } }
    public static bool SavePlayerPrefs { get { return CTRL_CMD && Input.GetKeyDown(KeyCode.S); } }

    /// <summary>
    /// ColorPickerScrollAdjustPickerColor is the exact negation of this, so scrolling either zooms
    /// a panel or adjusts the picker color, never both.
    /// </summary>
    public static bool PanelZoom { get { return ALT || Input.GetKey(KeyCode.Minus); } }

    /// <summary>
    /// Shift is excluded because Shift+Space adds a blank frame.
    /// </summary>
    public static bool TogglePlayAnimationDown { get { return (!SHIFT && Input.GetKeyDown(KeyCode.Space)); } }
    public static bool TogglePlayAnimation { get { return (!SHIFT && Input.GetKey(KeyCode.Space)); } }
    public static bool TogglePlayAnimationUp { get { return (!SHIFT && Input.GetKeyUp(KeyCode.Space)); } }

    /// <summary>
    /// These two hold no key press of their own, so callers pair them with a mouse click. Alt
    /// separates them: export needs it and delete forbids it.
    /// </summary>
    public static bool FramePanelExportFrameClick { get { return CTRL_CMD && ALT && !SHIFT; } }
    public static bool FramePanelDeleteFrameClick { get { return CTRL_CMD && !ALT; } }
    /// <summary>
    /// Plain A/D step frames, Shift+A/D duplicate, and Space+A/D toggle mirroring, so Space and
    /// Shift must be ruled out here.
    /// </summary>
    public static bool FramePanelDuplicateFrameForwards { get { return (!CTRL_CMD && !SPACE && SHIFT && Input.GetKeyDown(KeyCode.D)); } }
    public static bool FramePanelDuplicateFrameBackwards { get { return (!CTRL_CMD && !SPACE && SHIFT && Input.GetKeyDown(KeyCode.A)); } }
    public static bool FramePanelPrevFrame { get { return (!CTRL_CMD && !SHIFT && !SPACE && Input.GetKeyDown(KeyCode.A)); } }
    public static bool FramePanelNextFrame { get { return (!CTRL_CMD && !SHIFT && !SPACE && Input.GetKeyDown(KeyCode.D)); } }
    public static bool FramePanelPrevFrameHeld { get { return (!CTRL_CMD && !SHIFT && !SPACE && Input.GetKey(KeyCode.A)); } }
    public static bool FramePanelNextFrameHeld { get { return (!CTRL_CMD && !SHIFT && !SPACE && Input.GetKey(KeyCode.D)); } }
    public static bool FramePanelAddNewBlankFrame { get { return (!CTRL_CMD && !ALT && SHIFT && Input.GetKeyDown(KeyCode.Space)); } }
	public static bool FramePanelDeleteFrames { get { return (!CTRL_CMD ^ !SHIFT) && !ALT && (Input.GetKeyDown(KeyCode.Backspace) || Input.GetKeyDown(KeyCode.Delete)); } }

    public static bool LayerPanelDeleteLayerClick { get { return CTRL_CMD || SHIFT; } }
    /// <summary>
    /// W and S follow the same split as A and D: Shift adds a layer, plain steps between layers,
    /// and Space toggles Y mirroring.
    /// </summary>
    public static bool LayerPanelAddNewLayerAbove { get { return !CTRL_CMD && !SPACE && SHIFT && Input.GetKeyDown(KeyCode.W); } }
    public static bool LayerPanelAddNewLayerBelow { get { return !CTRL_CMD && !SPACE && SHIFT && Input.GetKeyDown(KeyCode.S); } }
    public static bool LayerPanelDownLayer { get { return !CTRL_CMD && !SHIFT && !SPACE && Input.GetKeyDown(KeyCode.S); } }
    public static bool LayerPanelUpLayer { get { return !CTRL_CMD && !SHIFT && !SPACE && Input.GetKeyDown(KeyCode.W); } }

    public static bool ColorPickerScrollAdjustPickerColor { get { return !PanelZoom; } }

    public static bool CanvasPanelClearPixels { get { return !CTRL_CMD && !SHIFT && !ALT && (Input.GetKeyDown(KeyCode.Backspace) || Input.GetKeyDown(KeyCode.Delete)); } }

    /// <summary>
    /// Shift plus an arrow flips diagonally, while Shift held alone marks continuous nudging.
    /// Releasing left Shift ends the nudge.
    /// </summary>
    public static bool FlipPixelsVerticalDiagonally { get { return (!CTRL_CMD && SHIFT && (Input.GetKeyDown(KeyCode.UpArrow) || Input.GetKeyDown(KeyCode.DownArrow))); } }
    public static bool FlipPixelsHorizontalDiagonally { get { return (!CTRL_CMD && SHIFT && (Input.GetKeyDown(KeyCode.LeftArrow) || Input.GetKeyDown(KeyCode.RightArrow))); } }
    public static bool NudgePixelsContinuous { get { return SHIFT; } }
    public static bool NudgePixelsContinuousStop { get { return Input.GetKeyUp(KeyCode.LeftShift); } }

    /// <summary>
    /// FillTool excludes Shift so Shift+G only toggles the grid.
    /// </summary>
    public static bool ToggleGrid { get { return SHIFT && Input.GetKeyDown(KeyCode.G); } }

    public static bool ToggleMirrorX { get { return SPACE && (Input.GetKeyDown(KeyCode.A) || Input.GetKeyDown(KeyCode.D)); } }
    public static bool ToggleMirrorY { get { return SPACE && (Input.GetKeyDown(KeyCode.W) || Input.GetKeyDown(KeyCode.S)); } }

    /// <summary>
    /// These check no modifiers, so they are also true whenever the frame, layer or mirror-toggle
    /// shortcuts on the same keys fire.
    /// </summary>
    public static bool MirrorA { get { return Input.GetKeyDown(KeyCode.A); } }
    public static bool MirrorD { get { return Input.GetKeyDown(KeyCode.D); } }
    public static bool MirrorS { get { return Input.GetKeyDown(KeyCode.S); } }
    public static bool MirrorW { get { return Input.GetKeyDown(KeyCode.W); } }
    public static bool MirrorToggleModes { get { return SPACE && Input.GetKeyDown(KeyCode.F); } }
    public static bool MirrorToggleAll { get { return Input.GetKeyDown(KeyCode.M); } }
    public static bool MirrorToggleHoriz { get { return SPACE && Input.GetKeyDown(KeyCode.H); } }
    public static bool MirrorToggleVert { get { return SPACE && Input.GetKeyDown(KeyCode.V); } }

    /// <summary>
    /// Shift and Ctrl/Cmd are excluded because Ctrl/Cmd+X is Cut.
    /// </summary>
    public static bool SwatchPanelSwapColors { get { return !SHIFT && !CTRL_CMD && Input.GetKeyDown(KeyCode.X); } }
	
	public static bool AssignAllPixels { get { return CTRL_CMD && Input.GetKeyDown(KeyCode.F); } }
	public static bool PixelAssignmentModeToggle { get { return !SHIFT && Input.GetKeyDown(KeyCode.Tab); } }
	public static bool PixelAssignmentModeNumbersToggle { get { return SHIFT && Input.GetKeyDown(KeyCode.Tab); } }
	/// <summary>
	/// Mouse button 2 is the middle button, and KeyCode.Mouse2 below is the same button, so one
	/// middle click raises both this and ToggleShowSelectedAssignments.
	/// </summary>
	public static bool PixelAssignmentResetCurrentNum { get { return Input.GetMouseButtonDown(2); } }

    /// <summary>
    /// The scroll axis sign picks the direction, and a value of 0 makes both false.
    /// </summary>
    public static bool PixelAssignUp { get { return Input.GetAxis("Mouse ScrollWheel") > 0; } }
    public static bool PixelAssignDown { get { return Input.GetAxis("Mouse ScrollWheel") < 0; } }
    public static bool PixelAssignRect { get { return ALT || SHIFT; } }
    /// <summary>
    /// No modifiers are checked, so Alpha1 also triggers ALT for the same frame.
    /// </summary>
    public static bool PixelAssign0 { get { return Input.GetKeyDown(KeyCode.Alpha0); } }
    public static bool PixelAssign1 { get { return Input.GetKeyDown(KeyCode.Alpha1); } }
    public static bool PixelAssign2 { get { return Input.GetKeyDown(KeyCode.Alpha2); } }
    public static bool PixelAssign3 { get { return Input.GetKeyDown(KeyCode.Alpha3); } }
    public static bool PixelAssign4 { get { return Input.GetKeyDown(KeyCode.Alpha4); } }
    public static bool PixelAssign5 { get { return Input.GetKeyDown(KeyCode.Alpha5); } }
    public static bool PixelAssign6 { get { return Input.GetKeyDown(KeyCode.Alpha6); } }
    public static bool PixelAssign7 { get { return Input.GetKeyDown(KeyCode.Alpha7); } }
    public static bool PixelAssign8 { get { return Input.GetKeyDown(KeyCode.Alpha8); } }
    public static bool PixelAssign9 { get { return Input.GetKeyDown(KeyCode.Alpha9); } }
    public static bool PixelAssignAutoIncrement { get { return CTRL_CMD || SHIFT; } }
	public static bool ToggleShowSelectedAssignments { get { return Input.GetKeyDown(KeyCode.Mouse2); } }

	/// <summary>
	/// BackQuote toggles the HP weight mode with no modifier checks.
	/// </summary>
	public static bool HpWeightModeToggle { get { return Input.GetKeyDown(KeyCode.BackQuote); } }
}
