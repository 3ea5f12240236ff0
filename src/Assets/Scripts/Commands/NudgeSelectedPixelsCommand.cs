using System.Collections.Generic;
using UnityEngine;
using System.Linq;
using System;

namespace ValbeVan
{
  /// <summary>
  /// Undoable move of the selected pixels on the current layer, including every mirrored copy of
  /// the selection. Each nudge redraws from the snapshot taken in the constructor, so the layer is
  /// never moved relative to an already-moved state.
  /// </summary>
  public class NudgeSelectedPixelsCommand : Command
  {
    /// <summary>
    /// These are the selection rects to be used.
    /// </summary>
    readonly List<MoveRectData> _rectDatas = new List<MoveRectData>();

    /// <summary>
    /// These are the selection rects from the current layer when this command began.
    /// </summary>
    readonly List<IntRect> _oldSelectionRects;

    /// <summary>
    /// These are the selection rects from the current layer when this command ended.
    /// </summary>
    List<IntRect> _newSelectionRects;

    /// <summary>
    /// This is what the current layer's pixels were when this command started.
    /// </summary>
    readonly Color32[] _oldPixels;

    /// <summary>
    /// This is what the current layer's pixel assignments were when this command started.
    /// </summary>
    readonly Dictionary<int, PixelAssignmentData> _oldPixelAssignments;

    /// <summary>
    /// This is what the current layer's pixels are when this command ends.
    /// </summary>
    Color32[] _newPixels;

    /// <summary>
    /// This is what the current layer's pixel assignments were when this command ended.
    /// </summary>
    Dictionary<int, PixelAssignmentData> _newPixelAssignments;

    /// <summary>
    /// The direction to move in.
    /// </summary>
    IntVector2 _direction;

    /// <summary>
    /// Whether or not this nudge command is continuous, and must be stopped manually.
    /// </summary>
    bool _continuous;

    /// <summary>
    /// The total distance the pixels have been moved.
    /// </summary>
    IntVector2 _totalMoveAmount;

    public NudgeSelectedPixelsCommand(IntVector2 direction, bool continuous)
    {
      _direction = direction;
      _continuous = continuous;

      // Copy over the current layer's pixels and pixel assignments.
      _oldPixels = new Color32[Editor.Anim.Width*Editor.Anim.Height];
      // The snapshot holds Width*Height pixels, and CopyTo throws if the layer's pixel array is
      // longer than that.
      Editor.CurrentLayerData.Pixels.CopyTo(_oldPixels, 0);
      _oldPixelAssignments = new Dictionary<int, PixelAssignmentData>(Editor.CurrentLayerData.PixelAssignments);

      // Copy over the selection rects.
      _oldSelectionRects = new List<IntRect>();
      _oldSelectionRects.AddRange(Editor.SelectionHandler.SelectionRects);

      CommandType = CommandType.NudgeSelectedPixels;
    }

    public CanvasPanel CanvasPanel
    {
      get { return Editor.CanvasPanel; }
    }

    public SelectionHandler SelectionHandler
    {
      get { return Editor.SelectionHandler; }
    }

    public List<IntRect> SelectionRects
    {
      get { return Editor.SelectionHandler.SelectionRects; }
    }

