/*
 * Draws a single full-width toolbar strip across the top of the screen with Unity's immediate-mode
 * GUI. Each Window pass lays out buttons that call straight into Editor's handlers or queue
 * undoable work through Editor.CommandHandler.BeginCommand. The panel owns the current tool mode,
 * per-tool pixel-perfect flags and rotation mirroring, which it copies to and from
 * EditorSettingsData and changes from both buttons and hotkeys in OnUpdate. Width, height and
 * frame-time edits are held in string buffers. They are committed on Return or Tab, reverted on
 * Escape, and resynced from the model by RefreshText whenever Refresh or a frame change runs.
 */
using UnityEngine;

namespace ValbeVan {
	public class MenuPanel : Panel {

		/// <summary>
		/// Current version of LANNOREL. For exported .lannorel files.
		/// </summary>
		public const int VERSION_NUM = 35;

		/// <summary>
		/// PADDING insets the content area on every side. With the Height of 32 set in Setup,
		/// ContentsHeight is 32 - 2*4 = 24, and that figure is also the width and height of every
		/// square button.
		/// </summary>
		const float PADDING 		 = 4;
		const float SPACING_BIG 	 = 10;
		const float SPACING_SMALL	 = 2;		

		#region GUISTYLES

		/// <summary>
		/// All of these stay null until CreateGUIStyles runs, and Window reads them on every pass.
		/// </summary>
		GUIStyle STYLE_BACKGROUND;
		GUIStyle STYLE_NAME;
		GUIStyle STYLE_DIMENSIONS;
		GUIStyle STYLE_BUTTON_OFF;
		GUIStyle STYLE_BUTTON_ON;
		GUIStyle STYLE_BUTTON_INACTIVE;
		GUIStyle STYLE_FRAME_NUM;
		GUIStyle STYLE_FRAME_TIME;
		GUIStyle STYLE_LOOP_MODE;
		GUIStyle STYLE_LOOP_MODE_INACTIVE;
		GUIStyle STYLE_MIRROR_MODE;
		GUIStyle STYLE_MIRROR_MODE_CHANGED;
		GUIStyle STYLE_GRID_ON;
		GUIStyle STYLE_GRID_OFF;
		GUIStyle STYLE_LANNOREL_LABEL;
		GUIStyle STYLE_BG_COLOR_DARK;
		GUIStyle STYLE_BG_COLOR_LIGHT;

		#endregion

		/// <summary>
		/// Name of the control that held keyboard focus at the last HandleFocusing call. When it
		/// differs from the live focus name, the newly focused field's text is selected.
		/// </summary>
		string _currentFocusedControl = string.Empty;
		/// <summary>
		/// Text buffers for the editable fields, kept apart from the model so partial typing such
		/// as "1" on the way to "128" is not applied. They only reach the model through
		/// HandleControls, and RefreshText overwrites them.
		/// </summary>
		string _widthStr 	   = string.Empty;
		string _heightStr 	   = string.Empty;
		string _frameTimeStr   = string.Empty;
		/// <summary>
		/// Set by UnfocusControl and consumed by HandleControls during the next Window pass, which
		/// clears focus and reloads the buffers.
		/// </summary>
		bool _shouldUnfocusControl;

		/// <summary>
		/// These four values are the ones copied in LoadSettings and SaveSettings and reset in
		/// AssignDefaultSettings.
		/// </summary>
		public ToolMode CurrentToolMode { get; private set; }
		public bool PixelPerfectBrush 	{ get; private set; }
		public bool PixelPerfectEraser 	{ get; private set; }
		public bool RotationMirroring 	{ get; private set; }

		public float Height 	 { get; private set; 	}
		public float ContentsHeight { 
			get { return Height - 2 * PADDING; }
		}

		#region PANEL INITIALIZATION

		/// <summary>
		/// Sets basic data and default values.
		/// </summary>
		public override void Setup() {
			// The panel is fixed in place and unscaled. A Height of 32 gives a ContentsHeight of
			// 24.
			base.Setup();
			IsZoomable 		= false;
			IsResizeable 	= false;
			IsDraggable 	= false;
			Scale 			= 1;
			Height 	= 32;
			_windowID = 0;
		}

		/// <summary>
		/// Sets default values that DEPEND ON DATA FROM OTHER PANELS.
		/// </summary>
		public override void StartInit() {
			base.StartInit();
		}

