/*
 * Checks the selection tools on a 16 by 16 canvas through scripted input. It covers rect, added,
 * removed, same-color and connected-region selection with right-drags, and moving and nudging
 * selected pixels. It also covers delete, fill, temporary hiding, copy, cut, paste, diagonal
 * flips, undo and redo, and cancelling with Escape. Select wraps a right-drag between two canvas
 * pixels. Assigned reads the current layer's pixel assignment at a point and gives -1 where none
 * is stored. Assertions compare selection rects, single pixels, assignments, the command in
 * progress, and State() strings before and after undo and redo.
 */
using System.Linq;
using UnityEngine;
using Xunit;

namespace ValbeVan.Tests
{
    public class SelectionTests : EditorTest
    {
        private static SelectionHandler Selection => Editor.SelectionHandler;

        /// <summary>
        /// Both corners are inclusive, so Select(2, 2, 4, 5) yields a 3 by 4 rect at (2, 2).
        /// </summary>
        private void Select(int x0, int y0, int x1, int y1) => Drag("Mouse1", (x0, y0), (x1, y1));

        /// <summary>
        /// Assignments are keyed by the row-major pixel index y * Width + x. An absent key gives
        /// -1, and a present one gives its pixelDataIndex.
        /// </summary>
        private static int Assigned(int x, int y) =>
            Editor.CurrentLayerData.PixelAssignments.TryGetValue(y * Anim.Width + x, out PixelAssignmentData d) ? d.pixelDataIndex : -1;

        [Fact]
        public void RightDragSelectsRectAndShiftAddsOne() // job 14
        {
            Run("frame");
            Select(2, 2, 4, 5);
            Assert.Equal(new[] { new IntRect(2, 2, 3, 4) }, Selection.SelectionRects);

            Run("down LeftShift");
            // The drag runs backward from (9, 9) to (8, 8). With Shift held, the result is added
            // as a second rect, normalized to start at (8, 8).
            Select(9, 9, 8, 8);
            Run("up LeftShift", "frame");
            Assert.Equal(new[] { new IntRect(2, 2, 3, 4), new IntRect(8, 8, 2, 2) }, Selection.SelectionRects);
            Assert.True(Selection.IsSelectionActive);
        }

        [Fact]
        public void CtrlASelectsAllAndEachDeselectInputDeselects() // job 15
        {
            Run("frame");
            foreach (string deselect in new[] { "LeftControl+D", "Return", "Escape" })
            {
                Press("LeftControl+A");
                Assert.Equal(new[] { new IntRect(0, 0, 16, 16) }, Selection.SelectionRects);
                Press(deselect);
                // The key name is passed as the assertion message so a failure shows which
                // deselect input failed.
                Assert.False(Selection.IsSelectionActive, deselect);
            }
            Select(2, 2, 4, 4);
            // A left drag outside the selection ends it.
            Drag("Mouse0", (10, 10));
            Assert.False(Selection.IsSelectionActive);
        }

        [Fact]
        public void AltRightDragRemovesRectsUnderMouse() // job 16
        {
            Run("frame");
            Select(1, 1, 2, 2);
            Run("down LeftShift");
            Select(6, 6, 7, 7);
            Select(10, 10, 11, 11);
            Run("up LeftShift", "down LeftAlt");
            // The drag from (1, 1) to (6, 6) touches the first two rects, which are removed, and
            // misses the one at (10, 10).
            Drag("Mouse1", (1, 1), (6, 6));
            Run("up LeftAlt", "frame");

            Assert.Equal(new[] { new IntRect(10, 10, 2, 2) }, Selection.SelectionRects);
        }

