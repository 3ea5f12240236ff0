/*
 * Drives the editor through scripted key, mouse and GUI input to check the frame and layer panels:
 * adding, duplicating, deleting, stepping and selecting frames, per-frame display times, playback
 * in its loop modes, and adding, moving, hiding and deleting layers. Every test runs one frame
 * first, directly or through PaintTwoLayers. The tests then assert frame and layer counts, the
 * current indices, and single pixels of the current layer or of the flattened image. Undo and redo
 * are checked by passing each action to AssertUndoRedo, and State() strings are compared. Three
 * private helpers build a two-layer picture, read a flattened pixel and find a frame thumbnail's
 * point.
 */
using UnityEngine;
using Xunit;

namespace ValbeVan.Tests
{
    public class FrameLayerTests : EditorTest
    {
        [Fact] // job 31
        public void FrameKeysAddDuplicateDeleteAndStep()
        {
            Run("frame");
            Drag("Mouse0", (3, 4));
            Press("LeftShift", "D");
            // Shift+D leaves two frames with the copy current, and the painted pixel on it shows
            // the drawing was copied.
            Assert.Equal((2, 1), (Anim.NumFrames, Editor.CurrentFrameNum));
            Assert.Equal(White, Pixel(3, 4));
            // Shift+Space adds a frame after the current one and makes it current, here index 2 of
            // 3, and the new frame starts blank.
            Press("LeftShift", "Space");
            Assert.Equal((3, 2), (Anim.NumFrames, Editor.CurrentFrameNum));
            Assert.Equal(0, Pixel(3, 4).a);
            Press("A");
            Press("LeftShift", "A");
            Assert.Equal((4, 1), (Anim.NumFrames, Editor.CurrentFrameNum));
            Assert.Equal(White, Pixel(3, 4));
            // Ctrl+Backspace and Shift+Backspace each remove a frame, taking the count from 4 to
            // 2, and the frame left current is blank.
            Press("LeftControl", "Backspace");
            Press("LeftShift", "Backspace");
            Assert.Equal((2, 1), (Anim.NumFrames, Editor.CurrentFrameNum));
            Assert.Equal(0, Pixel(3, 4).a);
            // Shift+Space from frame 1 makes frame 2 and then frame 3 current, so four frames
            // exist with frame 3 current before D is held.
            Press("LeftShift", "Space");
            Press("LeftShift", "Space");
            // D held 0.35 s: a step at once, at 0.2 s, then one a frame time (0.1 s) later
            Run("down D", "frame 10 0.035", "up D", "frame");
            // Three forward steps from frame 3 of four wrap past the last frame: 0, 1, then 2.
            Assert.Equal((4, 2), (Anim.NumFrames, Editor.CurrentFrameNum));
        }

        [Fact] // job 31
        public void FrameThumbnailClickSelectsAndCtrlRightClickDeletes()
        {
            Run("frame");
            Press("LeftShift", "Space");
            Drag("Mouse0", (3, 4));
            Press("LeftShift", "Space");
            // Pressing and releasing on thumbnail 1 selects the frame painted above, so the pixel
            // reads white.
            Run(Gui(FrameThumb(1)), "down Mouse0", "frame", "up Mouse0", "frame");
            Assert.Equal(1, Editor.CurrentFrameNum);
            Assert.Equal(White, Pixel(3, 4));
            // Ctrl+right-click deletes frame 0, which lies before the current frame: the count
            // drops to 2 and the same painted frame stays current at its shifted index 0.
            Run(Gui(FrameThumb(0)), "down LeftControl", "down Mouse1", "frame", "up Mouse1", "up LeftControl", "frame");
            Assert.Equal((2, 0), (Anim.NumFrames, Editor.CurrentFrameNum));
            Assert.Equal(White, Pixel(3, 4));
        }

        [Fact] // job 32
        public void FrameTimeFieldSetsCurrentFrameTime()
        {
            Run("frame");
            Press("LeftShift", "Space");
            Field("CURRENT_FRAME_TIME", "0.5");
            // Only the current frame's time changes, and frame 0 keeps the default 0.1 s.
            Assert.Equal(0.1f, Anim.Frames[0].Time);
            Assert.Equal(0.5f, Anim.Frames[1].Time);
        }