    public override void Begin()
    {
      foreach (IntRect r in SelectionRects)
      {
        // First copy over the rect and drag rect.
        _rectDatas.Add(new MoveRectData((p) => new IntVector2(p.x, p.y), r));

        // Read once per rect and captured by the lambdas below, so a later change to rotation
        // mirroring does not affect this command.
        bool rot = Editor.MenuPanel.RotationMirroring;
        // X, Y, and X-Y for both mirroring.
        if (Editor.MirroringHandler.MirrorX)
        {
          foreach (IntRect mr in Editor.MirroringHandler.GetHorizontallyMirroredIntRect(r))
          {
            // Each moveFunc turns the total move into this copy's own move. A total of (0,1) moves
            // a horizontal mirror by (0,1), or by (0,-1) under rotation mirroring.
            _rectDatas.Add(new MoveRectData((p) => rot ? new IntVector2(-p.x, -p.y) : new IntVector2(-p.x, p.y), mr));
          }
        }
        if (Editor.MirroringHandler.MirrorY)
        {
          foreach (IntRect mr in Editor.MirroringHandler.GetVerticallyMirroredIntRect(r))
          {
            _rectDatas.Add(new MoveRectData((p) => rot ? new IntVector2(-p.x, -p.y) : new IntVector2(p.x, -p.y), mr));
          }
        }
        if (Editor.MirroringHandler.MirrorX && Editor.MirroringHandler.MirrorY)
        {
          foreach (IntRect mr in Editor.MirroringHandler.GetBothMirroredIntRect(r))
          {
            _rectDatas.Add(new MoveRectData((p) => new IntVector2(-p.x, -p.y), mr));
          }
        }

        // X, Y, and X-Y for diamond mirroring.
        if (Editor.MirroringHandler.MirrorDiamondX)
        {
          foreach (IntRect mr in Editor.MirroringHandler.GetHorizontallyMirroredIntRectDiamond(r))
          {
            // Diagonal mirrors swap the axes. Without rotation mirroring, a total of (1,0) moves
            // this copy by (0,-1).
            _rectDatas.Add(new MoveRectData((p) => rot ? new IntVector2(-p.x, -p.y) : new IntVector2(-p.y, -p.x), mr));
          }
        }
        if (Editor.MirroringHandler.MirrorDiamondY)
        {
          foreach (IntRect mr in Editor.MirroringHandler.GetVerticallyMirroredIntRectDiamond(r))
          {
            _rectDatas.Add(new MoveRectData((p) => rot ? new IntVector2(-p.x, -p.y) : new IntVector2(p.y, p.x), mr));
          }
        }
        if (Editor.MirroringHandler.MirrorDiamondX && Editor.MirroringHandler.MirrorDiamondY)
        {
          foreach (IntRect mr in Editor.MirroringHandler.GetBothMirroredIntRectDiamond(r))
          {
            // Under rotation mirroring this copy gets no rect data, so its pixels are neither
            // cleared nor moved.
            if (rot)
            {
              continue;
            }
            _rectDatas.Add(new MoveRectData((p) => new IntVector2(-p.x, -p.y), mr));
          }
        }

        // Rotated copies for all mirroring.
        if (Editor.MirroringHandler.AllMirror)
        {
          foreach (IntRect mr in Editor.MirroringHandler.GetAllMirroredIntRect1(r))
          {
            if (rot)
            {
              continue;
            }
            // Quarter-turn copy: a total of (1,0) moves it by (0,1).
            _rectDatas.Add(new MoveRectData((p) => new IntVector2(-p.y, p.x), mr));
          }
          foreach (IntRect mr in Editor.MirroringHandler.GetAllMirroredIntRect2(r))
          {
            if (rot)
            {
              continue;
            }
            _rectDatas.Add(new MoveRectData((p) => new IntVector2(p.y, -p.x), mr));
          }
        }
      }

      // The first step is applied on Begin, and a one-shot nudge is committed in the same call.
      Nudge(_direction);

      // If it's not continuous, just finish immediately.
      if (!_continuous)
      {
        Finish();
      }
    }

    public override void Update(float dt)
    {
      // While continuous, Update only watches for the stop key. If the nudges added up to zero,
      // for example right then left, Cancel restores the layer and deselects instead of committing
      // a no-op.
      if (HotkeyManager.NudgePixelsContinuousStop)
      {
        // If the total moved distance is zero, just cancel.
        if (_totalMoveAmount.Equals(IntVector2.Zero))
        {
          Cancel();
        }
        else
        {
          Finish();
        }
        return;
      }
    }

