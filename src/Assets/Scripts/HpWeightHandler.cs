/*
 * Lets the user paint a per-pixel HP weight, entered as a whole percent, onto the animation while
 * a weight mode is on. Each frame, OnUpdate reads hotkeys to toggle the mode, type or step
 * CurrentWeightPercent, and turn mouse clicks into undoable brush, eraser, fill, eyedrop and clear
 * commands handed to the command handler. OnGUI draws a label beside the cursor and a number or
 * letter over each weighted pixel of the current layer. Weights are stored as fractions in
 * Editor.Anim.HpWeights, keyed by pixel data index, and a grid cell reaches its index through its
 * layer's PixelAssignments. Refresh builds an overlay texture sized to the canvas and
 * RefreshTexture fills it, so Refresh must run first and again whenever the canvas size changes.
 */
using UnityEngine;
using System;

namespace ValbeVan
{
	public class HpWeightHandler : MonoBehaviour, IHandler
	{
		/// <summary>
		/// These accessors go through the Editor singleton on every read instead of caching it.
		/// </summary>
		public Editor Editor { get { return Editor.Instance; } }
		public CanvasPanel CanvasPanel { get { return Editor.Instance.CanvasPanel; } }
		public MenuPanel MenuPanel { get { return Editor.Instance.MenuPanel; } }

		/// <summary>
		/// Read by OnGUI and both input handlers; set it through SetHpWeightMode so the camera
		/// color and pixel assignment mode change with it.
		/// </summary>
		public bool IsHpWeightModeActive { get; set; }
		/// <summary>
		/// Weight the brush paints, in whole percent. The down step floors it at 0, but nothing
		/// caps it above: typing 1, 5, 0 quickly gives 150.
		/// </summary>
		public int CurrentWeightPercent { get; set; }

		/// <summary>
		/// While true, a new digit is appended to the current value instead of replacing it.
		/// </summary>
		private bool IsSettingNumericValue { get { return _numericTimer > 0f; } }
		/// <summary>
		/// Seconds left in the digit-entry window. HandleNumericKeys counts it down only while the
		/// mode is active.
		/// </summary>
		private float _numericTimer;
		private float NUMERIC_SET_DELAY = 0.4f;

        public GUIStyle STYLE_MOUSE_LABEL_FRONT;
        public GUIStyle STYLE_MOUSE_LABEL_BACK;
        public GUIStyle STYLE_MOUSE_LABEL_NUMERIC_FRONT;
        public GUIStyle STYLE_MOUSE_LABEL_NUMERIC_BACK;

        /// <summary>
        /// SetHpWeightMode swaps between these two camera background colors to show which mode is
        /// on.
        /// </summary>
        private readonly Color32 _normalBackgroundColor = new Color32(64, 75, 59, 255);
        private readonly Color32 _hpWeightBackgroundColor = new Color32(100, 75, 155, 255);
        /// <summary>
        /// One color per canvas cell, in grid-index order. Refresh allocates it and RefreshTexture
        /// fills it.
        /// </summary>
        private Color32[] _weightPixels;

        /// <summary>
        /// Its background is the weight overlay texture. It stays null until Refresh first runs.
        /// </summary>
        public GUIStyle WeightStyle { get; private set; }

		/// <summary>
		/// The styles must exist before the first OnGUI call, and the brush starts at the neutral
		/// weight.
		/// </summary>
		private void Awake()
		{
            CreateGUIStyles();
            CurrentWeightPercent = Editor.NEUTRAL_HP_WEIGHT_PERCENT;
		}

		public void Setup() {}

		public void StartInit() { }
		public void FinishInit() {}

		private void OnGUI()
		{
            // Nothing is drawn while the file browser is open, so labels never cover its window.
            if (!IsHpWeightModeActive || Editor.JsonHandler.IsBrowsingFiles)
            {
                return;
            }

            LabelMousePixelNum();
            LabelPixelAssignments();
        }

