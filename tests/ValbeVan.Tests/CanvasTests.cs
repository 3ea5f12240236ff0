/*
 * Checks the canvas panel's whole-animation edits through simulated clicks, text fields and corner
 * drags: flips, rotations, resizes, flattening and the view toggles. Pixels of layer 0 are read
 * row-major as y * Width + x on a canvas that starts at 16 by 16. AssertUndoRedo wraps each edit
 * whose undo and redo must give back the same state.
 */
using UnityEngine;
using Xunit;

namespace ValbeVan.Tests
{
    public class CanvasTests : EditorTest
    {
        /// <summary>Right-drags the canvas's bottom right corner by the given numbers of pixels (y down).</summary>
        private void DragCorner(float dx, float dy)
        {
            CanvasPanel canvas = Editor.CanvasPanel;
            // The press is 4 pixels in from both edges, inside the corner band of Panel's default
            // BorderSize of 10, and the move is counted in canvas pixels, so 1.3 moves one and a
            // third pixels.
            Vector2 corner = new Vector2(canvas.WindowRect.xMax - 4f, canvas.WindowRect.yMax - 4f);
            Vector2 move = new Vector2(canvas.PixelSize.x * dx, canvas.PixelSize.y * dy);
            Run(Gui(corner), "down Mouse1", "frame", Gui(corner + move), "frame", "up Mouse1", "frame");
        }

        private static Color32 At(int frame, int x, int y) => Anim.Frames[frame].Layers[0].Pixels[y * Anim.Width + x];

        private static bool IsAssigned(int frame, int x, int y) => Anim.Frames[frame].Layers[0].PixelAssignments.ContainsKey(y * Anim.Width + x);

        [Fact]
        public void FlipButtonsFlipEveryFrameWithAssignments() // job 26
        {
            Run("frame");
            Paint(2, 3, true);
            // Shift+D leaves a second frame holding the same pixel, so the flip can be checked on
            // both frames.
            Press("LeftShift+D");
            Run("click FLIP_X", "frame");
            // Flipping X on a 16 wide canvas maps x to 15 - x, so 2 becomes 13, and the assignment
            // moves with the pixel.
            Assert.Equal(new[] { White, White, Clear }, new[] { At(0, 13, 3), At(1, 13, 3), At(0, 2, 3) });
            Assert.True(IsAssigned(0, 13, 3));
            Assert.True(IsAssigned(1, 13, 3));

            Run("click FLIP_Y", "frame");
            // Flipping Y maps y to 15 - y in the same way, so 3 becomes 12.
            Assert.Equal(new[] { White, White, Clear }, new[] { At(0, 13, 12), At(1, 13, 12), At(0, 13, 3) });
            Assert.True(IsAssigned(0, 13, 12));
        }

        [Fact]
        public void CwAndCcwRotateEveryFrame() // job 27
        {
            Run("frame");
            // A 20 by 16 canvas makes each rotation swap the sizes, which a square canvas would
            // not show.
            Field("WIDTH", "20");
            Paint(1, 0);
            Press("LeftShift+D");
            Run("click CW", "frame");
            Assert.Equal((16, 20), (Anim.Width, Anim.Height));
            // Clockwise sends (x, y) to (y, Width - 1 - x), so (1, 0) on the 20 wide canvas lands
            // at (0, 18); counterclockwise brings it back.
            Assert.Equal(new[] { White, White }, new[] { At(0, 0, 18), At(1, 0, 18) });

            Run("click CCW", "frame");
            Assert.Equal((20, 16), (Anim.Width, Anim.Height));
            Assert.Equal(new[] { White, White }, new[] { At(0, 1, 0), At(1, 1, 0) });
        }

        [Fact]
        public void WidthAndHeightFieldsResizeKeepingPixels() // job 28
        {
            Run("frame");
            Paint(2, 2);
            Field("WIDTH", "20");
            Field("HEIGHT", "10");

            Assert.Equal((20, 10), (Anim.Width, Anim.Height));
            // 20 * 10 gives 200 pixels, and the pixel at (2, 2) stays where it was.
            Assert.Equal(200, Editor.CurrentLayerData.Pixels.Length);
            Assert.Equal(White, Pixel(2, 2));
        }

