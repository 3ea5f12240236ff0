/*
 * Runs a two-part HSL color chooser: a narrow strip of NumRows hues and a NumColumns × NumRows
 * grid that varies saturation across columns and lightness across rows for the chosen hue.
 * GenerateColors and GeneratePickerColorsForHueIndex fill HueColors and PickerColors. SetHueColors
 * and SetPickerColors then upload those arrays into point-filtered textures, which are drawn as
 * the backgrounds of two repeat buttons. Mouse input does not change selection directly: it issues
 * editor commands, and SetSelectedHueIndex / SetSelectedPickerIndex are the setters that apply the
 * result. Refresh must have created both textures before any upload, and each array's length must
 * equal its texture's width × height.
 */
using UnityEngine;


namespace ValbeVan
{
    public class ColorPickerPanel : Panel
    {
        /// <summary>
        /// Picker background is a NumColumns × NumRows texture whose pixel (x, y) comes from
        /// PickerColors[y * NumColumns + x], so texture row 0 is the lowest-lightness row.
        /// </summary>
        private GUIStyle _pickerStyle;
        private Texture2D _pickerTexture;        
        /// <summary>
        /// Hue strip background is a 1 × NumRows texture, one pixel per entry of HueColors.
        /// </summary>
        private GUIStyle _hueStyle;
        private Texture2D _hueTexture;

        /// <summary>
        /// LoadSettings always applies these two constants, so they set the grid size regardless of
        /// the counts stored in settings; with them PickerColors holds 20 × 34 = 680 entries.
        /// </summary>
        public const int FIXED_NUM_ROWS = 34;
        public const int FIXED_NUM_COLUMNS = 20;

        public int NumRows { get; set; }    // Number of hues
        public int NumColumns { get; set; } // Saturation from 0...1 over number of pixels given

        public const int MIN_ROWS = 3;
        public const int MIN_COLUMNS = 3;
        
        /// <summary>
        /// Hue strip is two borders wide and sits one border in from the right edge of the window.
        /// With a 300-wide window and BorderSize 10 it spans x 270..290.
        /// </summary>
        public Rect HueRect
        {
            get
            {
                return new Rect(WindowRect.width - BorderSize * 3, BorderSize, BorderSize * 2, WindowRect.height - BorderSize * 2);
            }
        }

        /// <summary>
        /// Picker takes the remaining width: border, picker, one-border gap, hue strip (2 borders),
        /// border, so its width is window width minus 5 borders. With a 300-wide window that is
        /// 250, or 12.5 per column for 20 columns.
        /// </summary>
        public Rect PickerRect
        {
            get
            {
                return new Rect(BorderSize, BorderSize, WindowRect.width - BorderSize * 5, WindowRect.height - BorderSize * 2);
            }
        }

        public Color32[] HueColors { get; private set; }
        public Color32[] PickerColors { get; private set; }

        /// <summary>
        /// Both selection indices use -1 for "nothing selected"; OnGUI and DrawSelectionBoxes skip
        /// drawing for -1.
        /// </summary>
        public int SelectedPickerColorIndex { get; private set; }
        public int SelectedHueIndex { get; private set; }

        public GUIStyle STYLE_MOUSE_LABEL;

        public override void Setup()
        {
            base.Setup();

            ZoomSpeed = 300f; // Adjust this for window scaling speed
            MinScale = 100f; // Minimum Scale (AKA size) for the window
            BorderSize = 10f; // Border size between frames
            _windowID = 4;
        }

        public override void StartInit()
        {
            base.StartInit();
        }

        public override void FinishInit()
        {
            base.FinishInit();

            // Colors are rebuilt here from NumRows/NumColumns loaded by LoadSettings, and uploaded
            // into the textures created in Refresh.
            GenerateColors();
            SetHueColors(HueColors);
            SetPickerColors(PickerColors);
        }


        protected override void Window(int windowID)
        {
            if (!Initialized)
            {
                return;
            }

            GUI.BeginGroup(new Rect(Vector2.zero, WindowRect.size));

            // Picker Panel
            if (GUI.RepeatButton(PickerRect, string.Empty, _pickerStyle))
            {
                // Held presses on the picker or hue strip clear the panel's IsBeingDragged flag on
                // every frame they are held.
                IsBeingDragged = false;
            }

            // Hue Panel
            if (GUI.RepeatButton(HueRect, string.Empty, _hueStyle))
            {
                IsBeingDragged = false;
            }
            
            GUI.EndGroup();

            DrawSelectionBoxes();
        }