		public void OnUpdate(float dt)
		{
			// The toggle is handled first, so digits and clicks in the same frame already see the
			// new mode.
			HandleKeyboardInput();
			HandleNumericKeys();
			HandleMouseInput();
		}

		private void HandleKeyboardInput()
		{
			if (HotkeyManager.HpWeightModeToggle)
			{
				SetHpWeightMode(!IsHpWeightModeActive);
			}

			if (IsHpWeightModeActive)
			{
				// The clear key acts only when no selection is active, leaving the key to the
				// selection otherwise.
				if (HotkeyManager.CanvasPanelClearPixels)
				{
					if (!Editor.SelectionHandler.IsSelectionActive)
					{
						Editor.CommandHandler.BeginCommand(new ClearHpWeightsCommand());
					}
				}
            }
		}

		public void SetHpWeightMode(bool active)
		{
			IsHpWeightModeActive = active;

            // Pixel assignment mode is switched off in both directions, so after this call the two
            // modes are never on together.
            Editor.PixelAssignmentHandler.IsAssignmentModeActive = false;

            Camera.main.backgroundColor = IsHpWeightModeActive ? _hpWeightBackgroundColor : _normalBackgroundColor;
		}

        private void HandleNumericKeys()
        {
            if (!IsHpWeightModeActive)
            {
                return;
            }

            if (_numericTimer > 0f)
            {
                // This uses Time.deltaTime rather than the dt that OnUpdate receives.
                _numericTimer -= Time.deltaTime;
            }

            // -1 means no digit was pressed. If several digit keys register in one frame, the if
            // chain keeps the lowest.
            int pressedNum = -1;
            if (HotkeyManager.PixelAssign0)
            {
                pressedNum = 0;
            }
            else if (HotkeyManager.PixelAssign1)
            {
                pressedNum = 1;
            }
            else if (HotkeyManager.PixelAssign2)
            {
                pressedNum = 2;
            }
            else if (HotkeyManager.PixelAssign3)
            {
                pressedNum = 3;
            }
            else if (HotkeyManager.PixelAssign4)
            {
                pressedNum = 4;
            }
            else if (HotkeyManager.PixelAssign5)
            {
                pressedNum = 5;
            }
            else if (HotkeyManager.PixelAssign6)
            {
                pressedNum = 6;
            }
            else if (HotkeyManager.PixelAssign7)
            {
                pressedNum = 7;
            }
            else if (HotkeyManager.PixelAssign8)
            {
                pressedNum = 8;
            }
            else if (HotkeyManager.PixelAssign9)
            {
                pressedNum = 9;
            }
            if (pressedNum != -1)
            {
                if (IsSettingNumericValue)
                {
                    // Example: pressing 2 and then 5 within 0.4 s gives 2, then 2*10+5 = 25. A
                    // digit pressed after the timer runs out starts a new value.
                    CurrentWeightPercent = (CurrentWeightPercent * 10) + pressedNum;
                }
                else
                {
                    CurrentWeightPercent = pressedNum;
                }
                // Each digit restarts the window, so a multi-digit value needs every key within
                // 0.4 s of the previous one.
                _numericTimer = NUMERIC_SET_DELAY;

                // Typing a weight while the eraser is selected switches to the brush, so the next
                // click paints that weight.
                if (MenuPanel.CurrentToolMode == ToolMode.Eraser)
                {
                    MenuPanel.SetToolMode(ToolMode.Brush);
                }
            }
        }

