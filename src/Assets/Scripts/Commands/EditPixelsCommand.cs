/*
 * Records one freehand stroke while the left mouse button is held. Each Update maps the mouse to a
 * canvas pixel. When the cursor has jumped since the last sample, the gap is filled with the
 * points of a line, and each pixel is painted in the stored color together with its mirrored
 * copies. For every pixel it changes, the command keeps the prior color in _oldPixels and the new
 * color in _newPixels. When the color has zero alpha, it also keeps each removed pixel assignment
 * in _oldAssignments, keyed by grid index, so Undo and Redo can replay both. In pixel perfect
 * mode, a corner step is taken back by reverting the middle pixel. Releasing the button finishes
 * the stroke, and a stroke that drew nothing is cancelled.
 */
using UnityEngine;
using System.Collections.Generic;
using System;


namespace ValbeVan
{
    /// <summary>
    /// Command executed when modifying a bunch of pixels
    /// </summary>
    public class EditPixelsCommand : Command
    {
        /// <summary>
        /// Return instance of the CanvasPanel
        /// </summary>
        public CanvasPanel CanvasPanel { get { return Editor.Instance.CanvasPanel; } }

        /// <summary>
        /// Return instance of the MenuPanel
        /// </summary>
        public MenuPanel MenuPanel { get { return Editor.Instance.MenuPanel; } }
        /// <summary>
        /// The mirror flags are read from MirroringHandler on each access rather than captured at
        /// construction. Toggling a mirror in the middle of a stroke therefore changes which copies
        /// later pixels get, and which copies CancelAddedPixel tries to revert.
        /// </summary>
        public bool MirrorX { get { return Editor.MirroringHandler.MirrorX; } }
        public bool MirrorY { get { return Editor.MirroringHandler.MirrorY; } }
        public bool MirrorDiamondX { get { return Editor.MirroringHandler.MirrorDiamondX; } }
        public bool MirrorDiamondY { get { return Editor.MirroringHandler.MirrorDiamondY; } }

        #region private fields

        /// <summary>
        /// All of the old pixel data
        /// </summary>
        private readonly Dictionary<IntVector2, Color32> _oldPixels = new Dictionary<IntVector2, Color32>();

        /// <summary>
        /// All of the new pixel data
        /// </summary>
        private readonly Dictionary<IntVector2, Color32> _newPixels = new Dictionary<IntVector2, Color32>();

        /// <summary>
        /// All new pixel positions
        /// </summary>
        /// <remarks>We could just use _newPixels.Keys, but in the future we might want to remove the one-command-per-session policy</remarks>
        private readonly List<IntVector2> _newPixelPositions = new List<IntVector2>();

        /// <summary>
        /// Stores the new color
        /// </summary>
        private Color32 _color;


        /// <summary>
        /// Keep track of assignments that were lost when making edits
        /// </summary>
        private readonly Dictionary<int, int> _oldAssignments = new Dictionary<int, int>();

        /// <summary>
        /// We store the last pixel position for pixel perfect drawing
        /// </summary>
        private IntVector2 _lastPixelPos;

        /// <summary>
        /// Helps decide if we should register successive clicks as multiple commands
        /// </summary>
        private readonly bool _pixelPerfect;
        #endregion

        /// <summary>
        /// _lastPixelPos starts at (-1, -1), which Update treats as "no previous sample", so the
        /// first sample of a stroke is never joined to anything by a line.
        /// </summary>
        public EditPixelsCommand(UnityEngine.Color32 color, bool pixelPerfect)
        {
            _color = color;
            _pixelPerfect = pixelPerfect;
            _lastPixelPos = new IntVector2(-1, -1);
            CommandType = CommandType.EditPixels;
        }

        /// <summary>
        /// Save the old pixel data for undo/redo
        /// </summary>
        public override void Begin()
        {
        }

        /// <summary>
        /// Update the pixel data on the current frame and layer
        /// </summary>
        /// <param name="dt"></param>
        public override void Update(float dt)
        {
            // The release is checked before sampling, so nothing is painted on the frame the
            // button comes up.
            if (Input.GetMouseButtonUp((int)MouseButton.Left))
            {
                Finish();
                return;
            }

            IntVector2 pixelPos;

            // When the mouse is off the canvas, the else branch resets _lastPixelPos to the
            // sentinel. Re-entering elsewhere then starts a fresh point instead of drawing a line
            // across from where the cursor left.
            if (CanvasPanel.GetPixelPosForMousePos(CanvasPanel.MousePosAABB, out pixelPos))
            {
                // Each point returned by GetPointsOnLine goes through CheckPixelPos, so points
                // already drawn in this stroke are skipped and pixel perfect trimming still
                // applies along the filled line.
                if (!_lastPixelPos.Equals(new IntVector2(-1, -1)) && IsDisconnected(_lastPixelPos, pixelPos))
                {
                    List<IntVector2> filledInPoints = CanvasPanel.GetPointsOnLine(_lastPixelPos, pixelPos);
                    foreach (IntVector2 filledInPoint in filledInPoints)
                    {
                        CheckPixelPos(filledInPoint);
                    }
                }
                else
                {
                    CheckPixelPos(pixelPos);
                }
                // The latest sample is stored whether it was drawn directly or as the end of a
                // filled line, so the next frame measures its gap from here.
                _lastPixelPos = pixelPos;
            }
            else
            {
                _lastPixelPos = new IntVector2(-1, -1);
            }
        }