    public void Nudge(IntVector2 direction)
    {
      // The running total, not the step, is applied to the snapshot. Two nudges of (1,0) leave the
      // pixels 2 to the right of where they started.
      _totalMoveAmount += direction;

      // First, copy back over all the old pixels.
      for (int i = 0; i < Editor.CurrentLayerData.Pixels.Length; i++)
      {
        Editor.CurrentLayerData.Pixels[i] = _oldPixels[i];
      }

      // Clear the pixel assignments, and reassign the old ones.
      Editor.CurrentLayerData.PixelAssignments.Clear();
      foreach (KeyValuePair<int, PixelAssignmentData> kvp in _oldPixelAssignments)
      {
        Editor.PixelAssignmentHandler.AssignPixel(Editor.CurrentFrameNum, Editor.CurrentLayerNum, kvp.Key, kvp.Value.pixelDataIndex);
      }

      // Secondly, clear out all the selection rects.
      foreach (MoveRectData rd in _rectDatas)
      {
        // All rects are cleared before any pixel is written back, so clearing one rect cannot
        // erase pixels another rect has already moved into it.
        IntRect r = rd.rect;
        for (int x = 0; x < r.width; x++)
        {
          for (int y = 0; y < r.height; y++)
          {
            IntVector2 canvasPixelPos = GetCanvasPixelPosForSelectionRectPixelPos(x, y, r);
            if (CanvasPanel.IsPixelPosInBounds(canvasPixelPos))
            {
              int canvasPixelIndex = CanvasPanel.GetGridIndexForPixelPos(canvasPixelPos);
              Editor.CurrentLayerData.Pixels[canvasPixelIndex] = Color.clear;
              Editor.PixelAssignmentHandler.UnassignPixel(Editor.CurrentFrameNum, Editor.CurrentLayerNum, canvasPixelIndex);
            }
          }
        }
      }

      // Thirdly, move everything in the selection rects.
      foreach (MoveRectData rd in _rectDatas)
      {
        IntRect r = rd.rect;
        for (int x = 0; x < r.width; x++)
        {
          for (int y = 0; y < r.height; y++)
          {
            IntVector2 canvasPixelPos = GetCanvasPixelPosForSelectionRectPixelPos(x, y, r);
            if (CanvasPanel.IsPixelPosInBounds(canvasPixelPos))
            {
              int canvasPixelIndex = CanvasPanel.GetGridIndexForPixelPos(canvasPixelPos);
              // Reads from the snapshot because the layer was just cleared here. Transparent
              // pixels are skipped so they don't overwrite whatever is at the destination.
              if (_oldPixels[canvasPixelIndex].a > 0)
              {
                // Get the new grid index.
                IntVector2 moveDelta = rd.moveFunc(_totalMoveAmount);
                IntRect newRect = new IntRect(r.xMin + moveDelta.x, r.yMin + moveDelta.y, r.width, r.height);
                IntVector2 newCanvasPixelPos = GetCanvasPixelPosForSelectionRectPixelPos(x, y, newRect);

                // Pixels pushed off the canvas are dropped from the layer. Nudging back brings
                // them back, because the source is always the snapshot.
                if (CanvasPanel.IsPixelPosInBounds(newCanvasPixelPos))
                {
                  int newCanvasPixelIndex = CanvasPanel.GetGridIndexForPixelPos(newCanvasPixelPos);
                  Editor.CurrentLayerData.Pixels[newCanvasPixelIndex] = _oldPixels[canvasPixelIndex];
                  if (_oldPixelAssignments.ContainsKey(canvasPixelIndex))
                  {
                    Editor.PixelAssignmentHandler.AssignPixel(Editor.CurrentFrameNum, Editor.CurrentLayerNum, newCanvasPixelIndex, _oldPixelAssignments[canvasPixelIndex].pixelDataIndex);
                  }
                }
              }
            }
          }
        }
      }

      // Fourth and finally, go through the old rects and shift them.
      List<IntRect> newRects = new List<IntRect>();
      // Only the original selection rects follow the move, because mirrored rects are not part of
      // the selection. These rects may extend past the canvas until Finish clamps them.
      foreach (IntRect rect in _oldSelectionRects)
      {
        newRects.Add(rect + _totalMoveAmount);
      }
      SelectionHandler.SelectionRects = newRects;

      Editor.CurrentLayerContentsChanged = true;
      Editor.CurrentFrameContentsChanged = true;
    }