        private void LabelMousePixelNum()
        {
            // The cursor shows no label while the brush holds the neutral weight.
            if (CurrentWeightPercent == Editor.NEUTRAL_HP_WEIGHT_PERCENT)
            {
                return;
            }

            // Input.mousePosition has its origin at the bottom left and GUI at the top left, so y
            // is flipped. The offset places the label below and right of the cursor.
            Vector2 pos = new Vector2(Input.mousePosition.x, Screen.height - Input.mousePosition.y) + new Vector2(15f, 13f);
            string label;
            if (CurrentWeightPercent == Editor.ANCHOR_HP_WEIGHT_PERCENT)
            {
                label = "A";
            }
            else if (CurrentWeightPercent == Editor.EXPLOSIVE_HP_WEIGHT_PERCENT)
            {
                label = "E";
            }
            else if (CurrentWeightPercent == Editor.INVULNERABLE_HP_WEIGHT_PERCENT)
            {
                label = "R";
            }
            else if (CurrentWeightPercent == Editor.INTANGIBLE_HP_WEIGHT_PERCENT)
            {
                label = "I";
            }
            else
            {
                label = CurrentWeightPercent.ToString();
            }
            GUI.depth = -1;
            // The dark shadow label is drawn first and the light one 1 pixel up and left of it.
            // The red pair is used while digits are being typed.
            GUI.Label(new Rect(pos, new Vector2(100f, 100f)), label, IsSettingNumericValue ? STYLE_MOUSE_LABEL_NUMERIC_BACK : STYLE_MOUSE_LABEL_BACK);
            GUI.depth = -2;
            GUI.Label(new Rect(pos - new Vector2(1f, 1f), new Vector2(100f, 100f)), label, IsSettingNumericValue ? STYLE_MOUSE_LABEL_NUMERIC_FRONT : STYLE_MOUSE_LABEL_FRONT);
        }

        private void LabelPixelAssignments()
		{
			GUI.depth = -2;

			// Goes from 0 to 1 and back about 1.6 times a second, since sin(10t) has a period of
			// about 0.63 s.
			float letterPulse = 0.5f + Mathf.Sin(Time.time * 10f) * 0.5f;

			// Visits every canvas cell but reads only the current layer.
			for (int x = 0; x < Editor.Anim.Width; x++)
			{
				for (int y = 0; y < Editor.Anim.Height; y++)
				{
					int index = CanvasPanel.GetGridIndexForPixelPos(x, y);

					if (Editor.CurrentLayerData.PixelAssignments.ContainsKey(index) && !Editor.LayerPanel.IsLayerHidden(Editor.CurrentLayerNum))
					{
						int pixelIndex = Editor.CurrentLayerData.PixelAssignments[index].pixelDataIndex;

						// Assigned cells with no weight entry draw nothing.
						if (Editor.Anim.HpWeights.ContainsKey(pixelIndex))
						{
							// Draw pixel assignment numbers.
							Vector2 drawPos = CanvasPanel.GetGUIPosForPixelPos(new IntVector2(x, y));
							// The stored fraction is rounded to a percent before matching the
							// special values, so 0.999 and 1.0 both give 100.
							int hpWeightNum = Mathf.RoundToInt(Editor.Anim.HpWeights[pixelIndex] * 100f);
							if (hpWeightNum == Editor.ANCHOR_HP_WEIGHT_PERCENT)
							{
								Utils.DrawLetter("A", drawPos, new Color(0.5f, 0.5f, 0f), CanvasPanel.PixelSize.x * 0.33f);
							}
							else if (hpWeightNum == Editor.EXPLOSIVE_HP_WEIGHT_PERCENT)
							{
								Utils.DrawLetter("E", drawPos, new Color(1f, 0f, 0f), CanvasPanel.PixelSize.x * 0.33f);
							}
							else if (hpWeightNum == Editor.INVULNERABLE_HP_WEIGHT_PERCENT)
							{
								Utils.DrawLetter("R", drawPos, new Color(0.3f, 0.3f, 1f), CanvasPanel.PixelSize.x * 0.33f);
							}
							else if (hpWeightNum == Editor.INTANGIBLE_HP_WEIGHT_PERCENT)
							{
								Utils.DrawLetter("I", drawPos, new Color(1f, 0.5f, 1f), CanvasPanel.PixelSize.x * 0.33f);
							}
							else
							{
								// Below neutral, Utils.Map gets 1 to 0 as its input range; at or
								// above it gets 1 to 3. Both map onto an alpha of 0.25 to 0.66.
								float transparency = hpWeightNum < Editor.NEUTRAL_HP_WEIGHT_PERCENT ? Utils.Map(hpWeightNum / 100f, 1f, 0f, 0.25f, 0.66f) : Utils.Map(hpWeightNum / 100f, 1f, 3f, 0.25f, 0.66f);
								
								Color textColor = new Color(1f, 1f, 1f, transparency);
								Utils.DrawNumber(drawPos, Mathf.RoundToInt(Editor.Anim.HpWeights[pixelIndex] * 100f), textColor, CanvasPanel.PixelSize.x * 0.33f);
							}
						}
					}
					else if (CanvasPanel.GetCurrentPixel(x, y).a > 0 && !Editor.CurrentLayerData.PixelAssignments.ContainsKey(index))
					{
						// Draw "X" cursor where pixel has no assignment.
						Vector2 drawPos = CanvasPanel.GetGUIPosForPixelPos(new IntVector2(x, y));
						Color32 pixel = Editor.CurrentLayerData.Pixels[index];
						Color textColor = pixel.a > 0 ? Utils.GetContrastingColor(Editor.CurrentLayerData.Pixels[index]) : Color.white;
						textColor = new Color(textColor.r, textColor.g, textColor.b, 0.5f);
						Color flashingColor = Color.Lerp(textColor, Color.red, letterPulse);
						// The size shrinks as the pulse rises: 0.35 of a pixel's width at pulse 0,
						// and 0.15 at pulse 1.
						float letterSize = CanvasPanel.PixelSize.x * (0.15f + ((1f - letterPulse) * 0.2f));
						Utils.DrawLetter("X", drawPos, flashingColor, letterSize);
					}
				}
			}

			// Called once after all the letters are drawn.
			LineManager.Instance.RenderLines();
		}