		/// <summary>
		/// Sets default values that DEPEND ON DATA FROM OTHER PANELS.
		/// </summary>
		public override void FinishInit() {
			base.FinishInit();
		}

		#endregion

		#region PANEL CONTENTS

		/// <summary>
		/// Window callback for OnGUI().
		/// </summary>
		/// <param name="windowID"></param>
		protected override void Window(int windowID) {
			// Nothing is drawn before initialization, so the styles and Editor references read
			// below must already exist.
			if(!Initialized) return;

			// WindowRect is rebuilt on every pass from Screen.width, so the strip follows screen
			// resizes.
			WindowRect 	= new Rect(0,0,Screen.width, Height);
			GUI.Box(WindowRect, string.Empty, STYLE_BACKGROUND);

			// The layout area is inset by PADDING on all sides. For an 800-pixel-wide screen it is
			// 792 by 24, starting at (4,4).
			GUILayout.BeginArea( new Rect( PADDING, PADDING, Screen.width - 2*PADDING, ContentsHeight ) );
			GUILayout.BeginHorizontal();
				#region IMPORT / EXPORT

				// Names given with SetNextControlName are what GUI.GetNameOfFocusedControl
				// reports. HandleControls matches "WIDTH", "HEIGHT" and "CURRENT_FRAME_TIME"
				// exactly, so renaming those breaks commit and cancel.
				GUI.SetNextControlName("IMPORT_ANIM");
				if(GUILayout.Button("LOD", STYLE_BUTTON_OFF, GUILayout.Width(ContentsHeight), GUILayout.Height(ContentsHeight)) )
					Editor.JsonHandler.Import();

				GUILayout.Space(SPACING_SMALL);

				GUI.SetNextControlName("EXPORT_ANIM");
				if(GUILayout.Button("SAV", STYLE_BUTTON_OFF, GUILayout.Width(ContentsHeight), GUILayout.Height(ContentsHeight)) )
					Editor.JsonHandler.Export();

				GUILayout.Space(SPACING_BIG);

				GUI.SetNextControlName("LANNOREL_LABEL");
				GUILayout.Label("LANNOREL:", STYLE_LANNOREL_LABEL, GUILayout.Width(ContentsHeight), GUILayout.Height(ContentsHeight) );

				GUILayout.Space(SPACING_SMALL);

				GUI.SetNextControlName("EXPORT_LANNOREL_SOURCE");
				if(GUILayout.Button("SRC", STYLE_BUTTON_OFF, GUILayout.Width(ContentsHeight), GUILayout.Height(ContentsHeight)) )
					Editor.JsonHandler.ExportLannorelSource();

				GUILayout.Space(SPACING_BIG);

				GUI.SetNextControlName("EXPORT_LANNOREL_ANIM");
				if(GUILayout.Button("ANM", STYLE_BUTTON_OFF, GUILayout.Width(ContentsHeight), GUILayout.Height(ContentsHeight)) )
					Editor.JsonHandler.ExportLannorelAnim();

				GUILayout.Space(SPACING_SMALL);

				GUI.SetNextControlName("EXPORT_SPRITESHEET");
				if(GUILayout.Button("SHT", STYLE_BUTTON_OFF, GUILayout.Width(ContentsHeight), GUILayout.Height(ContentsHeight)) )
					Editor.ExportSpritesheet();

				GUILayout.Space(SPACING_BIG);

				GUI.SetNextControlName("ANIM_NAME");
				// The name field writes into Editor.Anim.Name on every pass rather than through a
				// command, unlike the dimension and frame-time fields.
				Editor.Anim.Name = GUILayout.TextField(Editor.Anim.Name, STYLE_NAME, GUILayout.Width(200), GUILayout.Height(ContentsHeight) );

				GUILayout.Space(SPACING_BIG);

				GUI.SetNextControlName("IMPORT_PNG");
				if(GUILayout.Button("IMP", STYLE_BUTTON_OFF, GUILayout.Width(ContentsHeight), GUILayout.Height(ContentsHeight)) )
					Editor.ImportPng();

				#endregion

				GUILayout.Space(SPACING_BIG);

				#region CANVAS DIMENSIONS
				GUI.SetNextControlName("WIDTH");
				// Only the buffer changes here. The canvas is resized later, in HandleControls,
				// when Return or Tab arrives while this field is focused.
				_widthStr 	 = GUILayout.TextField(_widthStr, STYLE_DIMENSIONS, GUILayout.Width(30), GUILayout.Height(ContentsHeight) );
				GUILayout.Space(SPACING_SMALL);
				GUI.SetNextControlName("HEIGHT");
				_heightStr 	 = GUILayout.TextField(_heightStr, STYLE_DIMENSIONS, GUILayout.Width(30), GUILayout.Height(ContentsHeight) );
				#endregion

				GUILayout.Space(SPACING_BIG);

				#region MANIPULATE CANVAS

				GUI.SetNextControlName("CLEAR");
				if(GUILayout.Button("NEW", STYLE_BUTTON_OFF, GUILayout.Width(ContentsHeight), GUILayout.Height(ContentsHeight)) )
					Editor.Reset();

				GUILayout.Space(SPACING_SMALL);
				GUI.SetNextControlName("RESET");
				if(GUILayout.Button("RST", STYLE_BUTTON_OFF, GUILayout.Width(ContentsHeight), GUILayout.Height(ContentsHeight)) )
					Editor.ResetSettings();

				// Each FlexibleSpace soaks up leftover width, spreading the button groups across
				// the strip.
				GUILayout.FlexibleSpace();

				GUI.SetNextControlName("CCW");
				// RotateCanvasCommand gets false for the "CCW" button and true for "CW".
				if(GUILayout.Button("CCW", STYLE_BUTTON_OFF, GUILayout.Width(ContentsHeight), GUILayout.Height(ContentsHeight)) )
						Editor.CommandHandler.BeginCommand( new RotateCanvasCommand(false) );

				GUILayout.Space(SPACING_SMALL);

				GUI.SetNextControlName("CW");
				if(GUILayout.Button("CW", STYLE_BUTTON_OFF, GUILayout.Width(ContentsHeight), GUILayout.Height(ContentsHeight)) )
						Editor.CommandHandler.BeginCommand( new RotateCanvasCommand(true) );

				GUILayout.Space(SPACING_BIG);

				GUI.SetNextControlName("FLIP_X");
				// FlipCanvasCommand gets true for the "F/" button (FLIP_X) and false for "F\"
				// (FLIP_Y).
				if(GUILayout.Button("F/", STYLE_BUTTON_OFF, GUILayout.Width(ContentsHeight), GUILayout.Height(ContentsHeight)) )
						Editor.CommandHandler.BeginCommand( new FlipCanvasCommand(true) );

				GUILayout.Space(SPACING_SMALL);

				GUI.SetNextControlName("FLIP_Y");
				if(GUILayout.Button("F\\", STYLE_BUTTON_OFF, GUILayout.Width(ContentsHeight), GUILayout.Height(ContentsHeight)) )
						Editor.CommandHandler.BeginCommand( new FlipCanvasCommand(false) );

				#endregion

				GUILayout.FlexibleSpace();

				#region FRAME INFO

				GUI.SetNextControlName("CURRENT_FRAME_NUM");
				// A read-only label, so the frame number cannot be edited here.
				GUILayout.Label(Editor.CurrentFrameNum.ToString(), STYLE_FRAME_NUM, GUILayout.Width(ContentsHeight), GUILayout.Height(ContentsHeight) );

				GUILayout.Space(SPACING_SMALL);


				GUI.SetNextControlName("CURRENT_FRAME_TIME");
				// The frame-time buffer is committed through SetFrameTimeCommand in
				// HandleControls.
				_frameTimeStr 	 = GUILayout.TextField(_frameTimeStr, STYLE_DIMENSIONS, GUILayout.Width(30), GUILayout.Height(ContentsHeight) );

				GUILayout.Space(SPACING_BIG);

				GUI.SetNextControlName("LOOP_MODE");
				// During playback the loop mode is drawn as an inactive label, so it cannot be
				// toggled until playback stops.
				if(Editor.AnimationHandler.IsPlaying)
					GUILayout.Label( GetLoopModeString(Editor.Anim.Settings.LoopMode), STYLE_LOOP_MODE_INACTIVE, GUILayout.Width(ContentsHeight), GUILayout.Height(ContentsHeight) );
				else if(GUILayout.Button( GetLoopModeString(Editor.Anim.Settings.LoopMode), STYLE_LOOP_MODE, GUILayout.Width(ContentsHeight), GUILayout.Height(ContentsHeight) ) )
						Editor.AnimationHandler.ToggleLoopMode();

				#endregion

				GUILayout.FlexibleSpace();

				#region TOGGLE TOOL MODES

				GUI.SetNextControlName("TOOL_BRUSH");
					// The button whose mode matches CurrentToolMode gets STYLE_BUTTON_ON.
					// SetToolMode ignores a repeat click on the active tool.
					if(GUILayout.Button( "B", CurrentToolMode == ToolMode.Brush ? STYLE_BUTTON_ON : STYLE_BUTTON_OFF, 
							GUILayout.Width(ContentsHeight), GUILayout.Height(ContentsHeight)) )
						SetToolMode(ToolMode.Brush);

				GUILayout.Space(SPACING_SMALL);

				GUI.SetNextControlName("TOOL_ERASER");
					if(GUILayout.Button( "E", CurrentToolMode == ToolMode.Eraser ? STYLE_BUTTON_ON : STYLE_BUTTON_OFF, 
							GUILayout.Width(ContentsHeight), GUILayout.Height(ContentsHeight)) )
						SetToolMode(ToolMode.Eraser);

				GUILayout.Space(SPACING_SMALL);

				GUI.SetNextControlName("TOOL_FILL");
					if(GUILayout.Button( "G", CurrentToolMode == ToolMode.Fill ? STYLE_BUTTON_ON : STYLE_BUTTON_OFF, 
							GUILayout.Width(ContentsHeight), GUILayout.Height(ContentsHeight)) )
						SetToolMode(ToolMode.Fill);

				GUILayout.Space(SPACING_BIG);

				// Only for brush and eraser!

				GUI.SetNextControlName("PIXEL_PERFECT");
				// Pixel-perfect is clickable only for Brush and Eraser. For other modes
				// PixelPerfect returns false and TogglePixelPerfect changes nothing, so a dimmed
				// label stands in.
				if(CurrentToolMode == ToolMode.Brush || CurrentToolMode == ToolMode.Eraser) {
					if(GUILayout.Button( "PP", PixelPerfect ? STYLE_BUTTON_ON : STYLE_BUTTON_OFF, 
							GUILayout.Width(ContentsHeight), GUILayout.Height(ContentsHeight)) )
						TogglePixelPerfect();
				}
				else
					GUILayout.Label( "PP", STYLE_BUTTON_INACTIVE,
							GUILayout.Width(ContentsHeight), GUILayout.Height(ContentsHeight));

				GUILayout.Space(SPACING_SMALL);

				GUI.SetNextControlName("ROT_MIRROR");
					if(GUILayout.Button( "ROT", RotationMirroring ? STYLE_BUTTON_ON : STYLE_BUTTON_OFF, 
							GUILayout.Width(ContentsHeight), GUILayout.Height(ContentsHeight) )  )
						ToggleRotationMirroring();

				#endregion

				GUILayout.Space(SPACING_BIG);

				#region BLEND TOOLS

				GUI.SetNextControlName("ROTATE");
				// The caption shows the IsRotated state: "/" when true, "|" when false. The
				// setting flips directly, without a command.
				if(GUILayout.Button( Editor.Anim.Settings.IsRotated ? "/" : "|", STYLE_BUTTON_OFF, 
						GUILayout.Width(ContentsHeight), GUILayout.Height(ContentsHeight) )  )
					Editor.Anim.Settings.IsRotated = !Editor.Anim.Settings.IsRotated;

				GUILayout.Space(SPACING_SMALL);

				GUI.SetNextControlName("FLATTEN_LAYERS");
				if(GUILayout.Button( "FLT", STYLE_BUTTON_OFF, 
						GUILayout.Width(ContentsHeight), GUILayout.Height(ContentsHeight) )  )
					Editor.CommandHandler.BeginCommand( new FlattenLayersCommand() );

				GUILayout.Space(SPACING_SMALL);

				GUI.SetNextControlName("SHOW_GRID");
				// Assignment mode and normal mode each keep their own grid flag, so the button
				// toggles whichever one the current mode uses.
				if(Editor.PixelAssignmentHandler.IsAssignmentModeActive) {
					if(GUILayout.Button( "#", Editor.CanvasPanel.ShowGridAssignment ? STYLE_GRID_ON : STYLE_GRID_OFF, 
							GUILayout.Width(ContentsHeight), GUILayout.Height(ContentsHeight) ) )
						Editor.CanvasPanel.ShowGridAssignment = !Editor.CanvasPanel.ShowGridAssignment;
				}
				else {
					if(GUILayout.Button( "#", Editor.CanvasPanel.ShowGridNormal ? STYLE_GRID_ON : STYLE_GRID_OFF, 
							GUILayout.Width(ContentsHeight), GUILayout.Height(ContentsHeight) ) )
						Editor.CanvasPanel.ShowGridNormal = !Editor.CanvasPanel.ShowGridNormal;
				}

				GUILayout.Space(SPACING_SMALL);

				GUI.SetNextControlName("BG_COLOR");
				if(GUILayout.Button( "◪", Editor.Anim.Settings.IsCanvasLightMode ? STYLE_BG_COLOR_LIGHT : STYLE_BG_COLOR_DARK, 
						GUILayout.Width(ContentsHeight), GUILayout.Height(ContentsHeight) ) ) {
					// Unlike the grid toggles, the light/dark switch also raises
					// Editor.RefreshAll.
					Editor.Anim.Settings.IsCanvasLightMode = !Editor.Anim.Settings.IsCanvasLightMode;
					Editor.RefreshAll = true;
				}

				GUILayout.Space(SPACING_SMALL);

				GUI.SetNextControlName("SHOW_SELECTED_ASSIGNMENTS");
					if(GUILayout.Button( "=", Editor.PixelAssignmentHandler.ShowSelectedAssignments ? STYLE_GRID_ON : STYLE_GRID_OFF, 
							GUILayout.Width(ContentsHeight), GUILayout.Height(ContentsHeight) ) )
					Editor.PixelAssignmentHandler.ShowSelectedAssignments = !Editor.PixelAssignmentHandler.ShowSelectedAssignments;

				#endregion

				GUILayout.FlexibleSpace();

				GUI.SetNextControlName("VERSION_NUM");
				// The label reads "V.35" for the current VERSION_NUM.
				GUILayout.Label( "V." + VERSION_NUM, STYLE_LANNOREL_LABEL, GUILayout.Width(ContentsHeight), GUILayout.Height(ContentsHeight) );

				GUILayout.Space(SPACING_BIG);

				// Both handlers run after every control of this pass has been declared. That way
				// the focused-control name refers to this pass's controls.
				HandleFocusing();
				HandleControls();



			GUILayout.EndHorizontal();
			GUILayout.EndArea();
		}