        public override void OnUpdate(float dt)
        {
            base.OnUpdate(dt);

            // Color input is ignored while any panel is being moved or resized or a file browser
            // is open.
            if (Editor.IsDraggingPanel() || Editor.IsResizingPanel() || Editor.JsonHandler.IsBrowsingFiles)
            {
                return;
            }

            HandleMouseInput();
        }

        private void HandleMouseInput()
        {
            if (Editor.JsonHandler.IsBrowsingFiles || Editor.IsEditingPixels)
            {
                return;
            }

            // LMB changing hue/picker color
            if (Input.GetMouseButton((int)MouseButton.Left))
            {
                // The hue strip is tested first, and a hit returns immediately, so a press on the
                // hue strip never also sets a picker color.
                int hueIndex = GetHueIndexForMousePos(MousePosGUI);
                if (hueIndex != -1)
                {
                    Editor.CommandHandler.BeginCommand(new SetColorPickerHueCommand(hueIndex));
                    return;
                }

                int pixelPosX, pixelPosY;
                if (GetPickerPixelForMousePos(MousePosGUI, out pixelPosX, out pixelPosY))
                {
                    // The grid cell under the mouse is turned into a flat index (y * NumColumns +
                    // x) for the command.
                    Editor.CommandHandler.BeginCommand(new SetColorPickerColorCommand(GetIndexForPixelPos(new IntVector2(pixelPosX, pixelPosY))));
                }
            }
            // RMB fills selected pixels with clicked color
            else if (Input.GetMouseButtonDown((int)MouseButton.Right))
            {
                int pixelPosX, pixelPosY;
                if (GetPickerPixelForMousePos(MousePosGUI, out pixelPosX, out pixelPosY))
                {
                    // Right-click fills with the color under the cursor without changing the
                    // picker selection.
                    Editor.CommandHandler.BeginCommand(new FillSelectedPixelsCommand(PickerColors[GetIndexForPixelPos(new IntVector2(pixelPosX, pixelPosY))]));
                }
            }
            // Scrolling through palette with mouse wheel
            else if (HotkeyManager.ColorPickerScrollAdjustPickerColor)
            {
                // Wheel palette scrolling is suppressed while pixel-assignment or HP-weight mode
                // is active.
                if(Editor.PixelAssignmentHandler.IsAssignmentModeActive || Editor.HpWeightHandler.IsHpWeightModeActive)
                {
                    return;
                }

                // Scrolling up moves to a higher row, which is higher lightness; scrolling down
                // moves to a lower row.
                if(Input.GetAxis("Mouse ScrollWheel") > 0f)
                {
                    GoUpPickerColor();
                }
                else if (Input.GetAxis("Mouse ScrollWheel") < 0f)
                {
                    GoDownPickerColor();
                }
            }
        }

        protected override void OnGUI()
        {
            base.OnGUI();
            if (SelectedPickerColorIndex == -1 || SelectedHueIndex == -1)
            {
                return; // the eyedropper found no picker color or hue (as DrawSelectionBoxes checks)
            }

            // The selected flat index is turned back into a cell and its on-screen rect, so the
            // label is placed at the cell it belongs to.
            Rect rect = GetPickerColorRectForPixelPos(GetPickerPixelPosForIndex(SelectedPickerColorIndex));
            
            // Rects are window-local, so the window position is added; the label is lifted one
            // cell height plus 2 so it sits above the cell.
            Vector2 labelPos = WindowRect.position + RectExtensions.XMinYMin(rect) - new Vector2(0f, GetPickerPixelSize().y + 2f);
            // STYLE_MOUSE_LABEL is shared, so its text color is reassigned before each label to
            // contrast with the color under it.
            STYLE_MOUSE_LABEL.normal.textColor = Utils.GetContrastingColor(PickerColors[SelectedPickerColorIndex]);
            string label = SelectedPickerColorIndex.ToString();
            GUI.depth = -1;
            GUI.Label(new Rect(labelPos, new Vector2(100, 100)), label, STYLE_MOUSE_LABEL);

            STYLE_MOUSE_LABEL.normal.textColor = Utils.GetContrastingColor(HueColors[SelectedHueIndex]);
            rect = GetHueRectForIndex(SelectedHueIndex);
            labelPos = WindowRect.position + RectExtensions.XMinYMin(rect) - new Vector2(0f, GetHuePixelSize().y + 2f);
            label = SelectedHueIndex.ToString();
            GUI.Label(new Rect(labelPos, new Vector2(100, 100)), label, STYLE_MOUSE_LABEL);
        }

