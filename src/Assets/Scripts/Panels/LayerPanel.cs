/*
 * Shows the animation's layers as a vertical, paged strip of thumbnails and lets the user select,
 * hide, delete and add layers. Window works out the visible page from CurrentLayerNum on every
 * draw, then paints highlight bars, cached layer textures, dim and hidden overlays, and layer
 * numbers. OnUpdate turns mouse clicks and hotkeys into commands sent to Editor.CommandHandler
 * instead of changing layers directly. The AllFrames methods change the layer list of every frame
 * and shift HiddenLayers so each entry still points at the same layer. Refresh builds one texture
 * per layer from the current frame, and LayerContentsChanged and FrameNumChanged overwrite those
 * textures in place, so they rely on Refresh having run after any change in layer count.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;

namespace ValbeVan {
	public class LayerPanel : Panel {
	
		//Vars
		private readonly List<GUIStyle> _layerStyles = new List<GUIStyle>();

		//Properties
		public int CurrentLayerNum { get; set; }
		/// <summary>
		/// Both values are recomputed only inside Window, so between draws they reflect the last
		/// drawn page.
		/// </summary>
		public int CurrentLayerPageNum { get; private set; }
		public int StartingLayerNum { get; private set; }
		public int NumLayersPerPage { get; set; }
		public int HoveredActualLayerNum { get; set; }

		//Settings (saved via JSON)
		public List<int> HiddenLayers = new List<int>();

		//Methods
		public int GetActualLayerNum(int pageLayerNum) {
			// Example: with 3 layers per page on page 2, StartingLayerNum is 6, so page slot 1
			// maps to layer 7.
			return StartingLayerNum + pageLayerNum;
		}

		public bool IsLayerHidden(int layerNum ) {
			return HiddenLayers.Contains(layerNum);
		}

		public void SetLayerHidden(int layerNum, bool hidden) {
			// The Contains checks stop duplicates from being added and make repeated calls
			// harmless.
			if(hidden && !IsLayerHidden (layerNum)) {
				HiddenLayers.Add (layerNum);
			}
			else if(!hidden && IsLayerHidden (layerNum)) {
				HiddenLayers.Remove (layerNum);
			}
		}

		//Panel implementation
		public override void Setup() {
			base.Setup ();
			
			ZoomSpeed = 200;
			MinScale = 100;
			BorderSize = 10;
			_windowID = 3;
		}

		public override void StartInit() {
			base.StartInit();
		}
		
		public override void FinishInit(){
			base.FinishInit();
		}
		
		protected override void Window(int windowID) {
			if(!Initialized) {
				return;
			}
			GUI.BeginGroup (new Rect(Vector2.zero, WindowRect.size));
			// Example: CurrentLayerNum 7 and 3 per page give page 2 and starting layer 6, so the
			// shown page always holds the selected layer.
			CurrentLayerPageNum = Mathf.FloorToInt((float)CurrentLayerNum / NumLayersPerPage);
			StartingLayerNum = NumLayersPerPage * CurrentLayerPageNum;
			for (int i = 0; i < NumLayersPerPage; i++) {
				
				//draw the highlight bars in the background
				Rect highlightRect = GetPageHighlightRect(i);
				GUI.Box (highlightRect, string.Empty, STYLE_EMPTY);
			
				int actualLayerNum = GetActualLayerNum(i);
				// Slots past the last layer get only the empty highlight bar; the bound is the
				// style count that Refresh built.
				if(actualLayerNum < _layerStyles.Count) {
					//draw the currently selected one darker
					if(actualLayerNum == CurrentLayerNum)
						GUI.Box (highlightRect, string.Empty, STYLE_SELECTED);
					
					Rect drawingRect = GetPageLayerRect(i);
					if(Editor.Anim.Settings.IsRotated) {
						// In rotated mode the thumbnail is shrunk by 0.14 of the bar height and
						// turned 45 degrees about its centre.
						drawingRect = drawingRect.AdjustSize(new Vector2(-1 ,-1) * highlightRect.height * 0.14f);
						GUIUtility.RotateAroundPivot(45f, drawingRect.center);
					}
					DrawLayer(drawingRect, actualLayerNum);
					// Resets the rotation so it doesn't carry over to the labels or to later
					// slots.
					GUI.matrix = Matrix4x4.identity;
				
					//layer numbers should be drawn on top of the highlight
					Rect numLabelRect = new Rect(highlightRect.position + new Vector2(3, 1), highlightRect.size);
					// The number is drawn twice, the background style one pixel right and down of
					// the foreground, so it reads over any thumbnail.
					GUI.Label (numLabelRect, actualLayerNum.ToString(), STYLE_NUMBER_LABEL_BACKGROUND);
					numLabelRect = new Rect(highlightRect.position + new Vector2(2,0), highlightRect.size);
					GUI.Label (numLabelRect, actualLayerNum.ToString(), STYLE_NUMBER_LABEL);
				}
			}
			GUI.EndGroup();
		}

		private void DrawLayer(Rect layerRect, int actualLayerNum) {
			// A held RepeatButton under the thumbnail clears IsBeingDragged, so pressing a layer
			// does not move the window.
			if(GUI.RepeatButton (layerRect, string.Empty, STYLE_GRID)) {
				IsBeingDragged = false;
			}
			GUI.Box (layerRect, string.Empty, _layerStyles[actualLayerNum]);
			// Overlays stack in order: layer texture, then dimming, then the hidden marker.
			if(actualLayerNum != CurrentLayerNum && actualLayerNum != HoveredActualLayerNum) {
				//dim layers that are neither selected nor hovered
				GUI.Box (layerRect, string.Empty, STYLE_DIMMED);
			}
			if(IsLayerHidden (actualLayerNum)) {
				GUI.Box (layerRect, string.Empty, STYLE_HIDDEN);
			}
		}
		
		public override void OnUpdate(float dt) {
			base.OnUpdate (dt);
			if(Editor.IsDraggingPanel() || Editor.IsResizingPanel()) {
				return;
			}
			
			HandleMouseInput ();
			HandleKeyboardInput ();
		}
		
		private void HandleMouseInput() {
			// Cleared every update so that, when the mouse is over no thumbnail, DrawLayer dims
			// every layer except the current one.
			HoveredActualLayerNum = -1;
			if(Editor.IsDraggingPanel() || Editor.IsResizingPanel() || Editor.JsonHandler.IsBrowsingFiles) {
				return;
			}
			for(int i = 0; i < Editor.LayerPanel.NumLayersPerPage; i ++) {
				// Layer rects are window-local, so the window position is added before testing the
				// mouse; the loop stops at the first slot hit, even an empty one.
				if(new Rect(WindowRect.position + GetPageLayerRect(i).position, GetPageLayerRect(i).size).Contains(MousePosGUI)) {
					int actualLayerNum = GetActualLayerNum(i);
					if(actualLayerNum < Editor.Anim.NumLayers) {
						HoveredActualLayerNum = actualLayerNum;
						if(Input.GetMouseButtonDown((int)MouseButton.Left)) {
							//click on the page layer.
							if(actualLayerNum != CurrentLayerNum) {
								//set the layer to the layer you selected.
								Editor.CommandHandler.BeginCommand (new SetLayerCommand(actualLayerNum));
							}
						}
						else if(Input.GetMouseButtonDown ((int)MouseButton.Right)) {
							//toggle layer visibility (or delete if the hotkey is enabled)
							if(HotkeyManager.LayerPanelDeleteLayerClick) {
								// With the delete hotkey held, a right click deletes the layer
								// instead of toggling its visibility.
								Editor.CommandHandler.BeginCommand (new DeleteLayerCommand(actualLayerNum));
							}
							else {
								Editor.CommandHandler.BeginCommand (new SetLayerHiddenCommand(actualLayerNum, !IsLayerHidden(actualLayerNum)));
							}
						}
					}
					break;
				}
			}
		}
		
		private void HandleKeyboardInput() {
			if(Editor.JsonHandler.IsBrowsingFiles) {
				return;
			}
			if(HotkeyManager.LayerPanelAddNewLayerAbove) {
				// Adding above inserts at the next index; adding below inserts at the current
				// index, pushing the current layer up one.
				Editor.CommandHandler.BeginCommand (new AddBlankLayerCommand(CurrentLayerNum + 1, CurrentLayerNum + 1));
			}
			else if(HotkeyManager.LayerPanelAddNewLayerBelow) {
				Editor.CommandHandler.BeginCommand (new AddBlankLayerCommand(CurrentLayerNum, CurrentLayerNum));
			}
			else if(HotkeyManager.LayerPanelDownLayer) {
				GoDownLayer();
			}
			else if(HotkeyManager.LayerPanelUpLayer) {
				GoUpLayer();
			}
		}
		
		private void GoDownLayer() {
			// With one layer there is nowhere to move.
			if(Editor.Anim.NumLayers == 1) return;
			// Clamped at 0; on layer 0 newLayer equals CurrentLayerNum, so no command is sent.
			int newLayer = Mathf.Max(CurrentLayerNum - 1, 0);
			if(CurrentLayerNum != newLayer) {
				Editor.CommandHandler.BeginCommand (new SetLayerCommand(newLayer));
			}
		}
		
		private void GoUpLayer() {
			if(Editor.Anim.NumLayers == 1) return;
			// Clamped to the top layer, e.g. 4 layers on layer 3 stays at 3.
			int newLayer = Mathf.Min (CurrentLayerNum + 1, Editor.Anim.NumLayers - 1);
			if(CurrentLayerNum != newLayer) {
				Editor.CommandHandler.BeginCommand (new SetLayerCommand(newLayer));
			}
		}
		
		public void SetCurrentLayerNum(int layerNum) {
			CurrentLayerNum = layerNum;
			Editor.CurrentLayerNumChanged = true;
		}
		
		public void AddLayer(int frameNum, int layerNum, Color32[] pixels) {
			// Inserts into one frame only and leaves NumLayers and HiddenLayers unchanged.
			Editor.Anim.Frames [frameNum].Layers.Insert (layerNum, new LayerData(){ Pixels = pixels });
		} 
		
		public void AddNewLayerData(int frameNum, int layerNum, int numPixels) {
			Color32[] pixels = new Color32[numPixels];
			for(int i = 0; i < numPixels; i ++) {
				// Each pixel is set to fully transparent.
				pixels[i] = Color.clear;
			}
			Editor.Anim.Frames[frameNum].Layers.Insert(layerNum, new LayerData() { Pixels = pixels });
		}
		
		public void AddBlankLayerToAllFrames(int layerNum) {
			foreach(FrameData frame in Editor.Anim.Frames) {
				Color32[] pixels = new Color32[Editor.Anim.Width * Editor.Anim.Height];
				for(int i = 0; i < Editor.Anim.Width * Editor.Anim.Height; i ++) {
					pixels[i] = Color.clear;
				}
				frame.Layers.Insert (layerNum, new LayerData(){ Pixels = pixels } );
			}
			Editor.Anim.NumLayers ++;
			// Hidden indices at or above the insertion point shift up: hidden {1,3} with an insert
			// at 2 becomes {1,4}.
			HiddenLayers = HiddenLayers.Select(hiddenLayer => hiddenLayer >= layerNum ? hiddenLayer + 1 : hiddenLayer).ToList();
			Editor.RefreshAll = true;
		}
		
		public void AddLayersToAllFrames(int layerNum, List<LayerData> layerDatas) {
			for(int i = 0; i < Editor.Anim.NumFrames; i ++) {
				// layerDatas is indexed by frame, so it needs an entry for each of the NumFrames
				// frames.
				Editor.Anim.Frames[i].Layers.Insert (layerNum, layerDatas[i]);
			}
			Editor.Anim.NumLayers ++;
			
			List<int> newHiddenLayers = new List<int>();
			foreach(int hiddenLayer in HiddenLayers) {
				if(hiddenLayer >= layerNum) {
					newHiddenLayers.Add(hiddenLayer + 1);
				}
				else {
					newHiddenLayers.Add(hiddenLayer);
				}
			}
			HiddenLayers = newHiddenLayers;
			
			Editor.RefreshAll = true;
		}
		
		public void RemoveLayerFromAllFrames(int layerNum) {
			// The last remaining layer is never removed.
			if(Editor.Anim.NumLayers == 1) return;
			foreach(FrameData frame in Editor.Anim.Frames) {
				frame.Layers.RemoveAt (layerNum);
			}
			// Runs before NumLayers is decremented, so NumLayers - 1 is the old top index.
			// Removing a layer below the selection, or the selected top layer, moves the selection
			// down: 4 layers, current 3, remove 3 gives current 2.
			if(layerNum < CurrentLayerNum || (layerNum == CurrentLayerNum && CurrentLayerNum == Editor.Anim.NumLayers - 1)) {
				if(CurrentLayerNum != 0) {
					CurrentLayerNum --;
				}
			}
			Editor.Anim.NumLayers --;
			
			List<int> newHiddenLayers = new List<int>();
			foreach(int hiddenLayer in HiddenLayers) {
				// The removed layer's hidden entry is dropped and higher entries move down one, so
				// {1,2,4} with layer 2 removed becomes {1,3}.
				if(hiddenLayer == layerNum) {
					continue;
				}
				else if(layerNum < hiddenLayer) {
					newHiddenLayers.Add(hiddenLayer - 1);
				}
				else {
					newHiddenLayers.Add(hiddenLayer);
				}
			}
			HiddenLayers = newHiddenLayers;
			
			Editor.RefreshAll = true;
		}
		
		public Vector2 GetLayerSize() {
			// Height leaves NumLayersPerPage + 1 borders: a 340-high window with border 10 and 3
			// per page gives (340 - 40) / 3 = 100.
			return new Vector2(WindowRect.width - BorderSize * 2, (WindowRect.height - BorderSize * (NumLayersPerPage + 1)) / NumLayersPerPage); 
		}
		
		public Rect GetPageLayerRect(int pageLayerNum) {
			Vector2 layerSize = GetLayerSize();
			// Slot 0 sits at the bottom: with the numbers above it starts at y = 10 + 2 * 110 =
			// 230, slot 2 at y = 10.
			return new Rect(BorderSize, BorderSize + (NumLayersPerPage - 1 - pageLayerNum) * (layerSize.y + BorderSize), layerSize.x, layerSize.y);
		}
		
		private Rect GetPageHighlightRect(int pageLayerNum) {
			Vector2 layerSize = GetLayerSize();
			// The highlight bar spans the full window width from x = 0, with the same vertical
			// placement as the layer rect.
			return new Rect(0, BorderSize + (NumLayersPerPage - 1 - pageLayerNum) * (layerSize.y + BorderSize), layerSize.x + BorderSize * 2, layerSize.y);
		}
		
		protected override void StartResizing() {
			Editor.CommandHandler.BeginCommand (new ResizeLayerPanelCommand(_hoveredCorner));
		}
		
		public override void LoadSettings (EditorSettingsData settings)
		{
			// AspectRatio is normalized, so this is the largest scale whose window still fits on
			// screen.
			float maxScale = Mathf.Min(Screen.width / AspectRatio.x, Screen.height / AspectRatio.y);
			Scale = Mathf.Clamp (settings.PanelLayoutData.LayerScale, MinScale, maxScale);
			WindowRect = new Rect(settings.PanelLayoutData.LayerPosX, settings.PanelLayoutData.LayerPosY, AspectRatio.x  * Scale, AspectRatio.y * Scale);
			
			NumLayersPerPage = settings.PanelLayoutData.NumLayersPerPage;
			// Falls back to an empty list when the saved settings have none.
			HiddenLayers = settings.HiddenLayers ?? new List<int>();
			
			CurrentLayerNum = settings.CurrentLayerNum;
		}
		
		public override void SaveSettings (EditorSettingsData settings)
		{
			settings.PanelLayoutData.LayerPosX = WindowRect.x;
			settings.PanelLayoutData.LayerPosY = WindowRect.y;
			settings.PanelLayoutData.LayerScale = Scale;
			settings.PanelLayoutData.NumLayersPerPage = NumLayersPerPage;
			settings.HiddenLayers = HiddenLayers;
			
			settings.CurrentLayerNum = CurrentLayerNum;
		}
		
		public override void AssignDefaultSettings (EditorSettingsData settings)
		{
			settings.PanelLayoutData.LayerPosX = Screen.width;
			settings.PanelLayoutData.LayerPosY = Screen.height;
			settings.PanelLayoutData.LayerScale = 250;
			settings.PanelLayoutData.NumLayersPerPage = 3;
			
			settings.CurrentLayerNum = 0;
		}
		
		public override Vector2 AspectRatio {
			get {
				// Example: a 32x32 animation with 3 per page gives (32, 96) normalized to about
				// (0.316, 0.949), which Scale then multiplies.
				return new Vector2(Editor.Anim.Width, Editor.Anim.Height * NumLayersPerPage).normalized;
			}
		}
		
		public override void Refresh() {
			// Old textures are destroyed before the list is rebuilt, since clearing the list alone
			// would not free them.
			foreach(GUIStyle oldStyle in _layerStyles) Destroy (oldStyle.normal.background);
			_layerStyles.Clear ();
			for(int i = 0; i < Editor.Anim.NumLayers; i ++) {
				GUIStyle style = new GUIStyle();
				Texture2D texture = new Texture2D (Editor.Anim.Width, Editor.Anim.Height, TextureFormat.ARGB32, false) { filterMode = FilterMode.Point, wrapMode = TextureWrapMode.Clamp };
				// Without a current frame the textures are created but their pixels are not set.
				if(Editor.CurrentFrameData != null) {
					texture.SetPixels32 (Editor.CurrentFrameData.Layers[i].Pixels);
				}
				texture.Apply ();
				style.normal.background = texture;
				
				_layerStyles.Add (style);
			}
			base.Refresh ();
		}
		
		public override void LayerContentsChanged (int layerNum)
		{
			// Reuses the existing texture, so layerNum must be below the style count built by
			// Refresh.
			Texture2D texture = _layerStyles[layerNum].normal.background;
			texture.SetPixels32 (Editor.CurrentFrameData.Layers[layerNum].Pixels);
			texture.Apply ();
		}
		
		public override void FrameNumChanged (int newFrameNum)
		{
			// After a frame change every layer texture is refilled from the new frame without
			// being recreated.
			for(int i = 0; i < Editor.Anim.NumLayers; i ++) {
				Texture2D texture = _layerStyles[i].normal.background;
				texture.SetPixels32 (Editor.CurrentFrameData.Layers[i].Pixels);
				texture.Apply ();
			}
		}
	}
}