		private void HandleMouseInput()
		{
            if (!IsHpWeightModeActive || Editor.JsonHandler.IsBrowsingFiles)
            {
                return;
            }

			int x;
			int y;
			// Acts only while the mouse is over a canvas pixel. The x and y found here are used by
			// the eyedropper.
			if (CanvasPanel.GetPixelPosForMousePos(CanvasPanel.MousePosAABB, out x, out y))
			{
				// A left click starts a command only with no selection active. Tools other than
				// brush, eraser and fill do nothing here.
				if (Input.GetMouseButtonDown((int)MouseButton.Left))
				{
					if (!Editor.SelectionHandler.IsSelectionActive)
					{
						if (MenuPanel.CurrentToolMode == ToolMode.Brush)
						{
							Editor.CommandHandler.BeginCommand(new EditHpWeightsCommand(false));
						}
						else if (MenuPanel.CurrentToolMode == ToolMode.Eraser)
						{
							Editor.CommandHandler.BeginCommand(new EditHpWeightsCommand(true));
						}
						else if (MenuPanel.CurrentToolMode == ToolMode.Fill)
						{
							Editor.CommandHandler.BeginCommand(new FillHpWeightsCommand());
						}
					}
				}
				else if (Input.GetMouseButtonDown((int)MouseButton.Right))
				{
					// Right-click with the quick-flood modifier fills. Without it, right-click
					// picks up the weight under the cursor.
					if (HotkeyManager.QuickFloodModifier)
					{
						QuickFloodFill();
					}
					else
					{
						Editor.CommandHandler.BeginCommand(new EyedropHpWeightCommand(new IntVector2(x, y)));
					}
				}
				// Shortcuts from the pixel assignment tool.
				else if (HotkeyManager.PixelAssignmentResetCurrentNum)
				{
                    CurrentWeightPercent = Editor.NEUTRAL_HP_WEIGHT_PERCENT;
				}
				// The up and down steps are skipped while PanelZoom is held.
				if (!HotkeyManager.PanelZoom)
				{
                    if (HotkeyManager.PixelAssignUp)
                    {
                        int increment;
                        // Steps are 1 below the intangible value, 2 at it, and 5 above it. With
                        // intangible at I, up goes I-1 → I → I+2 → I+7.
                        if (CurrentWeightPercent < Editor.INTANGIBLE_HP_WEIGHT_PERCENT)
                        {
                            increment = 1;
                        }
                        else if (CurrentWeightPercent == Editor.INTANGIBLE_HP_WEIGHT_PERCENT)
                        {
                            increment = 2;
                        }
                        else
                        {
                            increment = 5;
                        }

                        CurrentWeightPercent += increment;
                    }
                    else if (HotkeyManager.PixelAssignDown)
                    {
                        int increment;
                        // These bounds mirror the up step, so down retraces the same stops: I+7 →
                        // I+2 → I → I-1.
                        if (CurrentWeightPercent <= Editor.INTANGIBLE_HP_WEIGHT_PERCENT + 1)
                        {
                            increment = 1;
                        }
                        else if (CurrentWeightPercent == Editor.INTANGIBLE_HP_WEIGHT_PERCENT + 2)
                        {
                            increment = 2;
                        }
                        else
                        {
                            increment = 5;
                        }

                        // Clamped at 0 so the weight never goes negative.
                        CurrentWeightPercent = Mathf.Max(CurrentWeightPercent - increment, 0);
                    }
                }

            }
        }