        /// <summary>
        /// Returns true when b is too far from a to count as a neighbour. When a and b differ on
        /// both axes, GetDistance may be up to 2 before they count as disconnected; when they share
        /// a row or column, the limit is 1.
        /// </summary>
        private bool IsDisconnected(IntVector2 a, IntVector2 b)
        {
            if (a.x != b.x && a.y != b.y)//prevents 90 deg moves from being registered as disconnected
            {
                return Utils.GetDistance(a, b) > 2;
            }
            return Utils.GetDistance(a, b) > 1;
        }

        /// <summary>
        /// Check if the pixel pos hasn't been changed in the stroke yet
        /// </summary>
        /// <param name="pixelPos">The new pixelpos</param>
        private void CheckPixelPos(IntVector2 pixelPos)
        {
            // The check is a linear scan of the positions drawn directly in this stroke, so
            // crossing over your own stroke adds nothing and does not overwrite the saved original
            // colors.
            if (!_newPixelPositions.Contains(pixelPos))
            {
                // Pixel perfect trimming needs the two most recent positions, p1 and p2. If p2
                // touches the new pixel, p1 touches p2, and the new pixel differs from p1 in both
                // x and y, then p2 is a corner. For example, with p1 = (3,3), p2 = (4,3) and new =
                // (4,4), and GetDistance giving 1 for each step, (4,3) is reverted and the line
                // runs diagonally from (3,3) to (4,4).
                if (_pixelPerfect && _newPixelPositions.Count >= 2)
                {
                    int p1Index = _newPixelPositions.Count - 2;
                    int p2Index = _newPixelPositions.Count - 1;
                    IntVector2 p1 = _newPixelPositions[p1Index];
                    IntVector2 p2 = _newPixelPositions[p2Index];
                    if (Utils.GetDistance(p2, pixelPos) == 1 && Utils.GetDistance(p1, p2) == 1 && p1.x != pixelPos.x && p1.y != pixelPos.y)
                    {
                        //it's an extra diagonal that can be taken away
                        CancelAddedPixel(p2Index, p2);
                    }
                }
                // The trimming runs before the new pixel is drawn, so CancelAddedPixel removes the
                // last list entry by index before DrawAtPixelPos appends the new one.
                DrawAtPixelPos(pixelPos);
            }
        }

        /// <summary>
        /// Draw the color at the position and at all its mirrored positions.
        /// </summary>
        /// <param name="pp">The position to draw at</param>
        private void DrawAtPixelPos(IntVector2 pp)
        {
            // The _oldPixels check keeps the color that was there before the stroke touched the
            // pixel. It is also required because AddPixel calls Dictionary.Add, which throws if
            // the key is already present.
            if (!_oldPixels.ContainsKey(pp))
            {
                AddPixel(pp);
            }

            // Each enabled axis adds its own mirrored set. With both X and Y on, the combined set
            // is added as well, and with all four flags on, GetAllMirroredPos is added too.
            // Positions shared by several sets are saved only once, because each one is checked
            // against _oldPixels first.
            if (MirrorX)
            {
                foreach (IntVector2 mirroredPixelPos in Editor.MirroringHandler.GetXMirroredPos(pp))
                {
                    if (!_oldPixels.ContainsKey(mirroredPixelPos))
                    {
                        AddPixel(mirroredPixelPos);
                    }
                }
            }

            if (MirrorY)
            {
                foreach (IntVector2 mirroredPixelPos in Editor.MirroringHandler.GetYMirroredPos(pp))
                {
                    if (!_oldPixels.ContainsKey(mirroredPixelPos))
                    {
                        AddPixel(mirroredPixelPos);
                    }
                }
            }

            if (MirrorX && MirrorY)
            {
                foreach (IntVector2 mirroredPixelPos in Editor.MirroringHandler.GetBothMirroredPos(pp))
                {
                    if (!_oldPixels.ContainsKey(mirroredPixelPos))
                    {
                        AddPixel(mirroredPixelPos);
                    }
                }
            }

            if (MirrorDiamondX)
            {
                foreach (IntVector2 mirroredPixelPos in Editor.MirroringHandler.GetXMirroredPosDiamond(pp))
                {
                    if (!_oldPixels.ContainsKey(mirroredPixelPos))
                    {
                        AddPixel(mirroredPixelPos);
                    }
                }
            }

            if (MirrorDiamondY)
            {
                foreach (IntVector2 mirroredPixelPos in Editor.MirroringHandler.GetYMirroredPosDiamond(pp))
                {
                    if (!_oldPixels.ContainsKey(mirroredPixelPos))
                    {
                        AddPixel(mirroredPixelPos);
                    }
                }
            }

            if (MirrorDiamondX && MirrorDiamondY)
            {
                foreach (IntVector2 mirroredPixelPos in Editor.MirroringHandler.GetBothMirroredPosDiamond(pp))
                {
                    if (!_oldPixels.ContainsKey(mirroredPixelPos))
                    {
                        AddPixel(mirroredPixelPos);
                    }
                }
            }

            if (MirrorX && MirrorY && MirrorDiamondX && MirrorDiamondY)
            {
                foreach (IntVector2 mirroredPixelPos in Editor.MirroringHandler.GetAllMirroredPos(pp))
                {
                    if (!_oldPixels.ContainsKey(mirroredPixelPos))
                    {
                        AddPixel(mirroredPixelPos);
                    }
                }
            }

            // Only the position the user actually drew is recorded. Mirrored positions live only
            // in the pixel maps, so pixel perfect trimming and the empty-stroke test in Finish
            // look at drawn positions alone.
            _newPixelPositions.Add(pp);
        }