        // Create borders around selected color/hue
        private void DrawSelectionBoxes()
        {
            // Outlines are drawn only during Repaint, so layout and input events do not queue
            // extra lines.
            if (Event.current.type != EventType.Repaint)
            {
                return;
            }

            if (SelectedPickerColorIndex != -1)
            {
                Rect rect = GetPickerColorRectForPixelPos(GetPickerPixelPosForIndex(SelectedPickerColorIndex));
                LineManager.Instance.DrawDebugRect(rect, Utils.GetContrastingColor(PickerColors[SelectedPickerColorIndex]), 1f);
            }

            if (SelectedHueIndex != -1)
            {
                Rect rect = GetHueRectForIndex(SelectedHueIndex);
                LineManager.Instance.DrawDebugRect(rect, Utils.GetContrastingColor(HueColors[SelectedHueIndex]), 1f);
            }
            
            LineManager.Instance.RenderLines();
        }

        public void GoUpPickerColor()
        {
            // Moving up adds one full row (NumColumns) to the index and is skipped on the top row.
            // With 20 columns and 680 colors, index 600 becomes 620, while 665 is not below 660
            // and stays put.
            if (SelectedPickerColorIndex < PickerColors.Length - NumColumns)
            {
                Editor.CommandHandler.BeginCommand(new SetColorPickerColorCommand(SelectedPickerColorIndex + NumColumns));
            }            
        }

        public void GoDownPickerColor()
        {
            // Moving down subtracts one row and is skipped on the bottom row (indices
            // 0..NumColumns-1), so the index never goes negative.
            if (SelectedPickerColorIndex >= NumColumns)
            {
                Editor.CommandHandler.BeginCommand(new SetColorPickerColorCommand(SelectedPickerColorIndex - NumColumns));
            }
        }

        public void SetSelectedPickerIndex(int pickerIndex)
        {
            SelectedPickerColorIndex = pickerIndex;
        }

        public void SetSelectedHueIndex(int hueIndex)
        {
            SelectedHueIndex = hueIndex;
            // A real hue change regenerates the whole picker grid for that hue and re-uploads both
            // textures; -1 only records the empty selection.
            if (hueIndex != -1)
            {
                GeneratePickerColorsForHueIndex(SelectedHueIndex);
                SetHueColors(HueColors);
                SetPickerColors(PickerColors);
            }
        }

        private void GenerateColors()
        {
            // HueColors must be allocated before the picker grid is generated, because
            // GetHueValueForHuePixelIndex derives the hue from HueColors.Length.
            HueColors = new Color32[NumRows];
            for (int i = 0; i < HueColors.Length; i++)
            {
                float hue = GetHueValueForHuePixelIndex(i);
                float sat = 0.7f;
                float lum = .5f;
                HueColors[i] = Utils.HslToRgb(hue, sat, lum);
            }
            GeneratePickerColorsForHueIndex(SelectedHueIndex);
        }

        public void GeneratePickerColorsForHueIndex(int hueIndex)
        {
            float hue = GetHueValueForHuePixelIndex(hueIndex);
            // The array is sized NumColumns × NumRows to match the picker texture exactly, as
            // SetPixels32 needs.
            PickerColors = new Color32[NumColumns * NumRows];
            for (int x = 0; x < NumColumns; x++)
            {
                for (int y = 0; y < NumRows; y++)
                {                    
                    // Flat index y * NumColumns + x matches the texture's row-major pixel order.
                    int ind = GetIndexForPixelPos(x, y);

                    float h = hue;
                    // Saturation is mapped from the column index over the range 0..NumColumns, and
                    // lightness from the row index over 0..NumRows.
                    float s = Utils.Map(x, 0, NumColumns, 0, 1);
                    float l = Utils.Map(y, 0, NumRows, 0, 1);
                    PickerColors[ind] =  Utils.HslToRgb(h, s, l);
                }
            }
        }