        [Fact]
        public void CRightClickSelectsColorAndAltDeselectsIt() // job 17
        {
            Run("frame");
            Paint(2, 2);
            Paint(9, 5);
            // X makes blue the current color, so (4, 4) differs from the two white pixels.
            Press("X");
            Paint(4, 4);
            Run("down C");
            // With C held, a right-click on a white pixel selects every white pixel as a 1 by 1
            // rect and leaves the blue one out.
            Drag("Mouse1", (2, 2));
            Assert.Equal(new[] { new IntRect(2, 2, 1, 1), new IntRect(9, 5, 1, 1) }, Selection.SelectionRects);

            Run("down LeftAlt");
            // Adding Alt removes that color from the selection, so clicking one white pixel clears
            // both rects.
            Drag("Mouse1", (9, 5));
            Run("up LeftAlt", "up C", "frame");
            Assert.False(Selection.IsSelectionActive);
        }

        [Fact]
        public void VRightClickSelectsConnectedRegionOfColor() // job 18
        {
            Run("frame");
            Drag("Mouse0", (2, 2), (3, 2), (3, 3));
            // (8, 8) has the same color but is not connected, so it stays out.
            Paint(8, 8);
            Run("down V");
            Drag("Mouse1", (3, 2));
            Run("up V", "frame");

            // Ordering by y and then x makes the check independent of the order in which the rects
            // are stored.
            Assert.Equal(new[] { new IntVector2(2, 2), new IntVector2(3, 2), new IntVector2(3, 3) },
                Selection.SelectionRects.Select(r => r.XMinYMin).OrderBy(p => p.y).ThenBy(p => p.x));
        }

        [Fact]
        public void LeftDragInSelectionMovesPixelsWithAssignments() // job 19
        {
            Run("frame");
            Paint(3, 3, true);
            Paint(8, 8);
            Select(2, 2, 4, 4);
            // The drag offset is (3, 2), so the pixel at (3, 3) lands on (6, 5) and the 3 by 3
            // rect moves from (2, 2) to (5, 4).
            Drag("Mouse0", (3, 3), (5, 4), (6, 5));

            Assert.Equal(Clear, Pixel(3, 3));
            Assert.Equal(White, Pixel(6, 5));
            // (8, 8) lies outside the selection and stays where it is.
            Assert.Equal(White, Pixel(8, 8));
            Assert.Equal(-1, Assigned(3, 3));
            // The assignment moves with the pixel.
            Assert.Equal(0, Assigned(6, 5));
            Assert.Equal(new[] { new IntRect(5, 4, 3, 3) }, Selection.SelectionRects);
        }

        [Fact]
        public void ArrowsNudgeDiagonallyTwoStraightAndShiftKeepsNudgeOpen() // job 20
        {
            Run("frame");
            Paint(5, 5);
            Select(5, 5, 6, 6);
            // A single RightArrow moves the rect by (+1, +1), from (5, 5) to (6, 6).
            Press("RightArrow");
            Run("frame 10");
            Assert.Equal(new[] { new IntRect(6, 6, 2, 2) }, Selection.SelectionRects);
            Assert.Equal(White, Pixel(6, 6));

            // UpArrow and RightArrow held together move it by (0, +1) only, to (6, 7).
            Run("down UpArrow", "frame", "down RightArrow", "frame", "up UpArrow", "up RightArrow", "frame 10");
            Assert.Equal(new[] { new IntRect(6, 7, 2, 2) }, Selection.SelectionRects);

            Run("down LeftShift");
            // With Shift held, each LeftArrow moves by (-1, -1), so two presses take (6, 7) to (4,
            // 5), and the nudge command stays open until Shift is released.
            Press("LeftArrow");
            Run("frame 10");
            Press("LeftArrow");
            Run("frame 10");
            Assert.Equal(CommandType.NudgeSelectedPixels, Editor.CommandHandler.CurrentCommandType);
            Run("up LeftShift", "frame");
            Assert.Equal(CommandType.None, Editor.CommandHandler.CurrentCommandType);
            Assert.Equal(new[] { new IntRect(4, 5, 2, 2) }, Selection.SelectionRects);
            // One undo reverts both Shift-held nudges, back to (6, 7).
            Press("LeftControl+Z");
            Assert.Equal(new[] { new IntRect(6, 7, 2, 2) }, Selection.SelectionRects);
        }

