/*
 * Runs the pixel editor as a single camera component that owns every handler and panel and drives
 * them through shared phases. Awake builds the handlers, then the panels, and appends the panels
 * to Handlers, so every broadcast loop reaches both in that order. Startup calls Setup, loads the
 * autosave or a blank 16x16 anim, then calls StartInit, LoadSettings, Refresh and FinishInit
 * across the whole list, one phase at a time. During a frame, code raises the "changed" flags, and
 * LateUpdate turns them into broadcasts. Quitting writes the settings into the anim and autosaves
 * it. The export methods flatten frames into PNG files.
 */
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace ValbeVan {

    [RequireComponent(typeof(Camera))]
    public class Editor : MonoBehaviour {
        //SINGLETON//
        private static Editor _instance;
        /// <summary>
        /// Assigned in Awake, so the value is null for any code that reads it before this component
        /// wakes.
        /// </summary>
        public static Editor Instance { get { return _instance; } }

		//HP WEIGHTS (ANIM.HPWEIGHTS STORES PERCENT / 100)//
		public const int NEUTRAL_HP_WEIGHT_PERCENT = 100;
		public const int ANCHOR_HP_WEIGHT_PERCENT = 0;
		public const int EXPLOSIVE_HP_WEIGHT_PERCENT = 1;
		public const int INVULNERABLE_HP_WEIGHT_PERCENT = 2;
		public const int INTANGIBLE_HP_WEIGHT_PERCENT = 3;
		public const float ANCHOR_HP_WEIGHT = ANCHOR_HP_WEIGHT_PERCENT / 100f;
		public const float EXPLOSIVE_HP_WEIGHT = EXPLOSIVE_HP_WEIGHT_PERCENT / 100f;
		public const float INVULNERABLE_HP_WEIGHT = INVULNERABLE_HP_WEIGHT_PERCENT / 100f;
		public const float INTANGIBLE_HP_WEIGHT = INTANGIBLE_HP_WEIGHT_PERCENT / 100f;

		/// <summary>
		/// After Awake, this list holds the ten handlers followed by the six panels, and every
		/// lifecycle and change broadcast walks it in that order.
		/// </summary>
		public List<IHandler> Handlers = new List<IHandler>();
        public List<Panel> Panels = new List<Panel>();

		//COMPONENTS//
		public AnimationHandler AnimationHandler { get; private set; }
		public CommandHandler CommandHandler { get; private set; }
		public CopyPasteHandler CopyPasteHandler { get; private set; }
		public CursorHandler CursorHandler { get; private set; }
		public JsonHandler JsonHandler { get; private set; }
		public HpWeightHandler HpWeightHandler { get; private set; }
		public MirroringHandler MirroringHandler { get; private set; }
		public PixelAssignmentHandler PixelAssignmentHandler { get; private set; }
		public SelectionHandler SelectionHandler { get; private set; }
		public NudgingHandler NudgingHandler { get; private set; }

		public CanvasPanel CanvasPanel { get; private set; }
		public FramePanel FramePanel { get; private set; }
		public LayerPanel LayerPanel { get; private set; }
		public MenuPanel MenuPanel { get; private set; }
		public ColorPickerPanel ColorPickerPanel { get; private set; }
		public SwatchPanel SwatchPanel { get; private set; }

		//SCREEN POSS/RECTS//
		public Vector2 MousePosGUI { get { return new Vector2(Input.mousePosition.x, Screen.height - Input.mousePosition.y);}}
		public Rect ScreenRect { get { return new Rect(0f, 0f, Screen.width, Screen.height); } }
		
        //ANIMATION/FRAME/LAYER INFO//
        public bool IsEditingPixels { get { return CommandHandler.IsEditingPixels; } }
		public AnimData Anim { get; set; }
		
		public int CurrentFrameNum { get { return FramePanel.CurrentFrameNum; } set { FramePanel.CurrentFrameNum = value; } }
		/// <summary>
		/// If the stored frame number is past the end, for example after frames were removed, it is
		/// reset to 0 through FramePanel before indexing. CurrentLayerData below has no such guard.
		/// </summary>
		public FrameData CurrentFrameData { get { if(CurrentFrameNum >= Anim.Frames.Count){ CurrentFrameNum = 0; } return Anim.Frames[CurrentFrameNum]; } }

		public int CurrentLayerNum { get { return LayerPanel.CurrentLayerNum; } set { LayerPanel.CurrentLayerNum = value; } }
		public LayerData CurrentLayerData { get { return Anim.Frames[CurrentFrameNum].Layers[CurrentLayerNum]; } }

		public int NumPixels { get{ return (Anim.Width * Anim.Height); } }

		//USED FOR EXTERNAL CONTROL//
		public bool CurrentFrameContentsChanged { get; set; }
		public bool CurrentFrameNumChanged { get; set; }
		public bool CurrentLayerContentsChanged { get; set; }
		public bool CurrentLayerNumChanged { get; set; }
        public bool RefreshAll { get; set; }

		/// <summary>
		/// Reads and writes the operating system clipboard through GUIUtility.systemCopyBuffer.
		/// </summary>
		public static string Clipboard { get{ return GUIUtility.systemCopyBuffer; } set{ GUIUtility.systemCopyBuffer = value; } }
		
		private void Awake () {
			//SINGLETON//
			_instance = this;

            //COMPONENTS - IMPORTANT THAT HANDLERS ARE CREATED FIRST//
            AnimationHandler = new AnimationHandler();
			Handlers.Add(AnimationHandler);
			CommandHandler = new CommandHandler();
			Handlers.Add(CommandHandler);
			CopyPasteHandler = new CopyPasteHandler();
			Handlers.Add(CopyPasteHandler);
			CursorHandler = new CursorHandler();
			Handlers.Add(CursorHandler);
			JsonHandler = new JsonHandler();
			Handlers.Add(JsonHandler);
			HpWeightHandler = gameObject.AddComponent<HpWeightHandler>();
			Handlers.Add(HpWeightHandler);
			MirroringHandler = new MirroringHandler();
			Handlers.Add(MirroringHandler);
			PixelAssignmentHandler = gameObject.AddComponent<PixelAssignmentHandler>();
			Handlers.Add(PixelAssignmentHandler);
			SelectionHandler = new SelectionHandler();
			Handlers.Add(SelectionHandler);
			NudgingHandler = new NudgingHandler();
			Handlers.Add(NudgingHandler);

			CanvasPanel = gameObject.AddComponent<CanvasPanel>();
			Panels.Add(CanvasPanel);
			FramePanel = gameObject.AddComponent<FramePanel>();
			Panels.Add(FramePanel);
			LayerPanel = gameObject.AddComponent<LayerPanel>();
			Panels.Add(LayerPanel);
			MenuPanel = gameObject.AddComponent<MenuPanel>();
			Panels.Add(MenuPanel);
			ColorPickerPanel = gameObject.AddComponent<ColorPickerPanel>();
			Panels.Add(ColorPickerPanel);
			SwatchPanel = gameObject.AddComponent<SwatchPanel>();
			Panels.Add(SwatchPanel);
			
			// Panels join the end of Handlers, so every later phase loop also reaches them.
			foreach(var panel in Panels) {
				Handlers.Add(panel);
			}

			//SETUP//
			foreach(IHandler handler in Handlers) {
                // Setup runs exactly once, before any anim exists.
                handler.Setup();
            }

			//LOAD ANIM FROM AUTOSAVE//
			//CATCH ERROR AND MAKE NEW ANIM//
			try {
				Anim = JsonHandler.LoadAutosave();
				//IF NULL OR U PRESSED, MAKE BLANK ANIM
				if(Anim == null || Input.GetKey(KeyCode.U)){
					Anim = CreateBlankAnim(16, 16);
					foreach(IHandler handler in Handlers) {
						handler.AssignDefaultSettings(Anim.Settings);
					}
				}
				//NORMAL INIT FUNCTIONS//
				foreach(IHandler handler in Handlers) {
					handler.StartInit();
				}
				foreach(IHandler handler in Handlers) {
					handler.LoadSettings(Anim.Settings);
				}
				foreach(IHandler handler in Handlers) {
					handler.Refresh();
				}
				foreach(IHandler handler in Handlers) {
					handler.FinishInit();
				}
			}catch(System.Exception) {
				// Any exception from loading or from any handler's init phase lands here. The
				// editor then starts over with a blank 16x16 anim and repeats the full init
				// sequence, including default settings.
				Anim = CreateBlankAnim(16, 16);
				foreach(IHandler handler in Handlers) {
					handler.AssignDefaultSettings(Anim.Settings);
				}
				foreach(IHandler handler in Handlers) {
					handler.StartInit();
				}
				foreach(IHandler handler in Handlers) {
					handler.LoadSettings(Anim.Settings);
				}
				foreach(IHandler handler in Handlers) {
					handler.Refresh();
				}
				foreach(IHandler handler in Handlers) {
					handler.FinishInit();
				}
			}
		}
		private void Start() {
			// A value of -1 asks Unity for the platform's default frame rate.
			Application.targetFrameRate = -1;
		}
		private void Update () {
			// Handlers update before the hotkeys are read, and only one hotkey action below can
			// fire per frame because of the else-if chain.
			foreach(IHandler handler in Handlers) {
                handler.OnUpdate(Time.deltaTime);
            }
			
			//HOTKEYS//
			//RESET SETTINGS//
			if(HotkeyManager.ResetSettings){
				ResetSettings();
			}
			//RESET//
			else if(HotkeyManager.Reset) {
				Reset();
			}
			//FRAME PANEL//
			else if(HotkeyManager.FramePanelExportFrameClick && Input.GetMouseButtonDown((int)MouseButton.Right)) {
				ExportFrame(CurrentFrameNum);
			}
		}

		public void ResetSettings() {
			// Replaces the whole settings object, then runs defaults, load and refresh. StartInit
			// and FinishInit are skipped, so frames and layers stay untouched.
			Anim.Settings = new EditorSettingsData();
			foreach(IHandler handler in Handlers) {
				handler.AssignDefaultSettings(Anim.Settings);
			}
			foreach(IHandler handler in Handlers) {
				handler.LoadSettings(Anim.Settings);
			}
			foreach(IHandler handler in Handlers) {
				handler.Refresh();
			}
		}
        public void Reset() {
			// Goes through the command handler with a 32x32 size, unlike the 16x16 blank used at
			// startup.
			CommandHandler.BeginCommand(new ResetCommand(32, 32));
		}
		
		private void LateUpdate () {
			//AVOID LOOPING 'CURRENT CHANGED' VARIABLES//
			if(RefreshAll) {
				foreach(IHandler handler in Handlers) {
					handler.Refresh();
				}
				RefreshAll = false;
			}
			if(CurrentFrameContentsChanged) {
				foreach(IHandler handler in Handlers) {
					handler.FrameContentsChanged(CurrentFrameNum);
				}
				CurrentFrameContentsChanged = false;
			}
			if(CurrentFrameNumChanged) {
				foreach(IHandler handler in Handlers) {
					handler.FrameNumChanged(CurrentFrameNum);
				}
				CurrentFrameNumChanged = false;
			}
			if(CurrentLayerContentsChanged) {
				foreach(IHandler handler in Handlers) {
					handler.LayerContentsChanged(CurrentLayerNum);
				}
				CurrentLayerContentsChanged = false;
			}
			if(CurrentLayerNumChanged) {
				foreach(IHandler handler in Handlers) {
					handler.LayerNumChanged(CurrentLayerNum);
				}
				CurrentLayerNumChanged = false;
			}
		}

		private void OnApplicationQuit() {
            // Settings are written into Anim.Settings first so the autosave that follows carries
            // them.
            foreach (IHandler handler in Handlers) {
                handler.SaveSettings(Anim.Settings);
            }
            JsonHandler.SaveAutosave(Anim);
		}
		
		//LOAD//
		public void LoadAnim(AnimData anim) {
			// Frame and layer indexes are reset before init so they are valid for the new anim.
			// AssignDefaultSettings is not called, so the anim's own settings are used.
			Anim = anim;
			CurrentFrameNum = 0;
			CurrentLayerNum = 0;
			foreach(IHandler handler in Handlers) {
				handler.StartInit();
			}
			foreach(IHandler handler in Handlers) {
				handler.LoadSettings(Anim.Settings);
			}
			foreach(IHandler handler in Handlers) {
				handler.Refresh();
			}
			foreach(IHandler handler in Handlers) {
				handler.FinishInit();
			}
		}
		
		//INIT//
		public AnimData CreateBlankAnim(int width, int height) {
			// Anim is assigned before the panels add content. The result starts with a white
			// current color, a blue alternate color, and whatever frame and layer the two panel
			// calls create at index 0.
			Anim = new AnimData() {Name = "NAME", Width=width, Height=height, Settings = {CurrentColor = new Color32(255, 255, 255, 255), AltColor = new Color32(0, 0, 255, 255)}};
			FramePanel.AddBlankFrame(0);
			LayerPanel.AddBlankLayerToAllFrames(0);

			return Anim;
		}
		
		//INQUIRE//
		public bool IsDraggingPanel() {
			foreach(var panel in Panels) {
				if(panel.IsBeingDragged) {
					return true;
				}
			}
			return false;
		}
		public bool IsResizingPanel() {
			foreach(var panel in Panels) {
				if(panel.IsBeingResized) {
					return true;
				}
			}
			return false;
		}
		
		//EXPORT/IMPORT//
		public void ExportFrame(int frameNum) {
			// Sized from CanvasPanel.Anim, with point filtering so pixels stay sharp. The file
			// name is relative, for example "NAME_3.png" for frame 3, and the texture is destroyed
			// once written.
			Texture2D exportTexture = new Texture2D(CanvasPanel.Anim.Width, CanvasPanel.Anim.Height, TextureFormat.ARGB32, false) {filterMode=FilterMode.Point, wrapMode=TextureWrapMode.Clamp};
			exportTexture.SetPixels32(FramePanel.GetFlattenedPixels(frameNum));
			exportTexture.Apply();

			string exportPath = Anim.Name+"_"+frameNum+".png";

			//WRITE PNG DATA TO FILE//
			Utils.SaveTextureToFile(exportTexture, exportPath);
			Destroy(exportTexture);
		}
		public void ExportSpritesheet() {
			// Lays frames out on a square grid whose side is the square root of the frame count
			// rounded up. For example, 5 frames gives a side of 3, so a 3x3 grid where four cells
			// keep the default all-zero Color32.
			int numFrames = Anim.NumFrames;
			//GET SQRT - ROUND UP TO INT//
			int sideLength = Mathf.CeilToInt(Mathf.Sqrt(numFrames));

			int frameWidth = Anim.Width;
			int frameHeight = Anim.Height;

			int exportWidth = sideLength * frameWidth;
			int exportHeight = sideLength * frameHeight;

			//PLOT PIXELS//
			Color32[] pixels = new Color32[exportWidth * exportHeight];

			int gridX = 0;
			int gridY = 0;

			for(int frameIndex = 0; frameIndex < Anim.NumFrames; frameIndex++) {
				//GET OFFSET//
				IntVector2 offset = new IntVector2(gridX*frameWidth, exportHeight - (gridY+1)*frameHeight);
				Color32[] framePixels = FramePanel.GetFlattenedPixels(frameIndex);
				//PLOT PIXELS//
				for(int i = 0; i < framePixels.Length; i++) {
					// Converts the frame-local index to x,y, shifts it by the cell offset, and
					// then re-indexes it into the wider export array.
					IntVector2 exportPos = GetPixelPosForGridIndex(i, frameWidth) + offset;
					pixels[GetGridIndexForPixelPos(exportPos, exportWidth)] = framePixels[i];
				}
				gridX++;
				if(gridX >= sideLength) {
					gridX = 0;
					gridY++;
				}
			}
			
			Texture2D exportTexture = new Texture2D(exportWidth, exportHeight, TextureFormat.ARGB32, false) {filterMode=FilterMode.Point, wrapMode=TextureWrapMode.Clamp};
			exportTexture.SetPixels32(pixels);
			exportTexture.Apply();

			string exportPath = Anim.Name+".png";

			//WRITE PNG DATA TO FILE//
			Utils.SaveTextureToFile(exportTexture, exportPath);
			Destroy(exportTexture);
		}
		public int GetGridIndexForPixelPos(IntVector2 pixelPos, int width) {
			// Row-major index: position (3,2) with width 16 gives 2*16+3 = 35.
			return (pixelPos.y * width) + pixelPos.x;
		}
		public IntVector2 GetPixelPosForGridIndex(int index, int width) {
			// Inverse of GetGridIndexForPixelPos: index 35 with width 16 gives (3,2). Integer
			// division already floors for non-negative indexes.
			return new IntVector2(index%width, Mathf.FloorToInt(index/width));
		}
		
		public void ImportPng() {
			// The file browser calls ImportPngFile with the chosen path, and playback is paused so
			// the import is not drawn over.
			UniFileBrowser.use.OpenFileWindow(ImportPngFile);
			if(AnimationHandler.IsPlaying){
				AnimationHandler.Pause();
			}
		}
		private void ImportPngFile(string path) {
			byte[] imageDataPng = File.ReadAllBytes(path);
			// The 2x2 size is a placeholder, because LoadImage resizes the texture to the decoded
			// image. A false return exits early, and the finally block still destroys the texture.
			Texture2D importedTexture = new Texture2D(2, 2, TextureFormat.ARGB32, false);
			try {
				if(!importedTexture.LoadImage(imageDataPng)) return;
				// A new anim sized to the image replaces the current one. Of the handlers, only
				// SelectionHandler is re-initialised here, before the pixels are copied.
				CreateBlankAnim(importedTexture.width, importedTexture.height);
				SelectionHandler.StartInit();
				CurrentFrameNum = 0;
				CurrentLayerNum = 0;
				for(int x = 0; x < importedTexture.width; x++) {
					for(int y = 0; y < importedTexture.height; y++) {
						// Uses the same row-major order as GetPixel, which counts rows from the
						// bottom, so the image is copied without flipping into the current layer.
						int index = y * importedTexture.width + x;
						CurrentLayerData.Pixels[index] = importedTexture.GetPixel(x, y);
					}
				}
				// The redraw is deferred to LateUpdate through the flag, and the command handler
				// is cleared after the new anim is filled.
				RefreshAll = true;
				CommandHandler.Clear();
			}catch(System.Exception e) {
				Debug.LogError(e);
			}finally {
				Destroy(importedTexture);
			}
		}
	}
}