        [Fact]
        public void RightDraggingCornerResizesPixelByPixel() // job 28
        {
            Run("frame");
            Paint(0, 0);
            DragCorner(1.3f, 1.3f);

            // Growing by 1.3 pixels each way adds one column and one row; the pixel painted at (0,
            // 0) is afterwards found at (0, 1).
            Assert.Equal((17, 17), (Anim.Width, Anim.Height));
            Assert.Equal(White, Pixel(0, 1));
            Assert.Equal(Clear, Pixel(0, 0));
        }

        [Fact]
        public void FltFlattensLayersIntoOne() // job 29
        {
            Run("frame");
            Paint(2, 2);
            Press("LeftShift+W");
            Paint(3, 3);
            Assert.Equal(2, Anim.NumLayers);
            Run("click FLATTEN_LAYERS", "frame");

            Assert.Equal(1, Anim.NumLayers);
            Assert.Equal(White, Pixel(2, 2));
            Assert.Equal(White, Pixel(3, 3));
        }

        [Fact]
        public void FltLeavesNoLayerHiddenAndUndoHidesThemAgain()
        {
            Run("frame");
            Paint(2, 2);
            Press("LeftShift+W");
            Paint(3, 3);
            Press("LeftShift+W");
            // After a right click on the first layer's thumbnail, the flatten leaves no hidden
            // layer, and the pixel painted on that layer at (2, 2) ends transparent.
            RightClick(LayerThumb(0));
            AssertUndoRedo(() => Run("click FLATTEN_LAYERS", "frame"));

            Assert.Empty(Editor.LayerPanel.HiddenLayers);
            Paint(4, 4);
            Assert.Equal(White, Pixel(4, 4));
            Assert.Equal(0, Pixel(2, 2).a);
        }

        [Fact]
        public void GridBackgroundAndDiamondViewToggle() // job 30
        {
            Run("frame");
            Press("LeftShift+G");
            Assert.True(Editor.CanvasPanel.ShowGridNormal);
            Run("click SHOW_GRID", "frame");
            Assert.False(Editor.CanvasPanel.ShowGridNormal);

            bool light = Anim.Settings.IsCanvasLightMode;
            Run("click BG_COLOR", "frame");
            Assert.NotEqual(light, Anim.Settings.IsCanvasLightMode);

            Run("click ROTATE", "frame");
            Assert.True(Anim.Settings.IsRotated);
            // Painting still hits (3, 3) in the rotated view, which rests on the mouse being
            // turned back into the unrotated canvas.
            Paint(3, 3);
            Assert.Equal(White, Pixel(3, 3));
        }

        [Fact]
        public void UndoRedoOfFlipsAndRotationsRestoreExactState()
        {
            Run("frame");
            Field("WIDTH", "20");
            Paint(1, 0);
            // The true flag also leaves an assignment, as the flip test shows, so each flip and
            // rotation has pixels and assignments to restore.
            Paint(4, 2, true);
            foreach (string button in new[] { "FLIP_X", "FLIP_Y", "CW", "CCW" })
            {
                AssertUndoRedo(() => Run("click " + button, "frame"));
            }
        }

        [Fact]
        public void UndoRedoOfSizeChangesAndFlattenRestoreExactState()
        {
            Run("frame");
            Paint(1, 1, true);
            Press("LeftShift+W");
            Paint(2, 2);
            AssertUndoRedo(() => Field("WIDTH", "20"));
            // A negative dx shrinks the width by one while the positive dy grows the height by
            // one.
            AssertUndoRedo(() => DragCorner(-1.3f, 1.3f));
            AssertUndoRedo(() => Run("click FLATTEN_LAYERS", "frame"));
        }

        [Fact]
        public void WidthFieldIgnoresNonNumbersAndZeroAndSizesClampTo3To512()
        {
            Run("frame");
            Field("WIDTH", "abc");
            // Neither a non-number nor 0 changes the width, and neither pushes an undo entry.
            Field("WIDTH", "0");
            Assert.Equal(16, Anim.Width);
            Assert.Empty(Editor.CommandHandler.UndoStack);

            Field("WIDTH", "1");
            DragCorner(-1.3f, 0f);
            // A width of 1 is raised to 3, shrinking from 3 stays at 3, and a height of 1000 is
            // cut to 512.
            Assert.Equal(3, Anim.Width);
            Field("HEIGHT", "1000");
            Assert.Equal((3, 512), (Anim.Width, Anim.Height));
        }
    }
}