		private void QuickFloodFill()
		{
			// The quick fill paints with the brush or fill tool and erases with the eraser. Other
			// tools do nothing.
			if (MenuPanel.CurrentToolMode == ToolMode.Brush || MenuPanel.CurrentToolMode == ToolMode.Fill)
			{
				Editor.CommandHandler.BeginCommand(new FillHpWeightsCommand());
			}
			else if (MenuPanel.CurrentToolMode == ToolMode.Eraser)
			{
				Editor.CommandHandler.BeginCommand(new FillHpWeightsCommand(true));
			}
		}

		// IHandler callbacks

		public void LoadSettings(EditorSettingsData settings) {}

		public void SaveSettings(EditorSettingsData settings) {}

		public void AssignDefaultSettings(EditorSettingsData settings) {}

		public void FrameContentsChanged(int frameNum) {}

		public void FrameNumChanged(int newFrameNum)
		{
			// Assignments belong to each frame (RefreshTexture reads CurrentFrameData), so
			// changing frames rebuilds the overlay.
			Refresh();
		}

		public void LayerContentsChanged(int layerNum) {}

		public void LayerNumChanged(int layerNum) {}

		public void Refresh()
		{
            // The buffer and texture are rebuilt to the current canvas size. The old background
            // texture is destroyed first so it is not leaked.
            _weightPixels = new Color32[Editor.Anim.Width * Editor.Anim.Height];

            Destroy(WeightStyle?.normal.background);
            WeightStyle = new GUIStyle();
            // Point filtering keeps each cell a sharp block when stretched over the canvas. Clamp
            // stops edge texels wrapping around.
            Texture2D tex = new Texture2D(Editor.Anim.Width, Editor.Anim.Height, TextureFormat.ARGB32, false)
            {
                filterMode = FilterMode.Point,
                wrapMode = TextureWrapMode.Clamp
            };
            WeightStyle.normal.background = tex;
            RefreshTexture();
        }

        public void RefreshTexture()
        {
            // Reset pixel weight data.
            for (int i = 0; i < _weightPixels.Length; i++)
            {
                // Cleared to transparent so cells with no weight show nothing.
                _weightPixels[i] = new Color32(0, 0, 0, 0);
            }

            // Display textures with assignment colors.
            for (int i = 0; i < Editor.Anim.Width * Editor.Anim.Height; i++)
            {
                int pixelIndex = -1;
                // Scans from the highest layer index down and takes the first visible layer with
                // an assignment for the cell.
                for (int layerNum = Editor.Anim.NumLayers - 1; layerNum >= 0; layerNum--)
                {
                    if (Editor.CurrentFrameData.Layers[layerNum].PixelAssignments.ContainsKey(i) && !Editor.LayerPanel.IsLayerHidden(layerNum))
                    {
                        pixelIndex = Editor.CurrentFrameData.Layers[layerNum].PixelAssignments[i].pixelDataIndex;
                        break;
                    }
                }

                if (pixelIndex != -1)
                {
                    if (Editor.Anim.HpWeights.ContainsKey(pixelIndex))
                    {
                        _weightPixels[i] = GetColorForWeight(Editor.Anim.HpWeights[pixelIndex]);
                    }
                }
            }

            Texture2D tex = WeightStyle.normal.background;
            tex.SetPixels32(_weightPixels);
            // Apply uploads the new pixels. Without it the texture keeps its old contents on
            // screen.
            tex.Apply();
        }