        /// <summary>
        /// Add this IntVector2 to the lists of pixels changed, and set the color of the pixel to be our new color
        /// </summary>
        /// <param name="pixelPos"></param>
        private void AddPixel(IntVector2 pixelPos)
        {
            // The current color must be read before SetCurrentPixel overwrites it. Otherwise the
            // undo map would hold the new color.
            _oldPixels.Add(pixelPos, CanvasPanel.GetCurrentPixel(pixelPos));
            _newPixels.Add(pixelPos, _color);
            CanvasPanel.SetCurrentPixel(pixelPos, _color);
            // Painting with zero alpha removes the pixel's assignment on the current frame and
            // layer. The assigned data index is saved first, keyed by grid index, so RemovePixel
            // and Undo can restore it. A result of -1 means there was no assignment, and nothing
            // is recorded.
            if (_color.a == 0)
            {
                int assignedDataIndex = Editor.PixelAssignmentHandler.GetAssignedDataIndex(Editor.CurrentFrameNum, Editor.CurrentLayerNum, CanvasPanel.GetGridIndexForPixelPos(pixelPos));
                if (assignedDataIndex != -1)
                {
                    _oldAssignments.Add(CanvasPanel.GetGridIndexForPixelPos(pixelPos), assignedDataIndex);
                    Editor.PixelAssignmentHandler.UnassignPixel(Editor.CurrentFrameNum, Editor.CurrentLayerNum, CanvasPanel.GetGridIndexForPixelPos(pixelPos));
                }
            }
        }

        /// <summary>
        /// Reverses DrawAtPixelPos for position pp. It walks the same mirror sets under the current
        /// flags and reverts only positions still present in _oldPixels, then drops entry pixelNum
        /// from _newPixelPositions.
        /// </summary>
        private void CancelAddedPixel(int pixelNum, IntVector2 pp)
        {
            if (_oldPixels.ContainsKey(pp))
            {
                RemovePixel(pp);
            }

            if (MirrorX)
            {
                foreach (IntVector2 mirroredPixelPos in Editor.MirroringHandler.GetXMirroredPos(pp))
                {
                    if (_oldPixels.ContainsKey(mirroredPixelPos))
                    {
                        RemovePixel(mirroredPixelPos);
                    }
                }
            }

            if (MirrorY)
            {
                foreach (IntVector2 mirroredPixelPos in Editor.MirroringHandler.GetYMirroredPos(pp))
                {
                    if (_oldPixels.ContainsKey(mirroredPixelPos))
                    {
                        RemovePixel(mirroredPixelPos);
                    }
                }
            }

            if (MirrorX && MirrorY)
            {
                foreach (IntVector2 mirroredPixelPos in Editor.MirroringHandler.GetBothMirroredPos(pp))
                {
                    if (_oldPixels.ContainsKey(mirroredPixelPos))
                    {
                        RemovePixel(mirroredPixelPos);
                    }
                }
            }

            if (MirrorDiamondX)
            {
                foreach (IntVector2 mirroredPixelPos in Editor.MirroringHandler.GetXMirroredPosDiamond(pp))
                {
                    if (_oldPixels.ContainsKey(mirroredPixelPos))
                    {
                        RemovePixel(mirroredPixelPos);
                    }
                }
            }

            if (MirrorDiamondY)
            {
                foreach (IntVector2 mirroredPixelPos in Editor.MirroringHandler.GetYMirroredPosDiamond(pp))
                {
                    if (_oldPixels.ContainsKey(mirroredPixelPos))
                    {
                        RemovePixel(mirroredPixelPos);
                    }
                }
            }

            if (MirrorDiamondX && MirrorDiamondY)
            {
                foreach (IntVector2 mirroredPixelPos in Editor.MirroringHandler.GetBothMirroredPosDiamond(pp))
                {
                    if (_oldPixels.ContainsKey(mirroredPixelPos))
                    {
                        RemovePixel(mirroredPixelPos);
                    }
                }
            }

            if (MirrorX && MirrorY && MirrorDiamondX && MirrorDiamondY)
            {
                foreach (IntVector2 mirroredPixelPos in Editor.MirroringHandler.GetAllMirroredPos(pp))
                {
                    if (_oldPixels.ContainsKey(mirroredPixelPos))
                    {
                        RemovePixel(mirroredPixelPos);
                    }
                }
            }

            // The entry is removed by index rather than by value. The caller passes Count - 1, the
            // position that was just reverted.
            _newPixelPositions.RemoveAt(pixelNum);
        }