        [Fact]
        public void DeleteClearsSelectedPixelsOrTheWholeLayer() // job 21
        {
            Run("frame");
            Paint(2, 2);
            Paint(8, 8);
            Select(1, 1, 3, 3);
            // With a selection active, Backspace clears only the selected pixel at (2, 2).
            Press("Backspace");
            Assert.Equal(Clear, Pixel(2, 2));
            Assert.Equal(White, Pixel(8, 8));

            Press("LeftControl+D");
            // With nothing selected, Delete clears the whole layer.
            Press("Delete");
            Assert.Equal(Clear, Pixel(8, 8));
        }

        [Fact]
        public void FFillsSelectionWithColorAAndRightClickOnPickerWithThatColor() // job 22
        {
            Run("frame");
            Select(2, 2, 3, 3);
            Press("F");
            // The 2 by 2 selection is filled with color A, which is white, and (4, 4) lies outside
            // it.
            Assert.All(new[] { Pixel(2, 2), Pixel(3, 3) }, c => Assert.Equal(White, c));
            Assert.Equal(Clear, Pixel(4, 4));

            ColorPickerPanel picker = Editor.ColorPickerPanel;
            IntVector2 pickerPixel = new IntVector2(2, 20);
            Color32 color = picker.PickerColors[picker.GetIndexForPixelPos(pickerPixel)];
            // A right-click on picker pixel (2, 20) fills the still-active selection with that
            // entry's color. The NotEqual check makes sure this color differs from the earlier
            // white fill.
            Run(Gui(picker.WindowRect.position + picker.GetPickerColorRectForPixelPos(pickerPixel).center), "down Mouse1", "frame", "up Mouse1", "frame");
            Assert.NotEqual(White, color);
            Assert.Equal(color, Pixel(2, 2));
            Assert.Equal(color, Pixel(3, 2));
        }

        [Fact]
        public void CtrlRHidesSelectedPixelsUntilRReleased() // job 23
        {
            Run("frame");
            Paint(3, 3);
            Select(3, 3, 4, 4);
            // While Ctrl+R is held, the selected pixel reads clear.
            Run("down LeftControl", "down R", "frame 3");
            Assert.Equal(Clear, Pixel(3, 3));
            // Releasing R alone, with Control still down, brings the pixel back.
            Run("up R", "frame");
            Assert.Equal(White, Pixel(3, 3));
        }

        [Fact]
        public void CopyPasteDragAndCutSelectedPixels() // job 24
        {
            Run("frame");
            Paint(3, 3);
            Select(3, 3, 4, 4);
            Press("LeftControl+C");
            Press("LeftControl+V");
            // The drag moves the pasted copy from (3, 3) to (8, 6) and leaves the source pixel in
            // place.
            Drag("Mouse0", (3, 3), (8, 6));
            Assert.Equal(White, Pixel(3, 3));
            Assert.Equal(White, Pixel(8, 6));
            Assert.Equal(new[] { new IntRect(8, 6, 2, 2) }, Selection.SelectionRects);

            // Cut clears the pasted pixel selected at (8, 6) and leaves the original at (3, 3)
            // untouched.
            Press("LeftControl+X");
            Assert.Equal(Clear, Pixel(8, 6));
            Assert.Equal(White, Pixel(3, 3));
        }

        [Fact]
        public void CopyWithoutSelectionPastesFrameAfterCurrent() // job 24
        {
            Run("frame");
            Paint(3, 3);
            Press("LeftShift+Space");
            Press("A");
            Press("LeftControl+C");
            // With no selection, copy and paste put a copy of the current frame right after it.
            // This gives three frames, with the copy current at index 1 and the blank frame moved
            // to index 2.
            Press("LeftControl+V");

            Assert.Equal(3, Anim.NumFrames);
            Assert.Equal(1, Editor.CurrentFrameNum);
            Assert.Equal(White, Pixel(3, 3));
            // The index 3 * 16 + 3 is pixel (3, 3) on the 16-wide canvas.
            Assert.Equal(Clear, Anim.Frames[2].Layers[0].Pixels[3 * 16 + 3]);
        }