        /// <summary>
        /// Uses exact float equality against the special weight constants. Any other weight is blue
        /// below 1 and red at or above 1, with Utils.Map turning 1..0 or 1..5 into an alpha of
        /// 0.2..0.6 with sine ease-out.
        /// </summary>
        private Color32 GetColorForWeight(float weight)
        {
            if (weight.Equals(Editor.ANCHOR_HP_WEIGHT))
            {
                return new Color(1f, 1f, 0f, 0.75f);
            }
            if (weight.Equals(Editor.EXPLOSIVE_HP_WEIGHT))
            {
                return new Color(1f, 0.4f, 0f, 0.75f);
            }
            if (weight.Equals(Editor.INVULNERABLE_HP_WEIGHT))
            {
                return new Color(0.66f, 0.66f, 1f, 0.75f);
            }
            if (weight.Equals(Editor.INTANGIBLE_HP_WEIGHT))
            {
                return new Color(1f, 0f, 1f, 0.75f);
            }

            return weight < 1f ? new Color(0f, 0f, 1f, Utils.Map(weight, 1f, 0f, 0.2f, 0.6f, EasingType.SineEaseOut))
                                : new Color(1f, 0f, 0f, Utils.Map(weight, 1f, 5f, 0.2f, 0.6f, EasingType.SineEaseOut));
        }

        /// <summary>
        /// Returns -1 when the cell is unassigned, the current layer is hidden, or the index has no
        /// weight entry. Otherwise it returns the rounded percent.
        /// </summary>
        public int GetWeightForPixelPos(IntVector2 pixelPos)
        {
            int index = CanvasPanel.GetGridIndexForPixelPos(pixelPos);

            if (Editor.CurrentLayerData.PixelAssignments.ContainsKey(index) && !Editor.LayerPanel.IsLayerHidden(Editor.CurrentLayerNum))
            {
                int pixelIndex = Editor.CurrentLayerData.PixelAssignments[index].pixelDataIndex;

                if (Editor.Anim.HpWeights.ContainsKey(pixelIndex))
                {
                    return Mathf.RoundToInt(Editor.Anim.HpWeights[pixelIndex] * 100f);
                }
            }

            return -1;
        }

        /// <summary>
        /// All four styles share a font and size. Each front/back pair differs only in text color,
        /// and the red pair marks digit entry.
        /// </summary>
        public virtual void CreateGUIStyles()
        {
            STYLE_MOUSE_LABEL_FRONT = new GUIStyle()
            {
                normal = { textColor = new Color(1f, 1f, 1f, 0.9f) },
                font = Resources.Load<Font>("Fonts/Monaco"),
                fontSize = 10
            };
            STYLE_MOUSE_LABEL_BACK = new GUIStyle()
            {
                normal = { textColor = new Color(0f, 0f, 0f, 0.8f) },
                font = Resources.Load<Font>("Fonts/Monaco"),
                fontSize = 10
            };
            STYLE_MOUSE_LABEL_NUMERIC_FRONT = new GUIStyle()
            {
                normal = { textColor = new Color(1f, 0f, 0f, 1f) },
                font = Resources.Load<Font>("Fonts/Monaco"),
                fontSize = 10
            };
            STYLE_MOUSE_LABEL_NUMERIC_BACK = new GUIStyle()
            {
                normal = { textColor = new Color(0.3f, 0f, 0f, 1f) },
                font = Resources.Load<Font>("Fonts/Monaco"),
                fontSize = 10
            };
        }
    }
}
