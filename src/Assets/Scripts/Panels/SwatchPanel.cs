/*
 * A fixed-aspect panel showing two swatches side by side: the current color on the left and the
 * alternate color on the right, each shown by recoloring its style's background texture. OnUpdate
 * swaps the two colors in the animation settings on a hotkey and repaints both, and Refresh
 * repaints from the settings. CreateGUIStyles has to run before any repaint, because SetColor
 * writes into the styles' textures.
 */
using UnityEngine;

namespace ValbeVan
{
    public class SwatchPanel : Panel
    {
        private GUIStyle _swatchStyleA;
        private GUIStyle _swatchStyleB;

        /// <summary>
        /// Each swatch is half the width minus 1.5 borders, so with BorderSize 6 and width 240, A
        /// spans x 6 to 117 and B spans 123 to 234, leaving 6-pixel gaps at both edges and in the
        /// middle.
        /// </summary>
        public Rect SwatchRectA => new Rect(BorderSize, BorderSize, WindowRect.width / 2f - BorderSize * 1.5f, WindowRect.height - BorderSize * 2f);

        public Rect SwatchRectB => new Rect(WindowRect.width / 2f + BorderSize / 2f, BorderSize, SwatchRectA.width, SwatchRectA.height);

        /// <summary>
        /// The normalized (2,1) is about (0.894, 0.447), so Scale equals the length of the window's
        /// diagonal.
        /// </summary>
        public override Vector2 AspectRatio => new Vector2(2f, 1f).normalized;

        public override void Setup()
        {
            base.Setup();
            IsResizeable = false;
            BorderSize = 6f;
            _windowID = 5;
        }

        protected override void Window(int windowID)
        {
            if (!Initialized)
            {
                return;
            }
            GUI.Box(SwatchRectA, string.Empty, _swatchStyleA);
            GUI.Box(SwatchRectB, string.Empty, _swatchStyleB);
        }

        public override void OnUpdate(float dt)
        {
            base.OnUpdate(dt);
            // No swap while a panel is being dragged or resized, or while files are being browsed.
            if (Editor.IsDraggingPanel() || Editor.IsResizingPanel() || Editor.JsonHandler.IsBrowsingFiles)
            {
                return;
            }
            if (HotkeyManager.SwatchPanelSwapColors)
            {
                EditorSettingsData settings = Editor.Anim.Settings;
                Color32 colorA = settings.CurrentColor;
                settings.CurrentColor = settings.AltColor;
                settings.AltColor = colorA;
                SetColorA(settings.CurrentColor);
                SetColor(_swatchStyleB, settings.AltColor);
            }
        }

        /// <summary>
        /// Repaints swatch A after color A was set.
        /// </summary>
        public void SetColorA(Color32 color)
        {
            SetColor(_swatchStyleA, color);
        }

        private static void SetColor(GUIStyle style, Color32 color)
        {
            // Only one color is written, so the texture has to be a single pixel for SetPixels32
            // to accept the array; Apply uploads the change.
            style.normal.background.SetPixels32(new[] { color });
            style.normal.background.Apply();
        }

        public override void LoadSettings(EditorSettingsData settings)
        {
            // The largest Scale that still fits on screen: on 1280x720 it is min(about 1431, about
            // 1610), so 1431.
            float maxScale = Mathf.Min(Screen.width / AspectRatio.x, Screen.height / AspectRatio.y);
            Scale = Mathf.Clamp(settings.PanelLayoutData.SwatchScale, MinScale, maxScale);
            // The saved position is used as it is; only Scale is clamped.
            WindowRect = new Rect(settings.PanelLayoutData.SwatchPosX, settings.PanelLayoutData.SwatchPosY, AspectRatio.x * Scale, AspectRatio.y * Scale);
        }

        public override void SaveSettings(EditorSettingsData settings)
        {
            settings.PanelLayoutData.SwatchPosX = WindowRect.x;
            settings.PanelLayoutData.SwatchPosY = WindowRect.y;
            settings.PanelLayoutData.SwatchScale = Scale;
        }

        public override void AssignDefaultSettings(EditorSettingsData settings)
        {
            settings.PanelLayoutData.SwatchPosX = 0;
            settings.PanelLayoutData.SwatchPosY = Screen.height; // Bottom left
            settings.PanelLayoutData.SwatchScale = 120;
            settings.CurrentColor = new Color32(255, 255, 255, 255);
            settings.AltColor = new Color32(0, 0, 255, 255);
        }

        public override void Refresh()
        {
            SetColorA(Editor.Anim.Settings.CurrentColor);
            SetColor(_swatchStyleB, Editor.Anim.Settings.AltColor);
            base.Refresh();
        }

        public override void CreateGUIStyles()
        {
            base.CreateGUIStyles();
            // Each swatch gets its own texture, so recoloring one leaves the other alone.
            _swatchStyleA = new GUIStyle() { normal = { background = CreateBackgroundTexture(Color.white) } };
            _swatchStyleB = new GUIStyle() { normal = { background = CreateBackgroundTexture(Color.white) } };
        }
    }
}
