/*
 * Drives the editor through scripted key, mouse and frame input, then checks the current layer's
 * pixels, the undo stack, the colour picker and the mirroring flags after each drawing gesture.
 * The tests paint on the default 16 by 16 canvas, as keys such as 2 * 16 + 4 and counts such as 16
 * * 16 - 16 assume, and they read results straight from the editor singleton. DragWith wraps a
 * base Drag in held modifier keys, and ClickPicker clicks a colour picker cell through its GUI
 * position. Input takes effect only through the frames the script runs, so both of these helpers
 * end on a frame.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

namespace ValbeVan.Tests
{
    public class DrawingTests : EditorTest
    {
        /// <summary>
        /// Runs one frame before any test input, so the first Drag or Press of each test reaches an
        /// editor that has already been through a frame.
        /// </summary>
        public DrawingTests()
        {
            Run("frame");
        }

        /// <summary>
        /// The stack is read anew on each use, so counts taken before and after a command compare
        /// the same live stack.
        /// </summary>
        private static List<Command> UndoStack => Editor.CommandHandler.UndoStack;

        /// <summary>Drags with the modifier keys held.</summary>
        private void DragWith(string keys, string button, params (int x, int y)[] pixels)
        {
            // Every key in the space-separated list is held before the drag starts. For "LeftShift
            // LeftAlt" this sends "down LeftShift" and "down LeftAlt" with no frame of their own,
            // so they take effect in the same frames as the mouse press that Drag runs.
            Run(keys.Split(' ').Select(k => "down " + k).ToArray());
            Drag(button, pixels);
            // The keys are released in the order given, followed by one frame so the release is
            // seen before the test asserts.
            Run(keys.Split(' ').Select(k => "up " + k).Append("frame").ToArray());
        }

        /// <summary>
        /// Counts pixels with any alpha on the current layer, whatever their colour; a white stroke
        /// of 7 pixels gives 7.
        /// </summary>
        private static int Painted => Editor.CurrentLayerData.Pixels.Count(p => p.a > 0);

        private void ClickPicker(int x, int y)
        {
            ColorPickerPanel picker = Editor.ColorPickerPanel;
            // The cell's centre inside the panel is added to the panel's window position to get a
            // GUI point. Gui then flips y into screen coordinates, and the button's down and up
            // each get a frame.
            Run(Gui(picker.WindowRect.position + picker.GetPickerColorRectForPixelPos(new IntVector2(x, y)).center),
                "down Mouse0", "frame", "up Mouse0", "frame");
        }

        [Fact] // job 5
        public void BrushFillsSkippedPixelsAndPixelPerfectDropsTheCorner()
        {
            // Switches to the eraser and back to the brush, so the strokes below run with the
            // brush selected after a tool change.
            Press("E");
            Press("B");
            // The drag visits only the two end points, so the brush itself must fill x = 3, 4 and
            // 5 to give the five pixels checked below.
            Drag("Mouse0", (2, 2), (6, 2));
            // Turns pixel perfect on for the next stroke. That stroke's L-shaped path (8,8),
            // (9,8), (9,9) has its corner (9,8) removed.
            Press("P");
            Drag("Mouse0", (8, 8), (9, 8), (9, 9));

            Assert.All(Enumerable.Range(2, 5), x => Assert.Equal(White, Pixel(x, 2)));
            Assert.Equal(White, Pixel(8, 8));
            Assert.Equal(Clear, Pixel(9, 8));
            Assert.Equal(White, Pixel(9, 9));
            // Five pixels from the line plus the two ends of the corner stroke give 7.
            Assert.Equal(7, Painted);
        }

        [Fact] // job 6
        public void EraserClearsPixelsAndTheirAssignments()
        {
            Drag("Mouse0", (2, 2), (5, 2));
            // Paints four pixels, then Tab, Ctrl+F, Tab gives each of them an assignment keyed by
            // y * 16 + x.
            Press("Tab");
            Press("LeftControl", "F");
            Press("Tab");
            Assert.Equal(4, Editor.CurrentLayerData.PixelAssignments.Count);

            Press("E");
            // Erases (2,2) and (3,2), which must drop their assignments as well as their colour.
            Drag("Mouse0", (2, 2), (3, 2));

            Assert.Equal(new[] { Clear, Clear, White, White }, new[] { Pixel(2, 2), Pixel(3, 2), Pixel(4, 2), Pixel(5, 2) });
            // The keys left are 2 * 16 + 4 = 36 and 2 * 16 + 5 = 37, the two pixels that were not
            // erased.
            Assert.Equal(new[] { 2 * 16 + 4, 2 * 16 + 5 }, Editor.CurrentLayerData.PixelAssignments.Keys.OrderBy(k => k));
        }

        [Fact] // job 7
        public void FillToolFloodsTheRegionAndCtrlRightClickQuickFills()
        {
            // A full-height white column at x = 5 splits the canvas into a left region 5 pixels
            // wide and a right region 10 pixels wide.
            Drag("Mouse0", (5, 0), (5, 15));
            // Swaps the colours, so the fills below paint Blue.
            Press("X");
            Press("G");
            // A single-point drag with the fill tool floods only the left region. The column stays
            // white and the right side stays clear.
            Drag("Mouse0", (2, 2));
            Assert.Equal(Blue, Pixel(0, 15));
            Assert.Equal(White, Pixel(5, 7));
            Assert.Equal(Clear, Pixel(6, 0));

            // Ctrl with a right click quick fills the region under (10,10), which is the right
            // side.
            DragWith("LeftControl", "Mouse1", (10, 10));
            Assert.Equal(Blue, Pixel(15, 0));
            // Both regions are now Blue: 5 * 16 + 10 * 16 = 240, which is every pixel except the
            // 16 in the white column.
            Assert.Equal(16 * 16 - 16, Editor.CurrentLayerData.Pixels.Count(p => p.Equals(Blue)));
        }

        [Fact] // job 8
        public void ShiftDragDrawsOnlyTheLastLine()
        {
            // The path goes through (8,9), but with Shift held only the segment from the press
            // point to the last point, (2,3) to (8,3), remains.
            DragWith("LeftShift", "Mouse0", (2, 3), (8, 9), (8, 3));

            Assert.All(Enumerable.Range(2, 7), x => Assert.Equal(White, Pixel(x, 3)));
            // x from 2 to 8 on row 3 is 7 pixels, so nothing from the detour through (8,9) is
            // left.
            Assert.Equal(7, Painted);
        }

        [Fact] // job 9
        public void ShiftAltDragDrawsOutlineAndRightDragFilledRect()
        {
            // With Shift and Alt the left drag outlines the rectangle with corners (2,2) and
            // (5,6): 4 by 5 pixels minus the 2 by 3 inside gives 14.
            DragWith("LeftShift LeftAlt", "Mouse0", (2, 2), (5, 6));
            Assert.Equal(White, Pixel(5, 6));
            Assert.Equal(Clear, Pixel(3, 3));
            Assert.Equal(14, Painted);

            // The right button draws the filled rectangle from (8,8) to (10,10), adding 3 by 3 = 9
            // pixels.
            DragWith("LeftShift LeftAlt", "Mouse1", (8, 8), (10, 10));
            Assert.Equal(White, Pixel(9, 9));
            Assert.Equal(14 + 9, Painted);
        }

        [Fact] // job 10
        public void ShiftCtrlAltDragDrawsOutlineAndRightDragFilledCircle()
        {
            // The circle is centred on the press point (4,4) and reaches (7,4), three pixels away.
            // Its four axis points are set and its centre is left clear.
            DragWith("LeftShift LeftControl LeftAlt", "Mouse0", (4, 4), (7, 4));
            Assert.Equal(new[] { White, White, White, White, Clear }, new[] { Pixel(7, 4), Pixel(1, 4), Pixel(4, 7), Pixel(4, 1), Pixel(4, 4) });

            // The filled circle from (11,11) to (13,11) covers its centre and (12,12), and stops
            // before (14,11), one pixel past the radius of 2.
            DragWith("LeftShift LeftControl LeftAlt", "Mouse1", (11, 11), (13, 11));
            Assert.Equal(new[] { White, White, White }, new[] { Pixel(13, 11), Pixel(11, 11), Pixel(12, 12) });
            Assert.Equal(Clear, Pixel(14, 11));
            // Each test runs in an empty temporary directory, so any PNG found here would have
            // come from the drags above.
            Assert.Empty(System.IO.Directory.GetFiles(".", "*.png")); // a filled circle writes no frame PNG
        }

        [Fact] // job 11
        public void RightClickPicksThePixelColourAndTransparentPicksTheEraser()
        {
            // Picks a colour from the picker and remembers it, with its cell index, before
            // painting (3,3) with it.
            ClickPicker(5, 10);
            Color32 picked = Anim.Settings.CurrentColor;
            int index = Editor.ColorPickerPanel.SelectedPickerColorIndex;
            Drag("Mouse0", (3, 3));
            // Picks a different cell, so the eyedrop below has a colour to restore.
            ClickPicker(12, 20);
            Assert.NotEqual(picked, Anim.Settings.CurrentColor);

            // A right click on a painted pixel takes its colour back and also reselects the picker
            // cell that colour came from.
            Drag("Mouse1", (3, 3));
            Assert.Equal(picked, Anim.Settings.CurrentColor);
            Assert.Equal(index, Editor.ColorPickerPanel.SelectedPickerColorIndex);

            // (9,9) is transparent, so the right click switches to the eraser instead of picking a
            // colour.
            Drag("Mouse1", (9, 9));
            Assert.Equal(ToolMode.Eraser, Editor.MenuPanel.CurrentToolMode);
        }

        [Fact]
        public void EyedropperKeepsThePickerHue()
        {
            // Paints (4,4) with a picker cell's colour, then swaps colours with X and paints (3,3)
            // with the other colour.
            ClickPicker(10, 21);
            Color32 cell = Anim.Settings.CurrentColor;
            Drag("Mouse0", (4, 4));
            Press("X");
            Drag("Mouse0", (3, 3));
            // Eyedropping either pixel leaves the picker's hue index at 0.
            Drag("Mouse1", (4, 4));
            Assert.Equal(0, Editor.ColorPickerPanel.SelectedHueIndex);

            Drag("Mouse1", (3, 3));
            Assert.Equal(0, Editor.ColorPickerPanel.SelectedHueIndex);
            // Clicking the same cell again still yields the first colour, so the eyedrops left the
            // picker's hue as it was.
            ClickPicker(10, 21);
            Assert.Equal(cell, Anim.Settings.CurrentColor);
        }

        [Fact] // job 12
        public void SpaceDMirrorsTheBrushAcrossXAndTwoKeysToggleADiagonal()
        {
            // Space with D turns on mirroring across x.
            Run("down Space", "down D", "frame", "up D", "up Space", "frame 10");
            Assert.True(Editor.MirroringHandler.MirrorX);
            Drag("Mouse0", (2, 3));
            // On the 16-pixel-wide canvas the mirror of x = 2 is 15 - 2 = 13, so one click paints
            // two pixels.
            Assert.Equal(White, Pixel(13, 3));
            Assert.Equal(2, Painted);

            // W is held one frame before D, and then both are held together. The pair toggles the
            // diamond x mirror and leaves the y mirror off.
            Run("down Space", "down W", "frame", "down D", "frame", "up W", "up D", "up Space", "frame 10");
            Assert.True(Editor.MirroringHandler.MirrorDiamondX);
            Assert.False(Editor.MirroringHandler.MirrorY);

            // M clears both the x mirror and the diamond x mirror.
            Press("M");
            Assert.False(Editor.MirroringHandler.MirrorX || Editor.MirroringHandler.MirrorDiamondX);
        }

        [Fact] // job 13
        public void CtrlZAndShiftZUndoCtrlShiftZRedoesEscCancels()
        {
            Drag("Mouse0", (1, 1));
            Drag("Mouse0", (2, 2));
            // Ctrl+Z takes back only the last stroke, the one at (2,2).
            Press("LeftControl", "Z");
            Assert.Equal(new[] { White, Clear }, new[] { Pixel(1, 1), Pixel(2, 2) });
            // Shift+Z also undoes, removing the stroke at (1,1).
            Press("LeftShift", "Z");
            Assert.Equal(0, Painted);
            // Ctrl+Shift+Z redoes one step, bringing back (1,1) while (2,2) stays undone.
            Press("LeftControl", "LeftShift", "Z");
            Assert.Equal(new[] { White, Clear }, new[] { Pixel(1, 1), Pixel(2, 2) });

            // Escape is pressed while the button is still down after moving from (5,5) to (6,5),
            // which cancels the stroke. None of its pixels stay and it adds no undo entry, so only
            // the redone stroke remains on the stack.
            Run(On(5, 5), "down Mouse0", "frame 2", On(6, 5), "frame", "down Escape", "frame", "up Escape", "up Mouse0", "frame");
            Assert.Equal(1, Painted);
            Assert.Single(UndoStack);
        }

        [Fact]
        public void UndoAndRedoOfEveryDrawingCommandRestoreTheExactPixels()
        {
            // states[0] is the canvas before any command and states[i + 1] is the canvas after
            // command i. Clone stores a copy, so later drawing cannot change the saved arrays.
            var states = new List<Color32[]> { (Color32[])Editor.CurrentLayerData.Pixels.Clone() };
            Action[] commands =
            {
                () => Drag("Mouse0", (1, 1), (6, 4)),
                () => { Press("G"); Drag("Mouse0", (8, 8)); Press("B"); },
                () => { Press("E"); Drag("Mouse0", (3, 2), (4, 7)); Press("B"); },
                () => DragWith("LeftShift", "Mouse0", (0, 15), (15, 0)),
                () => DragWith("LeftShift LeftAlt", "Mouse0", (2, 2), (12, 5)),
                () => DragWith("LeftShift LeftControl LeftAlt", "Mouse1", (10, 10), (12, 12)),
            };
            foreach (Action command in commands)
            {
                // Swapping before each command alternates the colour, so consecutive commands
                // paint in different colours.
                Press("X");
                command();
                states.Add((Color32[])Editor.CurrentLayerData.Pixels.Clone());
            }
            // Each command adds exactly one entry, and the X presses add none.
            Assert.Equal(commands.Length, UndoStack.Count);

            // Going from the last command down, undoing command i must give back the state saved
            // before it, states[i].
            for (int i = commands.Length - 1; i >= 0; i--)
            {
                Press("LeftControl", "Z");
                Assert.Equal(states[i], Editor.CurrentLayerData.Pixels);
            }
            // Going forward, redoing command i - 1 must give states[i].
            for (int i = 1; i <= commands.Length; i++)
            {
                Press("LeftControl", "LeftShift", "Z");
                Assert.Equal(states[i], Editor.CurrentLayerData.Pixels);
            }
        }

        [Fact]
        public void OneUndoTakesBackEveryEyedropInARowAndNothingBefore()
        {
            // Paints (1,1) and (2,2) in two different picker colours; second holds the colour of
            // (2,2).
            ClickPicker(5, 10);
            Drag("Mouse0", (1, 1));
            ClickPicker(12, 20);
            Drag("Mouse0", (2, 2));
            Color32 second = Anim.Settings.CurrentColor;
            // X makes the alt colour current. That colour is start, and the eyedrops below move
            // away from it.
            Press("X");
            Color32 start = Anim.Settings.CurrentColor;
            int count = UndoStack.Count;

            // Each eyedrop pushes its own undo entry.
            Drag("Mouse1", (1, 1));
            Drag("Mouse1", (2, 2));
            Assert.Equal(count + 2, UndoStack.Count);

            // A single undo removes both eyedrop entries and returns the colour to start, but it
            // does not reach the stroke at (2,2) made before them.
            Press("LeftControl", "Z");
            Assert.Equal(start, Anim.Settings.CurrentColor);
            Assert.Equal(count, UndoStack.Count);
            Assert.Equal(second, Pixel(2, 2));

            // A single redo restores both entries and ends on the colour of the last eyedropped
            // pixel, (2,2).
            Press("LeftControl", "LeftShift", "Z");
            Assert.Equal(second, Anim.Settings.CurrentColor);
            Assert.Equal(count + 2, UndoStack.Count);
        }

        [Fact]
        public void HeldUndoRepeatsEveryTwoTenthsOfASecond()
        {
            // Four single-pixel strokes from (0,0) to (3,3) give four undo entries.
            for (int i = 0; i < 4; i++)
            {
                Drag("Mouse0", (i, i));
            }
            // The first frame with Ctrl+Z held undoes once, leaving 3.
            Run("down LeftControl", "down Z", "frame");
            Assert.Equal(3, UndoStack.Count);
            // After 0.15 seconds held, no repeat is due yet. Another 0.1 brings the held time to
            // 0.25, past 0.2, and a second undo follows.
            Run("frame 1 0.15");
            Assert.Equal(3, UndoStack.Count);
            Run("frame 1 0.1");
            Assert.Equal(2, UndoStack.Count);
            // The next two frames bring the held time to 0.5 seconds, enough for one more repeat
            // at 0.2 intervals. The frames after release undo nothing, so one stroke remains.
            Run("frame 1 0.15", "frame 1 0.1", "up Z", "up LeftControl", "frame 4 0.1");
            Assert.Single(UndoStack);
            Assert.Equal(1, Painted);
        }

        [Fact]
        public void FillOnTheColourAlreadyThereChangesNothing()
        {
            Drag("Mouse0", (4, 4));
            Press("X");
            // After X, the quick fill paints every clear pixel Blue around the white pixel at
            // (4,4).
            DragWith("LeftControl", "Mouse1", (9, 9));
            Color32[] before = (Color32[])Editor.CurrentLayerData.Pixels.Clone();

            // Quick filling Blue onto Blue at (12,2) leaves only the brush stroke and the first
            // fill on the stack.
            DragWith("LeftControl", "Mouse1", (12, 2));
            Assert.Equal(2, UndoStack.Count); // the quick fill cancels itself
            // The fill tool on the same Blue region must also leave the pixels as they were.
            Press("G");
            Drag("Mouse0", (0, 0));

            Assert.Equal(before, Editor.CurrentLayerData.Pixels);
        }

        [Fact]
        public void MirroredRectsHoldExactlyTheMirroredPixels()
        {
            MirroringHandler m = Editor.MirroringHandler;
            var rect = new IntRect(0, 2, 3, 5);
            // Each case pairs a rect mirror with the per-pixel mirror it must match. In the last
            // two cases, the first all-mirror rect matches every position GetAllMirroredPos gives
            // except its first, and the second rect matches only the first.
            var cases = new (Func<IntRect, List<IntRect>> rects, Func<IntVector2, List<IntVector2>> pixels)[]
            {
                (m.GetHorizontallyMirroredIntRect, m.GetXMirroredPos),
                (m.GetVerticallyMirroredIntRect, m.GetYMirroredPos),
                (m.GetBothMirroredIntRect, m.GetBothMirroredPos),
                (m.GetHorizontallyMirroredIntRectDiamond, m.GetXMirroredPosDiamond),
                (m.GetVerticallyMirroredIntRectDiamond, m.GetYMirroredPosDiamond),
                (m.GetBothMirroredIntRectDiamond, m.GetBothMirroredPosDiamond),
                (m.GetAllMirroredIntRect1, p => m.GetAllMirroredPos(p).Skip(1).ToList()),
                (m.GetAllMirroredIntRect2, p => m.GetAllMirroredPos(p).Take(1).ToList()),
            };
            foreach (var (rects, pixels) in cases)
            {
                // Each mirror of one rect must come back as a single rect.
                IntRect mirrored = Assert.Single(rects(rect));
                // Mirrors every pixel of the rect, then sorts by y and then by x, which is the
                // order mirrored.GetPixels must yield for the comparison to pass.
                var expected = rect.GetPixels().SelectMany(p => pixels(p).ToList()).OrderBy(p => p.y).ThenBy(p => p.x);
                Assert.Equal(expected, mirrored.GetPixels());
            }
            // The x mirror of this rect reaches the canvas's last column, x = 15.
            Assert.Equal(15, m.GetHorizontallyMirroredIntRect(rect)[0].xMax);
        }

        [Fact]
        public void InTheDiamondViewSpaceDMirrorsTheBrushAcrossTheDiamondAxis()
        {
            // After switching to the diamond view, the same Space and D combo sets the diamond x
            // mirror instead of the x mirror.
            Run("click ROTATE", "frame");
            Run("down Space", "down D", "frame", "up D", "up Space", "frame 10");
            Assert.True(Editor.MirroringHandler.MirrorDiamondX);
            Assert.False(Editor.MirroringHandler.MirrorX);

            // (2,5) is mirrored to (10,13), which is (15 - 5, 15 - 2).
            Drag("Mouse0", (2, 5));

            Assert.Equal(new[] { White, White }, new[] { Pixel(2, 5), Pixel(10, 13) });
            Assert.Equal(2, Painted);
        }
    }
}
