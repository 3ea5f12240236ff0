/*
 * Checks panel layout, the color picker and the swatch through scripted input. It covers moving
 * and zooming panels with right-drags and the wheel, resizing the frame and layer panels from
 * their corners, and setting color A by picker click, hue click and wheel. It also covers swapping
 * colors A and B and undoing picker commands. Swatch colors are read by reflection from a private
 * GUIStyle field of the swatch panel. PickerState bundles the picker's observable values into one
 * JSON string so undo and redo steps can be compared exactly.
 */
using System.Linq;
using System.Reflection;
using System.Text.Json;
using UnityEngine;
using Xunit;

namespace ValbeVan.Tests
{
    public class PanelColorTests : EditorTest
    {
        private static ColorPickerPanel Picker => Editor.ColorPickerPanel;

        [Fact] // job 35
        public void RightDragOnPanelBorderMovesItAndAltWheelZoomsIt()
        {
            Run("frame");
            Rect rect = Editor.FramePanel.WindowRect;
            // A point 5 pixels inside the left edge at half height is used as the grab point on
            // the border.
            Vector2 border = new Vector2(rect.x + 5f, rect.center.y);
            Run(Gui(border), "down Mouse1", "frame", Gui(border + new Vector2(100f, 40f)), "frame", "up Mouse1", "frame");
            Assert.Equal(rect.position + new Vector2(100f, 40f), Editor.FramePanel.WindowRect.position);

            // The width assertion implies a starting scale of 450. Alt with a 0.5 wheel step
            // raises it to 550, and the width grows by 550/450, rounded to whole pixels.
            Run("down LeftAlt", "scroll 0.5", "frame", "up LeftAlt", "frame");
            Assert.Equal(550f, Editor.FramePanel.Scale);
            Assert.Equal(Mathf.Round(rect.width * 550f / 450f), Editor.FramePanel.WindowRect.width);
        }

        [Fact] // job 35
        public void RightDragOnPanelCornersChangesFrameColumnsAndLayersPerPage()
        {
            Run("frame");
            Rect frames = Editor.FramePanel.WindowRect;
            // The grab point is 3 pixels inside the bottom-right corner.
            Vector2 corner = new Vector2(frames.xMax - 3f, frames.yMax - 3f);
            float frameWidth = Editor.FramePanel.GetFrameSize().x;
            // The drag goes right by one thumbnail width plus a 5-pixel margin, and the panel ends
            // with one row of six columns.
            Run(Gui(corner), "down Mouse1", "frame", Gui(corner + new Vector2(frameWidth + 5f, 0f)), "frame", "up Mouse1", "frame");
            Assert.Equal((1, 6), (Editor.FramePanel.NumRows, Editor.FramePanel.NumColumns));

            Rect layers = Editor.LayerPanel.WindowRect;
            corner = new Vector2(layers.xMin + 3f, layers.yMin + 3f);
            float layerHeight = Editor.LayerPanel.GetLayerSize().y;
            // GUI y grows downward, so subtracting moves the top-left corner up by a layer height
            // plus 5 pixels and makes the panel taller.
            Run(Gui(corner), "down Mouse1", "frame", Gui(corner - new Vector2(0f, layerHeight + 5f)), "frame", "up Mouse1", "frame");
            Assert.Equal(4, Editor.LayerPanel.NumLayersPerPage);
        }

        [Fact]
        public void MinusWheelOverTheCanvasZoomsWithoutChangingColorA()
        {
            Run("frame");
            // The wheel turns with Minus held while the pointer is over the canvas.
            Run(Gui(Editor.CanvasPanel.WindowRect.center), "down Minus", "scroll 1", "frame", "up Minus", "frame");
            Assert.Equal(1000f, Editor.CanvasPanel.Scale);
            // The zoom must leave color A unchanged and push nothing onto the undo stack.
            Assert.Equal(White, Anim.Settings.CurrentColor);
            Assert.Empty(Editor.CommandHandler.UndoStack);
        }