		/// <summary>
		/// When focus on a control changed, select all of its contents.
		/// </summary>
		void HandleFocusing() {
			// GetStateObject fetches the TextEditor tied to the current keyboardControl. After
			// tabbing into WIDTH, its "64" comes up selected, so typing "128" replaces it rather
			// than appending. This runs on any focus change, including moves to buttons or to no
			// control.
			if(_currentFocusedControl != GUI.GetNameOfFocusedControl() ) {
				TextEditor te = (TextEditor)GUIUtility.GetStateObject(typeof(TextEditor),GUIUtility.keyboardControl);
				te.SelectAll();
				_currentFocusedControl = GUI.GetNameOfFocusedControl();
			}
		}

		void HandleControls() {
			// Confirmed.
			if( JustConfirmed() ) {
				// A width is committed only if it parses, is positive and differs from the current
				// one. "abc", "0" and "-5" are dropped, and so is an unchanged value. The height
				// is carried over from Editor.Anim.
				if(GUI.GetNameOfFocusedControl() == "WIDTH") {
					int width;
					bool parseSuccess = int.TryParse(_widthStr, out width);
					if(parseSuccess
							&& width > 0 
							&& width != Editor.Anim.Width)
						Editor.CommandHandler.BeginCommand( new SetCanvasDimensionsCommand(width, Editor.Anim.Height) );
				}
				else if(GUI.GetNameOfFocusedControl() == "HEIGHT") {
					int height;
					// This mirrors the width case: a valid new height is paired with the existing
					// Editor.Anim.Width.
					bool parseSuccess = int.TryParse(_heightStr, out height);
					if(parseSuccess
							&& height > 0 
							&& height != Editor.Anim.Height)
						Editor.CommandHandler.BeginCommand( new SetCanvasDimensionsCommand(Editor.Anim.Width, height) );
				}
				else if(GUI.GetNameOfFocusedControl() == "CURRENT_FRAME_TIME") {
					float frameTime;
					// Any positive value that parses is sent for the frame at
					// Editor.CurrentFrameNum. "0" and negative numbers are dropped.
					bool parseSuccess = float.TryParse(_frameTimeStr, out frameTime);
					if(parseSuccess && frameTime > 0)
						Editor.CommandHandler.BeginCommand( new SetFrameTimeCommand(Editor.CurrentFrameNum, frameTime) );
				}
			}
			// Cancelled.
			else if( Event.current.keyCode == KeyCode.Escape ){
				// Escape restores the focused field's buffer from the model and then drops focus.
				// A stray edit of "9999" in WIDTH reverts to the canvas's real width.
				if(GUI.GetNameOfFocusedControl() == "WIDTH")
					_widthStr = Editor.Anim.Width.ToString();
				else if(GUI.GetNameOfFocusedControl() == "HEIGHT")
					_heightStr = Editor.Anim.Height.ToString();
				else if(GUI.GetNameOfFocusedControl() == "CURRENT_FRAME_TIME")
					_frameTimeStr = Editor.CurrentFrameData.Time.ToString("#.##");

				GUI.FocusControl("");
			}


			// Cancel editing, confirmed changes.
			if(_shouldUnfocusControl) {
				// Focus is cleared before RefreshText so the reloaded model values are not
				// overwritten by a field still in edit. Any uncommitted typing is discarded.
				GUI.FocusControl("");
				RefreshText();
				_shouldUnfocusControl = false;
			}

		}