        /// <summary>
        /// Hue is the strip index mapped from the range 0..HueColors.Length onto 0..1, so HueColors
        /// must already exist when this is called.
        /// </summary>
        private float GetHueValueForHuePixelIndex(int index)
        {
            return Utils.Map(index, 0, HueColors.Length, 0f, 1f);
        }

        public Vector2 GetPickerPixelSize()
        {
            return new Vector2(PickerRect.width / NumColumns, PickerRect.height / NumRows);
        }

        public Vector2 GetHuePixelSize()
        {
            return new Vector2(HueRect.width, HueRect.height / NumRows);
        }

        // Given an index for a color in the picker, return the position of it
        private IntVector2 GetPickerPixelPosForIndex(int index)
        {
            // Inverse of GetIndexForPixelPos. With 20 columns, index 45 gives column 45 % 20 = 5
            // and row floor(45 / 20) = 2.
            return new IntVector2(index % NumColumns, Mathf.FloorToInt((float)index / NumColumns));
        }

        // Given a pixel color's position, find its corresponding Rect on the UI. So you can draw a box around it, etc.
        public Rect GetPickerColorRectForPixelPos(IntVector2 pixelPos)
        {
            // Row is flipped (NumRows - 1 - y) because texture row 0 is drawn at the bottom while
            // GUI y grows downward. With 34 rows, row 0 maps to the 33rd cell height from the top.
            return new Rect(PickerRect.position + new Vector2(pixelPos.x * GetPickerPixelSize().x, (NumRows - 1 - pixelPos.y) * GetPickerPixelSize().y),
                            GetPickerPixelSize());
        }

        // Given a selected hue, return the corresponding Rect on the UI it is attached to.
        public Rect GetHueRectForIndex(int index)
        {
            // Uses the same bottom-up flip as the picker, so hue index 0 is the lowest cell of the
            // strip.
            return new Rect(HueRect.position + new Vector2(0, (NumRows - 1 - index) * GetHuePixelSize().y),
                            GetHuePixelSize());
        }

        // out x and y are pixel positions in Picker
        public bool GetPickerPixelForMousePos(Vector2 mousePos, out int x, out int y)
        {
            // PickerRect is window-local, so it is shifted by the window position to compare
            // against screen-space GUI mouse coordinates.
            Rect rect = new Rect(WindowRect.position + PickerRect.position, PickerRect.size);
            if (!rect.Contains(mousePos))
            {
                x = -1;
                y = -1;
                return false;
            }
            Vector2 localMousePos = new Vector2(mousePos.x - rect.x, mousePos.y - rect.y);
            x = Mathf.FloorToInt(localMousePos.x / (rect.width / NumColumns));
            // Column and row are found by dividing the local offset by one cell's size; the row is
            // flipped so it matches texture rows and the index layout.
            y = (NumRows - 1) - Mathf.FloorToInt(localMousePos.y / (rect.height / NumRows));

            return true;
        }

        public int GetIndexForPixelPos(IntVector2 pixelPos)
        {
            return pixelPos.y * NumColumns + pixelPos.x;
        }

        public int GetIndexForPixelPos(int x, int y)
        {
            return y * NumColumns + x;
        }

        public int GetHueIndexForMousePos(Vector2 mousePos)
        {
            Rect rect = new Rect(WindowRect.position + HueRect.position, HueRect.size);
            if(!rect.Contains(mousePos))
            {
                return -1;
            }
            Vector2 localMousePos = new Vector2(mousePos.x - rect.x, mousePos.y - rect.y);
            // The strip has one column, so only the flipped row is computed. With 34 rows, a click
            // in the top cell gives 33 - 0 = 33.
            return (NumRows - 1) - Mathf.FloorToInt(localMousePos.y / (rect.height / NumRows));
        }

        protected override void StartResizing()
        {
            // No resizing for Color Picker- would mess up whole system
        }