        [Fact] // job 36
        public void PickerClickHueClickAndWheelSetColorA()
        {
            Run("frame");
            Click(PickerPos(10, 20));
            // Picker pixel (10, 20) maps to color index 410, and color A takes that entry.
            Assert.Equal(410, Picker.SelectedPickerColorIndex);
            Assert.Equal(Picker.PickerColors[410], Anim.Settings.CurrentColor);
            Color32 hue0 = Anim.Settings.CurrentColor;

            Click(HuePos(10));
            Assert.Equal(10, Picker.SelectedHueIndex);
            // The hue change keeps index 410, but that entry's color now differs, so the picker
            // colors were rebuilt for hue 10 and color A followed.
            Assert.Equal(Picker.PickerColors[410], Anim.Settings.CurrentColor);
            Assert.NotEqual(hue0, Anim.Settings.CurrentColor);

            Run("scroll 1", "frame");
            // Each wheel notch moves the index by 20: one notch takes 410 up to 430, and two
            // notches down take it to 390.
            Assert.Equal(430, Picker.SelectedPickerColorIndex);
            Assert.Equal(Picker.PickerColors[430], Anim.Settings.CurrentColor);
            Run("scroll -1", "frame", "scroll -1", "frame");
            Assert.Equal(390, Picker.SelectedPickerColorIndex);
            // The color A swatch is updated too, as read back from its texture.
            Assert.Equal(Picker.PickerColors[390], (Color32)Swatch("_swatchStyleA"));
        }

        [Fact] // job 37
        public void XSwapsColorsAAndBInTheSwatch()
        {
            Run("frame", "down X", "frame", "up X", "frame");
            Color32 blue = new Color32(0, 0, 255, 255);
            Color32 white = new Color32(255, 255, 255, 255);
            // Color A starts white and color B blue, so one X swaps them in the settings and in
            // both swatch textures.
            Assert.Equal((blue, white), (Anim.Settings.CurrentColor, Anim.Settings.AltColor));
            Assert.Equal((blue, white), ((Color32)Swatch("_swatchStyleA"), (Color32)Swatch("_swatchStyleB")));
        }

        [Fact]
        public void UndoAndRedoOfColorPickerCommandsRestoreTheExactPickerState()
        {
            Run("frame");
            string before = PickerState();
            Click(PickerPos(10, 20));
            string picked = PickerState();
            Click(HuePos(10));
            string after = PickerState();
            Assert.NotEqual(picked, after);
            // Two Ctrl+Z steps must restore the picker first as it was after the click and then as
            // it was before the click.
            foreach (string expected in new[] { picked, before })
            {
                Run("down LeftControl", "down Z", "frame", "up Z", "up LeftControl", "frame");
                Assert.Equal(expected, PickerState());
            }
            // Two Ctrl+Shift+Z steps redo the click and then the hue change.
            foreach (string expected in new[] { picked, after })
            {
                Run("down LeftControl", "down LeftShift", "down Z", "frame", "up Z", "up LeftShift", "up LeftControl", "frame");
                Assert.Equal(expected, PickerState());
            }
        }

        private static string PickerState()
        {
            // IncludeFields is needed because Color32 keeps its channels in public fields, which
            // System.Text.Json skips by default. The full color list is included, so a rebuild for
            // a new hue shows up in the string.
            return JsonSerializer.Serialize(new
            {
                Anim.Settings.CurrentColor, Picker.SelectedPickerColorIndex, Picker.SelectedHueIndex,
                Colors = Picker.PickerColors.ToList(), Swatch = (Color32)Swatch("_swatchStyleA"),
            }, new JsonSerializerOptions { IncludeFields = true });
        }

        private void Click(Vector2 pos)
        {
            Run(Gui(pos), "down Mouse0", "frame", "up Mouse0", "frame");
        }

        private static Vector2 PickerPos(int x, int y)
        {
            // Picker rects are local to the panel, so the window position is added.
            return Picker.WindowRect.position + Picker.GetPickerColorRectForPixelPos(new IntVector2(x, y)).center;
        }

        private static Vector2 HuePos(int i)
        {
            return Picker.WindowRect.position + Picker.GetHueRectForIndex(i).center;
        }

        /// <summary>The color a swatch of the swatch panel shows.</summary>
        private static Color Swatch(string field)
        {
            // The swatch style is a private instance field, so it is read by reflection, and
            // GetField returns null if the name does not match.
            object style = typeof(SwatchPanel).GetField(field, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(Editor.SwatchPanel);
            // Pixel (0, 0) of the style's background texture is taken as the swatch color.
            return ((GUIStyle)style).normal.background.GetPixel(0, 0);
        }
    }
}
