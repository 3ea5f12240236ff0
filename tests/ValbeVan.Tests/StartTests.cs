/*
 * Checks how the editor starts, autosaves, resets its layout and makes a new canvas. xUnit builds
 * a new instance for each test, and the constructor runs one frame, so every test starts on a
 * running editor. Restart brings the editor up again, with optional held keys. AssertBlank checks
 * for a square canvas of one frame and one layer whose pixels are all fully transparent.
 */
using System.IO;
using UnityEngine;
using Xunit;

namespace ValbeVan.Tests
{
    public class StartTests : EditorTest
    {
        public StartTests()
        {
            Run("frame");
        }

        private static void AssertBlank(int size)
        {
            Assert.Equal(size, Anim.Width);
            Assert.Equal(size, Anim.Height);
            Assert.Equal(1, Anim.NumFrames);
            Assert.Equal(1, Anim.NumLayers);
            Assert.All(Editor.CurrentLayerData.Pixels, p => Assert.Equal(0, p.a));
        }

        [Fact] // job 1
        public void StartsBlankWithoutAutosaveAndWithUHeld()
        {
            AssertBlank(16);
            Assert.Equal(White, Anim.Settings.CurrentColor);
            Assert.Equal(new Color32(0, 0, 255, 255), Anim.Settings.AltColor);

            Drag("Mouse0", (3, 4));
            Press("X");
            // Holding U during restart gives a blank canvas and default colors, even though a
            // pixel was painted and X swapped the colors.
            Restart("down U");

            AssertBlank(16);
            Assert.Equal(White, Anim.Settings.CurrentColor);
        }

        [Fact] // job 2
        public void CtrlSAutosavesAndQuitAddsTheSettings()
        {
            Drag("Mouse0", (3, 4));
            Press("LeftControl", "S");
            // Ctrl+S writes the animation to PlayerPrefs.json under ANIM_DATA.
            Assert.Contains("ANIM_DATA", File.ReadAllText("PlayerPrefs.json"));
            // The eraser is chosen after the save, yet the restart brings it back along with the
            // pixel.
            Press("E");

            Restart();

            Assert.Equal(White, Pixel(3, 4));
            Assert.Equal(ToolMode.Eraser, Editor.MenuPanel.CurrentToolMode);
        }

        [Fact] // job 3
        public void CtrlUAndRstResetLayoutToolsAndMirrors()
        {
            Rect canvas = Editor.CanvasPanel.WindowRect;
            // The first reset is a script of newline-separated steps holding Control and U, and
            // the second clicks the RESET button.
            foreach (string reset in new[] { "down LeftControl\ndown U\nframe\nup U\nup LeftControl", "click RESET" })
            {
                Press("E");
                Press("Space", "H");
                // Alt with the wheel over the canvas zooms it, so its rect changes.
                Run(On(8, 8), "down LeftAlt", "scroll 0.1", "frame", "up LeftAlt", "frame");
                Assert.NotEqual(canvas, Editor.CanvasPanel.WindowRect);

                Run(reset, "frame");

                Assert.Equal(canvas, Editor.CanvasPanel.WindowRect);
                Assert.Equal(ToolMode.Brush, Editor.MenuPanel.CurrentToolMode);
                Assert.False(Editor.MirroringHandler.MirrorX);
            }
            // A white pixel after the resets shows the brush tool paints again.
            Drag("Mouse0", (3, 3));
            Assert.Equal(White, Pixel(3, 3));
        }

        [Fact] // job 4
        public void NewCanvasIsBlank32x32AndUndoable()
        {
            Drag("Mouse0", (3, 4));
            // Ctrl+Shift+Backspace replaces the canvas with a blank 32 by 32 one.
            Press("LeftControl", "LeftShift", "Backspace");
            AssertBlank(32);

            // Undo brings back the 16-wide canvas with its painted pixel.
            Press("LeftControl", "Z");
            Assert.Equal(16, Anim.Width);
            Assert.Equal(White, Pixel(3, 4));

            Run("click CLEAR", "frame");
            AssertBlank(32);
        }
    }
}