    /// <summary>
    /// Finishes this command, pushing it to the undo stack.
    /// </summary>
    public override void Finish()
    {
      // Save the current layer's pixels and pixel assignments.
      _newPixels = new Color32[Editor.Anim.Width * Editor.Anim.Height];
      Editor.CurrentLayerData.Pixels.CopyTo(_newPixels, 0);
      _newPixelAssignments = new Dictionary<int, PixelAssignmentData>(Editor.CurrentLayerData.PixelAssignments);

      // Save the rects to be used for undo and redo.
      List<IntRect> rects = new List<IntRect>();
      // Rects lying entirely off the canvas are dropped. The rest are clamped to the canvas edges
      // before being stored for redo.
      IntRect canvasRect = new IntRect(IntVector2.Zero, new IntVector2(Editor.Anim.Width, Editor.Anim.Height));
      foreach (IntRect rect in SelectionRects)
      {
        if (rect.Overlaps(canvasRect))
        {
          int minx = Mathf.Max(rect.xMin, 0);
          int miny = Mathf.Max(rect.yMin, 0);
          int maxx = Mathf.Min(rect.xMax, Editor.Anim.Width - 1);
          int maxy = Mathf.Min(rect.yMax, Editor.Anim.Height - 1);

          rects.Add(new IntRect(minx, miny, maxx - minx + 1, maxy - miny + 1));
        }
      }
      SelectionHandler.SelectionRects = rects;
      _newSelectionRects = new List<IntRect>(rects);

      // Call the base to push this command to the stack.
      base.Finish();
    }

    public override void Undo()
    {
      // Stored lists and dictionaries are copied on the way out, so later edits to the live
      // selection or assignments can't change what undo and redo restore.
      _oldPixels.CopyTo(Editor.CurrentLayerData.Pixels, 0);
      SelectionHandler.SelectionRects = new List<IntRect>(_oldSelectionRects);
      Editor.CurrentLayerData.PixelAssignments = new Dictionary<int, PixelAssignmentData>(_oldPixelAssignments);

      Editor.CurrentLayerContentsChanged = true;
      Editor.CurrentFrameContentsChanged = true;
    }

    public override void Redo()
    {
      _newPixels.CopyTo(Editor.CurrentLayerData.Pixels, 0);
      SelectionHandler.SelectionRects = new List<IntRect>(_newSelectionRects);
      Editor.CurrentLayerData.PixelAssignments = new Dictionary<int, PixelAssignmentData>(_newPixelAssignments);

      Editor.CurrentLayerContentsChanged = true;
      Editor.CurrentFrameContentsChanged = true;
    }

    public override void Cancel()
    {
      // Undo restores the pre-nudge pixels and selection first. The deselect command begins only
      // after this command has been cancelled.
      Undo();
      base.Cancel();

      // Deselect all pixels to destroy the selection rects.
      Editor.CommandHandler.BeginCommand(new DeselectAllPixelsCommand());
    }

    IntVector2 GetCanvasPixelPosForSelectionRectPixelPos(int x, int y, IntRect rect)
    {
      // Converts rect-local (x, y) to a canvas position: (1,2) in a rect at (10,5) is (11,7).
      return rect.XMinYMin + new IntVector2(x, y);
    }

    public override string ToString()
    {
      return "NudgeSelectedPixelsCommand";
    }
  }
}