		/// <summary>
		/// Both Return and Tab count as confirmation, so tabbing out of a field also commits its
		/// value.
		/// </summary>
		bool JustConfirmed() {
			return Event.current.keyCode == KeyCode.Return || Event.current.keyCode == KeyCode.Tab;		
		}

		/// <summary>
		/// Only sets a flag. The unfocus and text reload happen during the next Window call.
		/// </summary>
		public void UnfocusControl() {
			_shouldUnfocusControl = true;
		}
		#endregion

		#region EVENT HANDLING

		/// <summary>
		/// Called on Update.
		/// </summary>
		/// <param name="dt">Delta Time since last update.</param>
		public override void OnUpdate(float dt) {
			// All hotkey handling for this panel happens here, once per update.
			HandleKeyboardInput();
		}

		void HandleKeyboardInput() {
			// Hotkeys are ignored while the JSON handler's file browser is open.
			if(Editor.JsonHandler.IsBrowsingFiles)
				return;

			// The else-if chain applies at most one hotkey per update, in this order: brush,
			// eraser, fill, pixel-perfect, rotation mirroring.
			if(HotkeyManager.BrushTool)
				SetToolMode(ToolMode.Brush);
			else if(HotkeyManager.EraserTool)
				SetToolMode(ToolMode.Eraser);
			else if(HotkeyManager.FillTool)
				SetToolMode(ToolMode.Fill);
			else if(HotkeyManager.PixelPerfectToggle)
				TogglePixelPerfect();
			else if(HotkeyManager.RotationMirroringToggle)
				ToggleRotationMirroring();
		}