        [Fact] // job 33
        public void SpaceTapPlaysAndPausesAndLoopButtonCyclesModes()
        {
            Run("frame");
            Press("LeftShift", "Space");
            Press("LeftShift", "Space");
            // Successive clicks on LOOP_MODE give PlayOnce, then PingPong, then Loop again.
            Run("click LOOP_MODE", "frame");
            Assert.Equal(LoopMode.PlayOnce, Anim.Settings.LoopMode);
            Run("click LOOP_MODE", "frame");
            Assert.Equal(LoopMode.PingPong, Anim.Settings.LoopMode);
            Press("Space");
            // At 0.1 s per frame, twelve frames of 0.05 s are 0.6 s of play.
            Run("frame 12 0.05"); // six steps from the last frame: 1, 0, 1, 2, 1, 0
            Assert.Equal(0, Editor.CurrentFrameNum);
            // A second tap pauses playback, so 0.3 s more leaves frame 0 current.
            Press("Space");
            Run("frame 6 0.05");
            Assert.Equal(0, Editor.CurrentFrameNum);
            Run("click LOOP_MODE", "frame");
            Assert.Equal(LoopMode.Loop, Anim.Settings.LoopMode);
            Press("Space");
            Run("frame 4 0.05"); // 1, 2
            Assert.Equal(2, Editor.CurrentFrameNum);
        }

        [Fact]
        public void PlaybackShowsEachFrameForItsOwnTime()
        {
            Run("frame");
            Press("LeftShift", "Space");
            Field("CURRENT_FRAME_TIME", "0.5");
            Press("A");
            Press("Space");
            // Frame 0 lasts 0.1 s, so after 0.15 s playback has moved on to frame 1.
            Run("frame 3 0.05");
            Assert.Equal(1, Editor.CurrentFrameNum);
            // Frame 1 runs 0.5 s from the 0.1 s mark and ends at 0.6 s, so at 0.65 s in total
            // playback has wrapped back to frame 0.
            Run("frame 10 0.05");
            Assert.Equal(0, Editor.CurrentFrameNum);
        }

        [Fact]
        public void SpaceHeldLongerThanATapDoesNotPlay()
        {
            Run("frame");
            Press("LeftShift", "Space");
            // Space stays down over fifteen frames before it is released. After 0.3 s more nothing
            // is playing and frame 1 is still current.
            Run("down Space", "frame 15", "up Space", "frame", "frame 6 0.05");
            Assert.False(Editor.AnimationHandler.IsPlaying);
            Assert.Equal(1, Editor.CurrentFrameNum);
        }

        [Fact] // job 34
        public void LayerKeysAddAboveBelowAndMove()
        {
            Run("frame");
            Drag("Mouse0", (3, 4));
            // Shift+W adds a blank layer above and makes it current, so the pixel at (3, 4) reads
            // clear.
            Press("LeftShift", "W");
            Assert.Equal((2, 1), (Anim.NumLayers, Editor.CurrentLayerNum));
            Assert.Equal(0, Pixel(3, 4).a);
            // S moves down to layer 0, which holds the painting.
            Press("S");
            Assert.Equal(White, Pixel(3, 4));
            // Shift+S adds a blank layer at index 0 below the current one and selects it. This
            // pushes the painted layer up to index 1, which W then selects.
            Press("LeftShift", "S");
            Assert.Equal((3, 0), (Anim.NumLayers, Editor.CurrentLayerNum));
            Assert.Equal(0, Pixel(3, 4).a);
            Press("W");
            Assert.Equal(1, Editor.CurrentLayerNum);
            Assert.Equal(White, Pixel(3, 4));
        }

        [Fact] // job 34
        public void LayerThumbnailClickSelectsRightClickHidesCtrlRightClickDeletes()
        {
            Run("frame");
            Drag("Mouse0", (3, 4));
            Press("LeftShift", "W");
            Run(Gui(LayerThumb(0)), "down Mouse0", "frame", "up Mouse0", "frame");
            Assert.Equal(0, Editor.CurrentLayerNum);
            // Each right-click toggles the hidden flag: the first hides layer 0 and the second
            // shows it again.
            RightClick(LayerThumb(0));
            Assert.True(Editor.LayerPanel.IsLayerHidden(0));
            RightClick(LayerThumb(0));
            Assert.False(Editor.LayerPanel.IsLayerHidden(0));
            // With LeftShift held, the right-click deletes layer 0, the painted one, and leaves
            // the blank upper layer as the only layer.
            RightClick(LayerThumb(0), "LeftShift");
            Assert.Equal(1, Anim.NumLayers);
            Assert.Equal(0, Pixel(3, 4).a);
        }