        [Fact]
        public void ShiftArrowsFlipLayerAcrossDiagonals() // job 25
        {
            Run("frame");
            Paint(2, 0);
            // Shift+UpArrow swaps x and y, so (2, 0) goes to (0, 2).
            Press("LeftShift+UpArrow");
            Assert.Equal(White, Pixel(0, 2));
            Assert.Equal(Clear, Pixel(2, 0));
            // Shift+LeftArrow flips across the other diagonal, (x, y) to (15 - y, 15 - x), so (0,
            // 2) goes to (13, 15).
            Press("LeftShift+LeftArrow");
            Assert.Equal(White, Pixel(13, 15));
            Assert.Equal(Clear, Pixel(0, 2));
        }

        [Fact]
        public void UndoRedoOfMoveAndNudgeRestoreExactState()
        {
            Run("frame");
            Paint(3, 3, true);
            Paint(4, 2);
            Select(2, 2, 4, 4);
            AssertUndoRedo(() => Drag("Mouse0", (3, 3), (6, 6)));
            AssertUndoRedo(() =>
            {
                Press("DownArrow");
                Run("frame 10");
            });
        }

        [Fact]
        public void UndoRedoOfFillDeleteAndPasteRestoreExactState()
        {
            Run("frame");
            Paint(3, 3, true);
            Select(2, 2, 4, 4);
            AssertUndoRedo(() => Press("F"));
            // The copy taken after the fill supplies the paste that the next drag places.
            Press("LeftControl+C");
            AssertUndoRedo(() =>
            {
                Press("LeftControl+V");
                Drag("Mouse0", (3, 3), (10, 9));
            });
            AssertUndoRedo(() => Press("Delete"));
        }

        [Fact]
        public void UndoRedoOfSelectAndDeselectRestoreSelection()
        {
            Run("frame");
            AssertUndoRedo(() => Select(2, 2, 4, 4));
            AssertUndoRedo(() => Press("LeftControl+A"));
            AssertUndoRedo(() => Press("LeftControl+D"));
            Select(2, 2, 4, 4);
            AssertUndoRedo(() =>
            {
                // Alt with a right-click on a selected pixel is checked as one undoable step.
                Run("down LeftAlt");
                Drag("Mouse1", (3, 3));
                Run("up LeftAlt");
            });
        }

        [Fact]
        public void AltRightClickOffTheSelectionKeepsItAndEndsTheCommand()
        {
            Run("frame");
            Select(2, 2, 3, 3);
            Run("down LeftAlt");
            // The Alt right-click at (8, 8) lies off the selection.
            Drag("Mouse1", (8, 8));
            Run("up LeftAlt", On(2, 2), "frame");

            Assert.Equal(new[] { new IntRect(2, 2, 2, 2) }, Selection.SelectionRects);
            // The fill reaching (2, 2) shows the selection survived the Alt right-click.
            Press("F");
            Assert.Equal(White, Pixel(2, 2));
        }

        [Fact]
        public void RightClickWithoutDragKeepsSelection()
        {
            Run("frame");
            Paint(3, 3);
            Select(2, 2, 4, 4);
            // Right-clicks without movement, one inside the selection and one outside it, keep the
            // selection and leave the tool unchanged.
            Drag("Mouse1", (3, 3));
            Drag("Mouse1", (10, 10));

            Assert.True(Selection.IsSelectionActive);
            Assert.Equal(new[] { new IntRect(2, 2, 3, 3) }, Selection.SelectionRects);
            Assert.Equal(ToolMode.Brush, Editor.MenuPanel.CurrentToolMode);
        }