		/// <summary>
		/// The flag is derived from the current tool. Brush and Eraser each have their own flag,
		/// and every other mode, such as Fill, reports false.
		/// </summary>
		public bool PixelPerfect {
			get {
				switch(CurrentToolMode) {
					case ToolMode.Brush 	: return PixelPerfectBrush;
					case ToolMode.Eraser 	: return PixelPerfectEraser;
					default 				: return false;
				}
			}
		}

		#endregion

		#region SETTINGS

		public override void LoadSettings(EditorSettingsData settings) {
			// Values are assigned directly rather than through SetToolMode, so
			// CursorHandler.SetCursor is not called here.
			CurrentToolMode = settings.CurrentToolMode;
			PixelPerfectBrush 	= settings.PixelPerfectBrush;
			PixelPerfectEraser 	= settings.PixelPerfectEraser;
			RotationMirroring 	= settings.RotationMirroring;
		}

		public override void SaveSettings(EditorSettingsData settings) {
			settings.CurrentToolMode 	= CurrentToolMode;
			settings.PixelPerfectBrush 	= PixelPerfectBrush;
			settings.PixelPerfectEraser = PixelPerfectEraser;
			settings.RotationMirroring 	= RotationMirroring;
		}

		public override void AssignDefaultSettings(EditorSettingsData settings) {
			// Defaults are the brush tool with pixel-perfect and rotation mirroring all off.
			settings.CurrentToolMode 	= ToolMode.Brush;
			settings.PixelPerfectBrush 	= false;
			settings.PixelPerfectEraser = false;
			settings.RotationMirroring 	= false;
		}