        public override void LoadSettings(EditorSettingsData settings)
        {
            // AspectRatio is a unit vector, so Scale × AspectRatio is the window size; maxScale is
            // the largest scale at which both dimensions fit on screen. For aspect (0.6, 0.8) on
            // 1920×1080 it is min(3200, 1350) = 1350.
            float maxScale = Mathf.Min(Screen.width / AspectRatio.x, Screen.height / AspectRatio.y);
            Scale = Mathf.Clamp(settings.PanelLayoutData.ColorPickerScale, MinScale, maxScale);
            WindowRect = new Rect(settings.PanelLayoutData.ColorPickerPosX, settings.PanelLayoutData.ColorPickerPosY, AspectRatio.x * Scale, AspectRatio.y * Scale);
            
            // Grid counts come from the fixed constants here, and they must be set before Refresh
            // sizes the textures.
            NumColumns = FIXED_NUM_COLUMNS;
            NumRows = FIXED_NUM_ROWS;

            SelectedPickerColorIndex = settings.ColorPickerColorIndex;
            SelectedHueIndex = settings.ColorPickerHueIndex;
        }

        public override void SaveSettings(EditorSettingsData settings)
        {
            // Scale and Pos
            settings.PanelLayoutData.ColorPickerPosX = WindowRect.x;
            settings.PanelLayoutData.ColorPickerPosY = WindowRect.y;
            settings.PanelLayoutData.ColorPickerScale = Scale;
            settings.PanelLayoutData.ColorPickerNumColumns = NumColumns;
            settings.PanelLayoutData.ColorPickerNumRows = NumRows;
            settings.ColorPickerColorIndex = SelectedPickerColorIndex;
            settings.ColorPickerHueIndex = SelectedHueIndex;
        }

        public override void AssignDefaultSettings(EditorSettingsData settings)
        {            
            settings.PanelLayoutData.ColorPickerPosX = Screen.width; // Right side of window
            settings.PanelLayoutData.ColorPickerPosY = 0;
            settings.PanelLayoutData.ColorPickerScale = 300;
            settings.PanelLayoutData.ColorPickerNumColumns = 6;
            settings.PanelLayoutData.ColorPickerNumRows = 16;
            settings.ColorPickerColorIndex = 0;
            settings.ColorPickerHueIndex = 0;
        }

        public override Vector2 AspectRatio
        {
            get
            {
                // One extra column in the aspect ratio leaves room for the hue strip beside the
                // picker grid.
                return new Vector2(NumColumns + 1, NumRows).normalized;
            }
        }

        public override void Refresh()
        {
            // Old textures are released before new ones are created, because Refresh can run
            // repeatedly and the counts may have changed.
            Destroy(_pickerTexture);
            Destroy(_hueTexture);
            _pickerStyle = new GUIStyle();
            // Point filtering and clamp keep each color a sharp, solid cell when the small texture
            // is stretched over the button.
            _pickerTexture = new Texture2D(NumColumns, NumRows, TextureFormat.ARGB32, false) { filterMode = FilterMode.Point, wrapMode = TextureWrapMode.Clamp };
            _pickerStyle.normal.background = _pickerTexture;

            _hueStyle = new GUIStyle();
            _hueTexture = new Texture2D(1, NumRows, TextureFormat.ARGB32, false) { filterMode = FilterMode.Point, wrapMode = TextureWrapMode.Clamp };
            _hueStyle.normal.background = _hueTexture;

            GenerateColors();
            SetHueColors(HueColors);
            SetPickerColors(PickerColors);

            base.Refresh();
        }

        public void SetHueColors(Color32[] colors)
        {
            // Apply uploads the new pixels to the GPU; without it the GUI keeps showing the
            // previous colors.
            _hueTexture.SetPixels32(colors);
            _hueTexture.Apply();
        }

        public void SetPickerColors(Color32[] colors)
        {
            _pickerTexture.SetPixels32(colors);
            _pickerTexture.Apply();
        }

        public override void CreateGUIStyles()
        {
            base.CreateGUIStyles();

            // Only font and size persist from this style; OnGUI overwrites its text color before
            // every label.
            STYLE_MOUSE_LABEL = new GUIStyle()
            {
                normal = { textColor = new Color(1f, 1f, 1f, 0.2f) },
                font = Resources.Load<Font>("Fonts/Monaco"),
                fontSize = 10,                
            };
        }
    }
}