        /// <summary>
        /// Puts back the color saved before the stroke and forgets the pixel in both maps, so a
        /// later DrawAtPixelPos treats it as untouched again. If transparent painting had removed
        /// an assignment at this grid index, that assignment is restored and its record dropped.
        /// </summary>
        private void RemovePixel(IntVector2 pixelPos)
        {
            CanvasPanel.SetCurrentPixel(pixelPos, _oldPixels[pixelPos]);
            _oldPixels.Remove(pixelPos);
            _newPixels.Remove(pixelPos);
            int index = CanvasPanel.GetGridIndexForPixelPos(pixelPos);
            if (_oldAssignments.ContainsKey(index))
            {
                Editor.PixelAssignmentHandler.AssignPixel(Editor.CurrentFrameNum, Editor.CurrentLayerNum, index, _oldAssignments[index]);
                _oldAssignments.Remove(index);
            }
        }

        /// <summary>
        /// Cancel the command
        /// </summary>
        public override void Cancel()
        {
            // Undo reverts every pixel and assignment touched so far before the base class
            // cancels.
            Undo();
            base.Cancel();
        }

        /// <summary>
        /// Interrrupt the command - same a finish
        /// </summary>
        public override void Interrupt()
        {
            // Interrupting keeps what was drawn so far, going through the same empty check as a
            // mouse release.
            Finish();
        }

        /// <summary>
        /// Finish the command (add it to the list if it modified at least one pixel)
        /// </summary>
        public override void Finish()
        {
            // A stroke that never drew a position is cancelled rather than finished. Because its
            // maps are empty, the Undo run by Cancel changes nothing.
            if (_newPixelPositions.Count == 0)
            {
                Cancel();
                return;
            }
            base.Finish();
        }


        /// <summary>
        /// Revert back to the old pixel data
        /// </summary>
        public override void Undo()
        {
            // Writes back every saved original color, mirrored copies included, then reassigns the
            // removed assignments. The assignments go to whichever frame and layer are current
            // when Undo runs.
            foreach (KeyValuePair<IntVector2, Color32> kvp in _oldPixels)
            {
                CanvasPanel.SetCurrentPixel(kvp.Key, kvp.Value);
            }
            foreach (KeyValuePair<int, int> oldAssignment in _oldAssignments)
            {
                Editor.PixelAssignmentHandler.AssignPixel(Editor.CurrentFrameNum, Editor.CurrentLayerNum, oldAssignment.Key, oldAssignment.Value);
            }
        }

        /// <summary>
        /// Redo the changes
        /// </summary>
        public override void Redo()
        {
            // Reapplies the stroke color to every touched pixel. It then removes again each
            // assignment that transparent painting had removed, again on the current frame and
            // layer.
            foreach (KeyValuePair<IntVector2, Color32> kvp in _newPixels)
            {
                CanvasPanel.SetCurrentPixel(kvp.Key, kvp.Value);
            }
            foreach (KeyValuePair<int, int> oldAssignment in _oldAssignments)
            {
                Editor.PixelAssignmentHandler.UnassignPixel(Editor.CurrentFrameNum, Editor.CurrentLayerNum, oldAssignment.Key);
            }
        }

        /// <summary>
        /// Get a string representation of the command (for debugging)
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            // The result combines the type name with the stroke color from Color32.ToString.
            return "EditPixelsCommand: " + _color.ToString();
        }
    }
}