		#endregion

		#region EDITOR TOGGLES

		public void SetToolMode(ToolMode toolMode) {
			// Returning early on the same mode skips a repeat SetCursor call.
			if(CurrentToolMode == toolMode) return;

			CurrentToolMode = toolMode;
			// The cursor is updated only when the mode actually changes.
			Editor.CursorHandler.SetCursor(toolMode);
		}

		public void TogglePixelPerfect() {
			// There is no case for Fill or any other mode, so the toggle does nothing outside
			// Brush and Eraser.
			switch(CurrentToolMode) {
				case ToolMode.Brush 	: 	PixelPerfectBrush 	= !PixelPerfectBrush;	
											break;

				case ToolMode.Eraser 	: 	PixelPerfectEraser 	= !PixelPerfectEraser;	
											break;
			}
		}

		public void ToggleRotationMirroring() {
			RotationMirroring = !RotationMirroring;
		}

		#endregion

		#region REFRESH

		public override Vector2 AspectRatio {
			// The panel's ratio is always the full screen width by the fixed strip height, for
			// example 800 by 32.
			get { return new Vector2(Screen.width,Height); }
		}

		public override void Refresh() {
			// The buffers are reloaded before base.Refresh runs.
			RefreshText();
			base.Refresh();
		}

		void RefreshText() {
			// Any edit in progress in these fields is replaced by the model's values.
			_widthStr 	   = Editor.Anim.Width.ToString();
			_heightStr 	   = Editor.Anim.Height.ToString();
			// The frame time uses the same "#.##" format as the Escape path, so both show
			// identical text.
			_frameTimeStr  = Editor.CurrentFrameData.Time.ToString("#.##");
		}