        [Fact]
        public void AssignmentsMoveWithNudgedPixelsAndSurviveLaterUndoRedo()
        {
            Run("frame");
            Paint(3, 3, true);
            Select(3, 3, 4, 4);
            // The drag moves the assigned pixel by (2, 2), to (5, 5).
            Drag("Mouse0", (3, 3), (5, 5));
            string moved = State();
            Press("LeftControl+Z");
            Press("LeftControl+LeftShift+Z");
            // The nudge adds (+1, +1), giving (6, 6), and the assignment goes along.
            Press("RightArrow");
            Run("frame 10");
            Assert.Equal(White, Pixel(6, 6));
            Assert.Equal(0, Assigned(6, 6));
            string nudged = State();
            Press("LeftControl+D");
            // Three undos revert the deselect, the nudge and the move. The two redos must then
            // rebuild both recorded states exactly.
            for (int i = 0; i < 3; i++)
            {
                Press("LeftControl+Z");
            }
            Press("LeftControl+LeftShift+Z");
            Assert.Equal(moved, State());
            Press("LeftControl+LeftShift+Z");
            Assert.Equal(nudged, State());
        }

        [Fact]
        public void EscDuringMoveOrShiftNudgePutsPixelsBack() // jobs 13, 19, 20
        {
            Run("frame");
            Paint(3, 3);
            Select(2, 2, 4, 4);
            // The mouse is still down when Escape comes, so the move is cancelled mid-drag.
            Run(On(3, 3), "down Mouse0", "frame 2", On(6, 6), "frame");
            Press("Escape");
            Run("up Mouse0", "frame");
            Assert.Equal(White, Pixel(3, 3));

            Select(2, 2, 4, 4);
            // Shift keeps open the nudge started by RightArrow, and Escape then cancels it.
            Run("down RightArrow", "frame", "up RightArrow", "down LeftShift", "frame 10");
            Press("Escape");
            Run("up LeftShift", "frame");
            Assert.Equal(White, Pixel(3, 3));
        }

        [Fact]
        public void PastePlacedByAClickUndoesAndEscTakesItBack() // job 24
        {
            Run("frame");
            Paint(3, 3);
            Select(3, 3, 4, 4);
            Press("LeftControl+C");
            Press("Backspace");
            Press("LeftControl+V");
            // Escape drops the pending paste, so the cleared pixel stays clear.
            Press("Escape");
            Assert.Equal(Clear, Pixel(3, 3));

            foreach ((int xy, int steps) in new[] { (3, 2), (10, 3) }) // a click on the paste, or off it (which paints too)
            {
                Press("LeftControl+V");
                Drag("Mouse0", (xy, xy));
                Assert.Equal(White, Pixel(3, 3));
                for (int i = 0; i < steps; i++)
                {
                    Press("LeftControl+Z");
                }
                Assert.Equal(Clear, Pixel(3, 3));
            }
        }

        [Fact]
        public void CopyOfRectsWithAssignmentsAtOneIndexPastesEach() // jobs 17, 24
        {
            Run("frame");
            Paint(3, 3, true);
            Paint(8, 8, true);
            Run("down C");
            Drag("Mouse1", (3, 3));
            Run("up C", "frame");
            Press("LeftControl+C");
            Press("Backspace");
            Press("Tab");
            Press("LeftControl+V");
            // After the clear, the paste gives each pasted pixel its own assignment again.
            Assert.Equal(0, Assigned(3, 3));
            Assert.Equal(1, Assigned(8, 8));
        }

        [Fact]
        public void NonSquarePasteUnderADiagonalMirrorLandsAsTheBrushMirrors() // jobs 12, 24
        {
            Run("frame");
            Paint(2, 5);
            Paint(3, 5);
            Press("X");
            Paint(4, 5);
            Select(2, 5, 4, 5);
            Press("LeftControl+C");
            Press("Return");
            // Holding Space with A and W sets up the mirror that the paste uses.
            Run("down Space", "down A", "frame", "down W", "frame", "up A", "up W", "up Space", "frame 10");
            Press("LeftControl+V");
            // The white, white, blue row from (2, 5) to (4, 5) lands as a column at x = 5 from y =
            // 2 to 4, with x and y swapped.
            Assert.Equal(new[] { White, White, Blue }, new[] { Pixel(5, 2), Pixel(5, 3), Pixel(5, 4) });
        }
    }
}
