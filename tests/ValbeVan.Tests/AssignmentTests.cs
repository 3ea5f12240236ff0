/*
 * Drives the pixel assignment and HP weight modes with simulated input on three painted pixels at
 * (2..4, 5) next to a clear pixel at (5, 5). Each test then checks the assigned numbers, the
 * running data number, the copied text or the stored weights.
 */
using System.Linq;
using UnityEngine;
using Xunit;

namespace ValbeVan.Tests
{
    public class AssignmentTests : EditorTest
    {
        private static PixelAssignmentHandler Assignments => Editor.PixelAssignmentHandler;

        [Fact] // job 38
        public void DragAssignsIncreasingNumbersFromTheWheelNumberToOpaquePixels()
        {
            PaintRowAndEnter("Tab");
            // Each wheel step raises the running number by one, so the drag starts at 3; the clear
            // pixel gets nothing and the number stops at 6, one past the last one assigned.
            Run("scroll 1", "frame", "scroll 1", "frame", "scroll 1", "frame");
            Drag("Mouse0", (2, 5), (3, 5), (4, 5), (5, 5));
            Assert.Equal(new[] { 3, 4, 5, -1 }, Row());
            Assert.Equal(6, Assignments.CurrentDataNum);
        }

        [Fact] // job 38
        public void CtrlFAssignsAllEraserUnassignsRightClickPicksUpBackspaceClears()
        {
            PaintRowAndEnter("Tab");
            Press("LeftControl", "F");
            // Ctrl+F numbers the three opaque pixels 0, 1 and 2, left to right on this row.
            Assert.Equal(new[] { 0, 1, 2, -1 }, Row());
            Press("E");
            Drag("Mouse0", (3, 5));
            Assert.Equal(new[] { 0, -1, 2, -1 }, Row());
            // A right click on (4, 5) takes its number 2 as the running number; Backspace then
            // removes every assignment of the layer.
            Run(On(4, 5), "down Mouse1", "frame", "up Mouse1", "frame", "frame");
            Assert.Equal(2, Assignments.CurrentDataNum);
            Press("Backspace");
            Assert.Empty(Editor.CurrentLayerData.PixelAssignments);
        }

        [Fact]
        public void AltRightDragAssignsARectangle()
        {
            PaintRowAndEnter("Tab");
            Run("down LeftAlt");
            // The rectangle spans (2..5, 5), yet only the three opaque pixels are numbered.
            Drag("Mouse1", (2, 5), (5, 5));
            Run("up LeftAlt", "frame");
            Assert.Equal(new[] { 0, 1, 2, -1 }, Row());
        }

        [Fact] // job 39
        public void MiddleClickShowsSelectedNumbersAndCopiesTheirRanges()
        {
            PaintRowAndEnter("Tab");
            Drag("Mouse0", (2, 5), (3, 5));
            Press("Alpha7");
            Drag("Mouse0", (4, 5));
            Press("Tab");
            Press("LeftControl", "A");
            Run("down Mouse2", "frame", "up Mouse2", "frame");
            Assert.Equal("0, 1\n7", Editor.Clipboard);

            Run("click SHOW_SELECTED_ASSIGNMENTS", "frame");
            // With the display toggled off, a cleared copy buffer stays empty over a frame, so the
            // selection is no longer copied again each frame.
            GUIUtility.systemCopyBuffer = null;
            Run("frame");
            Assert.Null(Editor.Clipboard);
        }

        [Fact] // job 40
        public void HpWeightDragSetsTypedWeightOfAssignedPixelsAndMiddleClickRemovesIt()
        {
            PaintRowAndEnter("Tab");
            Press("LeftControl", "F");
            // The digits 5 then 0 type 50 percent, stored as 0.5; the unassigned pixel at (5, 5)
            // adds no key.
            Press("BackQuote");
            Press("Alpha5");
            Press("Alpha0");
            Drag("Mouse0", (2, 5), (3, 5), (4, 5), (5, 5));
            Assert.Equal(new[] { 0, 1, 2 }, Anim.HpWeights.Keys.OrderBy(k => k));
            Assert.All(Anim.HpWeights.Values, w => Assert.Equal(0.5f, w));

            Run(On(3, 5), "down Mouse2", "frame", "up Mouse2", "frame");
            // After the middle click, a drag over (3, 5) removes the weight of index 1, which
            // therefore weighs 1 again.
            Drag("Mouse0", (3, 5));
            Assert.Equal(new[] { 0, 2 }, Anim.HpWeights.Keys.OrderBy(k => k));
        }

        [Fact]
        public void AssignmentDigitsWithinTheDelayAddUpAndALaterDigitStartsOver()
        {
            PaintRowAndEnter("Tab");
            Press("Alpha4");
            Press("Alpha2");
            Assert.Equal(42, Assignments.CurrentDataNum);
            // Thirty frames outlast the digit delay, so the next digit starts a new number; the
            // middle click then sets the number back to 0.
            Run("frame 30");
            Press("Alpha5");
            Assert.Equal(5, Assignments.CurrentDataNum);
            Run("down Mouse2", "frame", "up Mouse2", "frame");
            Assert.Equal(0, Assignments.CurrentDataNum);
        }

        [Fact]
        public void HpWeightWheelStepsByOneBelowIntangibleThenTwoThenFive()
        {
            PaintRowAndEnter("BackQuote");
            Press("Alpha0");
            // From 0 the wheel steps by 1 up to 3, then by 2 to reach 5, then by 5; scrolling down
            // retraces the same values.
            int[] up = Enumerable.Range(0, 6).Select(_ => Scroll(1)).ToArray();
            Assert.Equal(new[] { 1, 2, 3, 5, 10, 15 }, up);
            int[] down = Enumerable.Range(0, 6).Select(_ => Scroll(-1)).ToArray();
            Assert.Equal(new[] { 10, 5, 3, 2, 1, 0 }, down);
        }

        /// <summary>Paints (2..4, 5) with color A, leaves (5, 5) clear, enters a mode with its key (mouse on the canvas).</summary>
        private void PaintRowAndEnter(string modeKey)
        {
            // An empty frame first lets the editor start before any input arrives.
            Run("frame");
            Drag("Mouse0", (2, 5), (3, 5), (4, 5));
            Press(modeKey);
            Run(On(3, 5), "frame");
        }

        /// <summary>Assigned numbers of (2..5, 5), -1 where none.</summary>
        private static int[] Row()
        {
            // Pixel keys are row-major, y * Width + x, so (3, 5) has key 5 * Width + 3.
            return Enumerable.Range(2, 4).Select(x => Editor.CurrentLayerData.PixelAssignments.TryGetValue(5 * Anim.Width + x, out PixelAssignmentData d) ? d.pixelDataIndex : -1).ToArray();
        }

        private int Scroll(int delta)
        {
            Run("scroll " + delta, "frame");
            // Returns the weight percent after one wheel step and one frame.
            return Editor.HpWeightHandler.CurrentWeightPercent;
        }

    }
}