		public override void CreateGUIStyles() {
			base.CreateGUIStyles();

			// Each style gets its own texture from CreateBackgroundTexture. "On" styles use a
			// faint white fill with dark text, and "off" styles use a dark fill with pale text.
			STYLE_BACKGROUND = new GUIStyle() { normal = { background = CreateBackgroundTexture(new Color(0f,0f,0f,0.3f)), } };

			STYLE_NAME = new GUIStyle() { normal = { background = CreateBackgroundTexture(new Color(0f,0f,0f,0.33f)), 
				textColor = new Color(1f,1f,1f,0.25f)} };
			ApplyDefaults(STYLE_NAME);
			
			STYLE_DIMENSIONS = new GUIStyle() { normal = { background = CreateBackgroundTexture(new Color(0f,0f,0f,0.33f)), 
				textColor = new Color(1f,1f,1f,0.33f)} };
			ApplyDefaults(STYLE_DIMENSIONS);

			STYLE_BUTTON_OFF = new GUIStyle() { normal = { background = CreateBackgroundTexture(new Color(0f,0f,0f,0.33f)), 
				textColor = new Color(1f,1f,1f,0.33f)} };
			ApplyDefaults(STYLE_BUTTON_OFF);

			STYLE_BUTTON_ON = new GUIStyle() { normal = { background = CreateBackgroundTexture(new Color(1f,1f,1f,0.15f)), 
				textColor = new Color(0f,0f,0f,0.7f)} };
			ApplyDefaults(STYLE_BUTTON_ON);

			STYLE_BUTTON_INACTIVE = new GUIStyle() { normal = { background = CreateBackgroundTexture(new Color(0f,0f,0f,0.1f)), 
				textColor = new Color(1f,1f,1f,0.1f)} };
			ApplyDefaults(STYLE_BUTTON_INACTIVE);

			STYLE_FRAME_NUM = new GUIStyle() { normal = { background = CreateBackgroundTexture(new Color(0f,0f,0f,0.15f)), 
				textColor = new Color(1f,1f,1f,0.4f)} };
			ApplyDefaults(STYLE_FRAME_NUM);

			STYLE_FRAME_TIME = new GUIStyle() { normal = { background = CreateBackgroundTexture(new Color(0f,0f,0f,0.33f)), 
				textColor = new Color(1f,1f,1f,0.3f)} };
			ApplyDefaults(STYLE_FRAME_TIME);

			STYLE_LOOP_MODE = new GUIStyle() { normal = { background = CreateBackgroundTexture(new Color(0f,0f,0f,0.2f)), 
				textColor = new Color(1f,1f,1f,0.3f)} };
			ApplyDefaults(STYLE_LOOP_MODE);
			// ApplyDefaults sets fontSize to 10, so any size override must come after it, as here.
			STYLE_LOOP_MODE.fontSize = 12;


			STYLE_LOOP_MODE_INACTIVE = new GUIStyle() { normal = { background = CreateBackgroundTexture(new Color(0f,0f,0f,0.1f)), 
				textColor = new Color(1f,1f,1f,0.15f)} };
			ApplyDefaults(STYLE_LOOP_MODE_INACTIVE);
			STYLE_LOOP_MODE_INACTIVE.fontSize = 12;

			STYLE_MIRROR_MODE = new GUIStyle() { normal = { background = CreateBackgroundTexture(new Color(0f,0f,0f,0.2f)), 
				textColor = new Color(1f,1f,1f,0.3f)} };
			ApplyDefaults(STYLE_MIRROR_MODE);
			STYLE_MIRROR_MODE.fontSize = 14;
			
			STYLE_MIRROR_MODE_CHANGED = new GUIStyle() { normal = { background = CreateBackgroundTexture(new Color(1f,1f,1f,0.15f)), 
				textColor = new Color(1f,1f,1f,0.7f)} };
			ApplyDefaults(STYLE_MIRROR_MODE_CHANGED);
			STYLE_MIRROR_MODE_CHANGED.fontSize = 14;

			STYLE_GRID_OFF = new GUIStyle() { normal = { background = CreateBackgroundTexture(new Color(0f,0f,0f,0.33f)), 
				textColor = new Color(1f,1f,1f,0.33f)} };
			ApplyDefaults(STYLE_GRID_OFF);

			STYLE_GRID_ON = new GUIStyle() { normal = { background = CreateBackgroundTexture(new Color(1f,1f,1f,0.15f)), 
				textColor = new Color(0f,0f,0f,0.7f)} };
			ApplyDefaults(STYLE_GRID_ON);

			STYLE_BG_COLOR_DARK = new GUIStyle() { normal = { background = CreateBackgroundTexture(new Color(0f,0f,0f,0.33f)), 
				textColor = new Color(1f,1f,1f,0.33f)} };
			ApplyDefaults(STYLE_BG_COLOR_DARK);
			STYLE_BG_COLOR_DARK.fontSize = 24;

			STYLE_BG_COLOR_LIGHT = new GUIStyle() { normal = { background = CreateBackgroundTexture(new Color(1f,1f,1f,0.15f)), 
				textColor = new Color(0f,0f,0f,0.7f)} };
			ApplyDefaults(STYLE_BG_COLOR_LIGHT);
			STYLE_BG_COLOR_LIGHT.fontSize = 24;

			// This style sets no background texture, so only its text color shows.
			STYLE_LANNOREL_LABEL = new GUIStyle() { normal = {textColor = new Color(0f,0f,0f,0.5f)} };
			ApplyDefaults(STYLE_LANNOREL_LABEL);
		}