        [Fact]
        public void HiddenLayerIsLeftOutOfFlattenedPixels()
        {
            PaintTwoLayers();
            // The blue pixel on layer 1 covers the white one below it in the flattened image.
            Assert.Equal(Blue, Flattened(3, 4));
            RightClick(LayerThumb(1));
            Assert.Equal(White, Flattened(3, 4));
        }

        [Fact]
        public void AddingLayerBelowKeepsTheSameLayerHidden()
        {
            PaintTwoLayers();
            RightClick(LayerThumb(1));
            Run(Gui(LayerThumb(0)), "down Mouse0", "frame", "up Mouse0", "frame");
            // Adding a layer below index 0 shifts the hidden blue layer to index 2. A white
            // flattened pixel shows that the hidden flag moved with that layer rather than staying
            // at index 1.
            Press("LeftShift", "S");
            Assert.Equal(3, Anim.NumLayers);
            Assert.Equal(White, Flattened(3, 4));
        }

        [Fact]
        public void UndoAndRedoOfFrameCommandsRestoreTheExactState()
        {
            Run("frame");
            Press("LeftShift", "Space");
            Drag("Mouse0", (3, 4));
            // Frame 1 holds the painting when it is duplicated, and each later action starts from
            // the state the earlier ones left.
            AssertUndoRedo(() => Press("LeftShift", "D"));
            AssertUndoRedo(() => Press("LeftShift", "A"));
            AssertUndoRedo(() => Press("LeftShift", "Space"));
            Press("A");
            AssertUndoRedo(() => Press("LeftControl", "Backspace"));
            AssertUndoRedo(() => RightClick(FrameThumb(0), "LeftControl"));
        }

        [Fact]
        public void UndoAndRedoOfLayerCommandsRestoreTheExactState()
        {
            PaintTwoLayers();
            // S makes layer 0 current before the layer commands run.
            Press("S");
            AssertUndoRedo(() => Press("LeftShift", "W"));
            AssertUndoRedo(() => Press("LeftShift", "S"));
            AssertUndoRedo(() => RightClick(LayerThumb(1)));
            AssertUndoRedo(() => RightClick(LayerThumb(0), "LeftControl"));
        }

        [Fact]
        public void UndoAfterDeletingLayerAndChangingFrameOnlyUndoesTheFrameChange()
        {
            PaintTwoLayers();
            Press("LeftShift", "Space");
            RightClick(LayerThumb(1), "LeftControl");
            Press("A");
            // The layer delete comes before the step back with A, so one Ctrl+Z reverts only the
            // step: frame 1 is current again while the deleted layer stays gone.
            Press("LeftControl", "Z");
            Assert.Equal((1, 1), (Anim.NumLayers, Editor.CurrentFrameNum));
        }

        [Fact]
        public void DeletingTheOnlyFrameOrLayerChangesNothing()
        {
            Run("frame");
            // The state string is taken first so it can be compared after the three deletes and
            // after the undo.
            string before = State();
            Press("LeftControl", "Backspace");
            RightClick(FrameThumb(0), "LeftControl");
            RightClick(LayerThumb(0), "LeftControl");
            Assert.Equal(before, State());
            Press("LeftControl", "Z"); // nothing was done, so there is nothing to undo
            Assert.Equal(before, State());
        }

        /// <summary>Layer 0 has a white pixel at (3, 4), layer 1 (current) a blue one.</summary>
        private void PaintTwoLayers()
        {
            Run("frame");
            Drag("Mouse0", (3, 4));
            Press("LeftShift", "W");
            // X swaps the colors, so the second drag paints in blue.
            Press("X");
            Drag("Mouse0", (3, 4));
        }

        private static Color32 Flattened(int x, int y)
        {
            // Flattened pixels are stored row by row, so (x, y) sits at y * Width + x; (3, 4) on a
            // 16-wide canvas is index 67.
            return Editor.FramePanel.GetFlattenedPixels(Editor.CurrentFrameNum)[y * Anim.Width + x];
        }

        private static Vector2 FrameThumb(int i)
        {
            // GetPageFrameRect gives a rect local to the panel, and adding the window position
            // puts its center in the same space as WindowRect.
            return Editor.FramePanel.WindowRect.position + Editor.FramePanel.GetPageFrameRect(i).center;
        }

    }
}