		void ApplyDefaults(GUIStyle style) {
			// Every style is centered and clipped, and uses the Monaco font from Resources at size
			// 10 unless overridden afterwards.
			style.alignment = TextAnchor.MiddleCenter;
			style.clipping = TextClipping.Clip;
			// Resources.Load is called once per style as CreateGUIStyles runs.
			style.font = Resources.Load<Font>("Fonts/Monaco");
			style.fontSize = 10;
		}

		public override void FrameNumChanged(int newFrameNum)
		{
			base.FrameNumChanged(newFrameNum);
			// Refresh reloads the buffers, so the frame-time field shows the new frame's time.
			Refresh();
		}

		#endregion

		#region UTILITIES

		string GetLoopModeString(LoopMode loopMode) {
			// Loop modes map to short captions: Loop to ">>", PlayOnce to ">I", PingPong to "<I>".
			// Any other value yields an empty caption.
			switch(loopMode) {
				case LoopMode.Loop 	: 	return ">>";	
				case LoopMode.PlayOnce 	: 	return ">I";
				case LoopMode.PingPong 	:	return "<I>";
				default 				: 	return string.Empty;
			}
		}

		string GetMirrorModeString(bool mirrorHorizontal, bool mirrorVertical) {
			// Both flags give the full-width "＋", horizontal alone gives "|", vertical alone gives
			// "-", and neither gives an empty string.
			if(mirrorHorizontal && mirrorVertical)
				return "＋";
			else if(mirrorHorizontal)
				return "|";
			else if(mirrorVertical)
				return "-";
			else 
				return string.Empty;
		}

		#endregion
	}

}
