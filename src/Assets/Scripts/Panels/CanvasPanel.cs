/*
 * Shows the current frame's layers as an editable pixel canvas and turns mouse and keyboard input
 * into editor commands. Refresh builds one point-filtered texture per layer from the current
 * frame, and Window draws those textures over the grid area, followed by the grid lines, mirror
 * lines and selection outlines. OnUpdate reads input each frame and hands it to the command
 * handler, which does the actual edits. Pixel coordinates place row 0 at the bottom of the canvas,
 * so screen-to-pixel conversions flip y. The same y-up layout is used as a flat index (y * Width +
 * x) into a layer's pixel array. PixelSize is cached and must be refreshed whenever the grid area
 * or canvas size changes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace ValbeVan
{
  public class CanvasPanel : Panel
  {
    public const int MIN_WIDTH = 3;
    public const int MIN_HEIGHT = 3;
    public const int MAX_WIDTH = 512;
    public const int MAX_HEIGHT = 512;

    /// <summary>
    /// Holds one style per layer index, in layer order, and each style's background texture holds
    /// that layer's pixels for the current frame. Hidden layers still get an entry, with no
    /// background, so that list indices always match layer numbers.
    /// </summary>
    private readonly List<GUIStyle> _layerStyles = new List<GUIStyle>();

    public MenuPanel MenuPanel
    {
      get { return Editor.MenuPanel; }
    }

    public SelectionHandler SelectionHandler
    {
      get { return Editor.SelectionHandler; }
    }

    public AnimData Anim
    {
      get { return Editor.Anim; }
    }

    /// <summary>
    /// This rectangle is local to the window: it is the window inset by BorderSize on every side,
    /// with its origin at (BorderSize, BorderSize).
    /// </summary>
    public Rect GridRect
    {
      get { return new Rect(BorderSize, BorderSize, WindowRect.width - BorderSize * 2f, WindowRect.height - BorderSize * 2f); }
    }

    /// <summary>
    /// Holds the on-screen size of one canvas pixel, cached from GridRect and the canvas size. It
    /// goes stale after a zoom, resize or canvas change until RefreshPixelSize runs. For example, a
    /// 320x320 grid area showing a 16x16 canvas gives 20x20.
    /// </summary>
    public Vector2 PixelSize
    {
      get; private set;
    }

    public void RefreshPixelSize()
    {
      PixelSize = new Vector2(GridRect.width / Anim.Width, GridRect.height / Anim.Height);
    }

    public override void FinishedZooming()
    {
      RefreshPixelSize();
    }

    public bool ShowGridNormal
    {
      get;
      set;
    }

    public bool ShowGridAssignment
    {
      get;
      set;
    }

    public bool LightBackgroundMode
    {
      get;
      set;
    }

    public override void Setup()
    {
      base.Setup();
      ZoomSpeed = 300f;
      MinScale = 100;
      BorderSize = 12;
      ClampToBounds = false;
      Degrees = -45;
      _windowID = 8;
    }

    public override void StartInit()
    {
      base.StartInit();
    }

    public override void FinishInit()
    {
      base.FinishInit();
      // PixelSize depends on the window size that base initialisation sets up, so it is computed
      // after that.
      RefreshPixelSize();
    }

    protected override void Window(int windowID)
    {
      if (!Initialized)
      {
        return;
      }
      // Drawing order sets the layering: the hidden-layer tint goes first, then the click-catching
      // grid button, then the layers from index 0 upward, so higher layers cover lower ones, and
      // the HP weight overlay goes on top.
      GUI.BeginGroup(new Rect(Vector2.zero, WindowRect.size));
      {
        if (Editor.LayerPanel.IsLayerHidden(Editor.CurrentLayerNum))
        {
          GUI.Box(new Rect(Vector2.zero, WindowRect.size), string.Empty, STYLE_HIDDEN);
        }
        // While the button is pressed over the grid it clears IsBeingDragged, so a press on the
        // canvas edits pixels instead of moving the panel.
        if (GUI.RepeatButton(GridRect, string.Empty, STYLE_GRID))
        {
          IsBeingDragged = false;
        }
        foreach (GUIStyle style in _layerStyles)
        {
          GUI.Box(GridRect, string.Empty, style);
        }
        if (Editor.HpWeightHandler.IsHpWeightModeActive)
        {
          GUI.Box(GridRect, string.Empty, Editor.HpWeightHandler.WeightStyle);
        }
      }
      GUI.EndGroup();
      // These overlays are drawn after EndGroup, and each of them returns early unless the current
      // event is a repaint.
      if (ShouldShowGrid)
      {
        DrawGridLines();
      }
      DrawMirrorLines();
      DrawSelectionRects();
    }

    public override void OnUpdate(float dt)
    {
      base.OnUpdate(dt);
      // Input is ignored while any panel is being moved or resized, so a drag that passes over the
      // canvas paints nothing.
      if (Editor.IsDraggingPanel() || Editor.IsResizingPanel())
      {
        return;
      }
      HandleMouseInput();
      HandleKeyboardInput();
    }

    private void HandleMouseInput()
    {
      // No pixel edits are started in HP weight mode, on a hidden current layer, or while the file
      // browser is open.
      if (Editor.HpWeightHandler.IsHpWeightModeActive
        || Editor.LayerPanel.IsLayerHidden(Editor.CurrentLayerNum)
        || Editor.JsonHandler.IsBrowsingFiles)
      {
        return;
      }
      bool pixelAssignmentMode = Editor.PixelAssignmentHandler.IsAssignmentModeActive;
      // The eraser paints fully transparent pixels, and every other tool paints with the current
      // colour.
      Color32 color = MenuPanel.CurrentToolMode == ToolMode.Eraser
                      ? new Color32(0, 0, 0, 0)
                      : Editor.Anim.Settings.CurrentColor;
      int x;
      int y;
      // Inside the grid, (x, y) is a valid pixel, so the current pixel's colour can be read from
      // the flat array without a bounds check.
      if (GetPixelPosForMousePos(MousePosAABB, out x, out y))
      {
        IntVector2 pixelPos = new IntVector2(x, y);
        Color32 currentPixelColor = Editor.CurrentLayerData.Pixels[GetGridIndexForPixelPos(pixelPos)];
        // Left press: it is ignored while a paste is in progress.
        if (Input.GetMouseButtonDown((int)MouseButton.Left) && Editor.CommandHandler.CurrentCommandType != CommandType.PastePixels)
        {
          // With an active selection, pressing inside it, or pressing with the add or paint
          // modifier held, starts a move. Any other press deselects everything.
          if (Editor.SelectionHandler.IsSelectionActive && !pixelAssignmentMode)
          {
            if (Editor.SelectionHandler.DoesSelectionContainPos(pixelPos))
            {
              Editor.CommandHandler.BeginCommand(new MoveSelectedPixelsCommand(pixelPos));
            }
            else if (HotkeyManager.SelectAddModifier || HotkeyManager.SelectPaintModifier)
            {
              Editor.CommandHandler.BeginCommand(new MoveSelectedPixelsCommand(pixelPos));
            }
            else // !pos in sel rects
            {
              Editor.CommandHandler.BeginCommand(new DeselectAllPixelsCommand());
            }
          }
          // IsSelectionActive is read again here, after the deselect branch may have begun a
          // command. The Fill tool takes priority, then circle, rect and line modifiers, and
          // freehand editing is the fallback.
          if (!Editor.SelectionHandler.IsSelectionActive && !pixelAssignmentMode)
          {
            if (MenuPanel.CurrentToolMode == ToolMode.Fill)
            {
              Editor.CommandHandler.BeginCommand(new FillPixelsCommand(color, false));
            }
            else if (HotkeyManager.CircleModifier)
            {
              Editor.CommandHandler.BeginCommand(new DrawCircleCommand(color, false));
            }
            else if (HotkeyManager.RectModifier)
            {
              Editor.CommandHandler.BeginCommand(new DrawRectCommand(color, false));
            }
            else if (HotkeyManager.LineModifier)
            {
              Editor.CommandHandler.BeginCommand(new DrawLineCommand(color));
            }
            else
            {
              Editor.CommandHandler.BeginCommand(new EditPixelsCommand(color, MenuPanel.PixelPerfect));
            }
          }
        }
        else if (Input.GetMouseButtonDown((int)MouseButton.Right))
        {
          // Both flags are captured before any command begins, so they reflect the selection as it
          // was at the moment of the press.
          bool isCurrentSelectionEmpty = !Editor.SelectionHandler.IsSelectionActive;
          bool shouldFloodSelectionWhenRightClickIsPressed = !Editor.SelectionHandler.IsSelectionActive
                                                             && HotkeyManager.QuickFloodModifier;
          // Right press checks, in order: colour pick, flood select, circle, rect, deselect, and
          // finally a plain select. Only the first match starts a command. All but the first two
          // are blocked in pixel assignment mode.
          if (HotkeyManager.SelectColor)
          {
            Editor.CommandHandler.BeginCommand(new SelectColorCommand(currentPixelColor, HotkeyManager.DeselectModifier));
          }
          else if (HotkeyManager.FloodSelection)
          {
            // Flood selection is not started from a fully transparent pixel (alpha 0).
            if (currentPixelColor.a > 0) // not transparent
            {
              Editor.CommandHandler.BeginCommand(new FloodSelectionCommand(HotkeyManager.DeselectModifier));
            }
          }
          else if (HotkeyManager.CircleModifier && !pixelAssignmentMode)
          {
            Editor.CommandHandler.BeginCommand(new DrawCircleCommand(color, true));
          }
          else if (HotkeyManager.RectModifier && !pixelAssignmentMode)
          {
            Editor.CommandHandler.BeginCommand(new DrawRectCommand(color, true));
          }
          else if (HotkeyManager.DeselectModifier && !pixelAssignmentMode)
          {
            Editor.CommandHandler.BeginCommand(new DeselectPixelsCommand());
          }
          else if (!pixelAssignmentMode)
          {
            Editor.CommandHandler.BeginCommand(new SelectPixelsCommand(pixelPos, isCurrentSelectionEmpty, false, HotkeyManager.SelectAddModifier, shouldFloodSelectionWhenRightClickIsPressed, color));
          }
        }
      }
      else if (!pixelAssignmentMode)
      {
        if (Input.GetMouseButtonDown((int)MouseButton.Left))
        {
          if (HotkeyManager.CircleModifier)
          {
            Editor.CommandHandler.BeginCommand(new DrawCircleCommand(color, false));
          }
          else if (HotkeyManager.RectModifier)
          {
            Editor.CommandHandler.BeginCommand(new DrawRectCommand(color, false));
          }
          else if (Input.GetMouseButtonDown((int)MouseButton.Left) && HotkeyManager.LineModifier)
          {
            Editor.CommandHandler.BeginCommand(new DrawLineCommand(color));
          }
        }
        else if (Input.GetMouseButtonDown((int)MouseButton.Right))
        {
          if (HotkeyManager.CircleModifier)
          {
            Editor.CommandHandler.BeginCommand(new DrawCircleCommand(color, true));
          }
          else if (HotkeyManager.RectModifier)
          {
            Editor.CommandHandler.BeginCommand(new DrawRectCommand(color, true));
          }
        }
      }
    }

    private void HandleKeyboardInput()
    {
      // Keyboard commands only start when no command is in progress, which keeps a key press from
      // interrupting a drag-based command.
      if (Editor.JsonHandler.IsBrowsingFiles
        || Editor.CommandHandler.CurrentCommandType != CommandType.None)
      {
        return;
      }
      // The else-if chain starts at most one command per frame, and clear takes priority over the
      // others. Clear removes only the selected pixels when a selection exists, and otherwise
      // clears the whole current layer of the current frame.
      if (HotkeyManager.CanvasPanelClearPixels
          && !Editor.PixelAssignmentHandler.IsAssignmentModeActive
          && !Editor.HpWeightHandler.IsHpWeightModeActive)
      {
        if (SelectionHandler.IsSelectionActive)
        {
          Editor.CommandHandler.BeginCommand(new DeleteSelectedPixelsCommand());
        }
        else
        {
          Editor.CommandHandler.BeginCommand(new ClearLayerCommand(Editor.CurrentFrameNum, Editor.CurrentLayerNum));
        }
      }
      else if (!Editor.PixelAssignmentHandler.IsAssignmentModeActive && HotkeyManager.FillSelectedPixels)
      {
        Editor.CommandHandler.BeginCommand(new FillSelectedPixelsCommand(Editor.Anim.Settings.CurrentColor));
      }
      else if (HotkeyManager.HideSelectedPixelsStart)
      {
        Editor.CommandHandler.BeginCommand(new HideSelectedPixelsCommand());
      }
      else if (HotkeyManager.FlipPixelsHorizontalDiagonally)
      {
        Editor.CommandHandler.BeginCommand(new FlipLayerDiagonallyCommand(true));
      }
      else if (HotkeyManager.FlipPixelsVerticalDiagonally)
      {
        Editor.CommandHandler.BeginCommand(new FlipLayerDiagonallyCommand(false));
      }
      // The grid toggle is independent of the command chain and flips the flag for whichever mode
      // is active, as ShouldShowGrid does.
      if (HotkeyManager.ToggleGrid)
      {
        ShouldShowGrid = !ShouldShowGrid;
      }
    }

    public bool GetPixelPosForMousePos(Vector2 mousePosAABB, out int x, out int y)
    {
      // The mouse position is in the same space as WindowRect, so the inset rectangle is built
      // from WindowRect's position rather than from the window-local GridRect.
      Rect windowRectMinusBorder = new Rect(WindowRect.position + new Vector2(BorderSize, BorderSize),
                                            WindowRect.size - new Vector2(BorderSize, BorderSize) * 2);
      // Unity's Rect.Contains excludes the max edges, so a position inside the rectangle always
      // floors to 0..Width-1 and 0..Height-1.
      if (!windowRectMinusBorder.Contains(mousePosAABB))
      {
        x = -1;
        y = -1;
        return false;
      }
      Vector2 localMousePos = new Vector2(
        mousePosAABB.x - windowRectMinusBorder.x,
        mousePosAABB.y - windowRectMinusBorder.y
      );
      x = Mathf.FloorToInt(localMousePos.x / (windowRectMinusBorder.width / Editor.Anim.Width));
      // Screen y grows downward while pixel rows grow upward, so the row is flipped. Example:
      // Height 16 over a 320-unit grid gives 20-unit rows, and localY 5 floors to row 0, which
      // becomes y = 15, the top row.
      y = Editor.Anim.Height - 1 - Mathf.FloorToInt(localMousePos.y / (windowRectMinusBorder.height / Editor.Anim.Height));
      return true;
    }

    /// <summary>
    /// Out-of-grid positions still return false, with pixelPos set to (-1, -1).
    /// </summary>
    public bool GetPixelPosForMousePos(Vector2 mousePosAABB, out IntVector2 pixelPos)
    {
      int x;
      int y;
      bool ret = GetPixelPosForMousePos(mousePosAABB, out x, out y);
      pixelPos = new IntVector2(x, y);
      return ret;
    }

    public Vector2 GetGUIPosForPixelPos(IntVector2 pixelPos)
    {
      Vector2 pixelSize = PixelSize;
      // The base point is the centre of pixel (0, 0): half a cell right of the left border and
      // half a cell above the bottom border. Positive pixel y moves up the screen, so it is
      // subtracted. The result is then passed through RotatePoint.
      Vector2 pos = new Vector2(WindowRect.xMin + BorderSize + pixelSize.x / 2f,
                                WindowRect.yMin + (WindowRect.height - BorderSize) - pixelSize.y / 2f)
                    + new Vector2(pixelPos.x * pixelSize.x, -pixelPos.y * pixelSize.y);
      return RotatePoint(pos);
    }

    /// <summary>
    /// Uses the same mapping as GetPixelPosForMousePos without the containment check, so the result
    /// can fall outside the canvas. Example with 20-unit cells: localX -5 floors to x = -1, and a
    /// cursor just above the grid (localY -5) gives y = Height.
    /// </summary>
    public IntVector2 GetOutOfBoundsPixelPosForMousePos(Vector2 mousePosAABB)
    {
      Rect windowRectMinusBorder = new Rect(WindowRect.position + new Vector2(BorderSize, BorderSize),
        WindowRect.size - new Vector2(BorderSize, BorderSize) * 2);
      Vector2 localMousePos = new Vector2(
        mousePosAABB.x - windowRectMinusBorder.x,
        mousePosAABB.y - windowRectMinusBorder.y
      );
      int x = Mathf.FloorToInt(localMousePos.x / (windowRectMinusBorder.width / Editor.Anim.Width));
      int y = Editor.Anim.Height - 1 - Mathf.FloorToInt(localMousePos.y / (windowRectMinusBorder.height / Editor.Anim.Height));
      return new IntVector2(x, y);
    }

    public bool IsPixelPosInBounds(IntVector2 pixelPos)
    {
      return pixelPos.x >= 0 && pixelPos.x < Editor.Anim.Width && pixelPos.y >= 0 && pixelPos.y < Editor.Anim.Height;
    }

    /// <summary>
    /// Returns the pixels of a Bresenham line, both endpoints included. Because the endpoints may
    /// be swapped internally, the list can run from p1 to p0.
    /// </summary>
    public List<IntVector2> GetPointsOnLine(IntVector2 p0, IntVector2 p1)
    {
      return GetPointsOnLine(p0.x, p0.y, p1.x, p1.y);
    }

    public List<IntVector2> GetPointsOnLine(int x0, int y0, int x1, int y1)
    {
      List<IntVector2> coordinates = new List<IntVector2>();
      // A steep line swaps x and y so that the loop always steps along the longer axis, one pixel
      // per step. The swap is undone when each point is stored.
      bool steep = Mathf.Abs(y1 - y0) > Mathf.Abs(x1 - x0);
      if (steep)
      {
        Utils.Swap(ref x0, ref y0);
        Utils.Swap(ref x1, ref y1);
      }
      if (x0 > x1)
      {
        Utils.Swap(ref x0, ref x1);
        Utils.Swap(ref y0, ref y1);
      }
      int dx = (x1 - x0);
      int dy = Mathf.Abs(y1 - y0);
      // The error starts at half of dx so that y steps near the midpoint. Example (0,0)-(3,1): dx
      // 3, dy 1, error 1. The loop emits (0,0) and (1,0), error goes negative and y becomes 1,
      // then it emits (2,1) and (3,1): four points, which is max(|dx|,|dy|)+1.
      int error = dx / 2;
      int ystep = (y0 < y1) ? 1 : -1;
      int y = y0;
      for (int x = x0; x <= x1; x++)
      {
        coordinates.Add((steep ? new IntVector2(y, x) : new IntVector2(x, y)));
        error -= dy;
        if (error < 0)
        {
          y += ystep;
          error += dx;
        }
      }
      return coordinates;
    }

    /// <summary>
    /// Writes straight into the current layer's array with no bounds check. It also marks the layer
    /// and the frame as changed, and callers rely on those flags to trigger a texture refresh.
    /// </summary>
    public void SetCurrentPixel(int index, Color32 color)
    {
      Editor.CurrentLayerData.Pixels[index] = color;
      Editor.CurrentLayerContentsChanged = true;
      Editor.CurrentFrameContentsChanged = true;
    }

    /// <summary>
    /// Positions off the canvas are silently ignored, which lets shape commands pass points that
    /// fall outside it.
    /// </summary>
    public void SetCurrentPixel(IntVector2 pixelPos, Color32 color)
    {
      if (!IsPixelPosInBounds(pixelPos))
      {
        return;
      }
      SetCurrentPixel(GetGridIndexForPixelPos(pixelPos), color);
    }

    /// <summary>
    /// No bounds check: the position must lie on the canvas.
    /// </summary>
    public Color32 GetCurrentPixel(IntVector2 pixelPos)
    {
      return Editor.CurrentLayerData.Pixels[GetGridIndexForPixelPos(pixelPos)];
    }

    public Color32 GetCurrentPixel(int x, int y)
    {
      return Editor.CurrentLayerData.Pixels[GetGridIndexForPixelPos(x, y)];
    }

    public int GetGridIndexForPixelPos(IntVector2 pixelPos)
    {
      // Row-major with row 0 at the bottom, matching Texture2D.SetPixels32, whose array starts at
      // the bottom-left pixel. Example: width 16, (3, 2) gives 35.
      return pixelPos.y * Editor.Anim.Width + pixelPos.x;
    }

    public IntVector2 GetPixelPosForGridIndex(int index)
    {
      // This is the inverse of GetGridIndexForPixelPos. For example, width 16 and index 35 give
      // (3, 2). Flooring the float division equals integer division for non-negative indices.
      return new IntVector2(index % Editor.Anim.Width, Mathf.FloorToInt(index / (float)Editor.Anim.Width));
    }

    public int GetGridIndexForPixelPos(int x, int y)
    {
      return y * Editor.Anim.Width + x;
    }

    protected override void StartResizing()
    {
      // A canvas resize is carried out as an undoable command anchored at the corner being
      // dragged, rather than by resizing the panel directly.
      Editor.CommandHandler.BeginCommand(new ResizeCanvasCommand(_hoveredCorner));
    }

    public override void LoadSettings(EditorSettingsData settings)
    {
      // AspectRatio is a unit vector, so Scale equals the window's diagonal length. The largest
      // scale allowed is the one at which either side of the window would reach the matching
      // screen dimension.
      float maxScaleX = Screen.width / AspectRatio.x;
      float maxScaleY = Screen.height / AspectRatio.y;
      float maxScale = Mathf.Min(maxScaleX, maxScaleY);
      Scale = Mathf.Clamp(settings.PanelLayoutData.CanvasScale, MinScale, maxScale);
      WindowRect = new Rect(
        settings.PanelLayoutData.CanvasPosX, settings.PanelLayoutData.CanvasPosY,
        AspectRatio.x * Scale, AspectRatio.y * Scale
      );
      ShowGridNormal = settings.ShowGridNormal;
      ShowGridAssignment = settings.ShowGridAssignment;
    }

    public override void SaveSettings(EditorSettingsData settings)
    {
      settings.PanelLayoutData.CanvasPosX = WindowRect.x;
      settings.PanelLayoutData.CanvasPosY = WindowRect.y;
      settings.PanelLayoutData.CanvasScale = Scale;
      settings.ShowGridNormal = ShowGridNormal;
      settings.ShowGridAssignment = ShowGridAssignment;
    }

    public override void AssignDefaultSettings(EditorSettingsData settings)
    {
      // The default window has a diagonal of 700 and is centred on screen. Example: a square
      // canvas normalises to about (0.707, 0.707), giving a window about 495 wide.
      settings.PanelLayoutData.CanvasScale = 700;
      Vector2 normalizedAspectRatio = new Vector2(Anim.Width, Anim.Height).normalized;
      Vector2 windowSize = normalizedAspectRatio * settings.PanelLayoutData.CanvasScale;
      settings.PanelLayoutData.CanvasPosX = Screen.width / 2f - windowSize.x / 2f;
      settings.PanelLayoutData.CanvasPosY = Screen.height / 2f - windowSize.y / 2f;
    }

    public override Vector2 AspectRatio
    {
      // Normalised so that the window keeps the canvas's width-to-height ratio at any Scale.
      get { return new Vector2(Anim.Width, Anim.Height).normalized; }
    }

    public override void Refresh()
    {
      // The old textures are destroyed before the list is cleared, because dropping the styles
      // does not free their textures.
      foreach (GUIStyle oldStyle in _layerStyles) Destroy(oldStyle.normal.background);
      _layerStyles.Clear();
      for (int i = 0; i < Anim.NumLayers; i++)
      {
        GUIStyle style = new GUIStyle();
        if (!Editor.LayerPanel.IsLayerHidden(i))
        {
          // Point filtering keeps each canvas pixel a hard-edged block when scaled up, and
          // clamping stops edge pixels from bleeding across the border.
          Texture2D map = new Texture2D(Anim.Width, Anim.Height, TextureFormat.ARGB32, false)
          {
            filterMode = FilterMode.Point,
            wrapMode = TextureWrapMode.Clamp
          };
          map.SetPixels32(Editor.CurrentFrameData.Layers[i].Pixels);
          map.Apply();
          style.normal.background = map;
        }
        _layerStyles.Add(style);
      }
      // PixelSize is refreshed last, after the base refresh, so it uses the final window size.
      base.Refresh();
      RefreshPixelSize();
    }

    /// <summary>
    /// Reuploads a single layer of the current frame. The layer's texture must exist, which means
    /// the layer was visible at the last Refresh.
    /// </summary>
    public override void LayerContentsChanged(int layerNum)
    {
      Texture2D map = _layerStyles[layerNum].normal.background;
      map.SetPixels32(Editor.CurrentFrameData.Layers[layerNum].Pixels);
      map.Apply();
    }

    /// <summary>
    /// Reuses the existing textures and copies in the new frame's pixels for visible layers. Hidden
    /// layers have no texture to update.
    /// </summary>
    public override void FrameNumChanged(int newFrameNum)
    {
      for (int i = 0; i < Anim.NumLayers; i++)
      {
        if (!Editor.LayerPanel.IsLayerHidden(i))
        {
          Texture2D map = _layerStyles[i].normal.background;
          map.SetPixels32(Editor.CurrentFrameData.Layers[i].Pixels);
          map.Apply();
        }
      }
    }

    private void DrawMirrorLines()
    {
      if (Event.current.type != EventType.repaint)
      {
        return;
      }
      // With rotation mirroring on, the lines pulse between two pinks. Otherwise both colours are
      // the same, so the lines stay a steady blue.
      Color mirrorLineInactiveColor = (Editor.MenuPanel.RotationMirroring) ? new Color(1f, 0.2f, 0.5f, .5f) : new Color(0.2f, 0.2f, 0.5f, .5f);
      Color mirrorLineActiveColor = (Editor.MenuPanel.RotationMirroring) ? new Color(1f, 0.6f, 0.8f, .5f) : new Color(0.2f, 0.2f, 0.5f, .5f);
      // The sine of time is mapped from -1..1 into a 0..1 blend factor, with easing, giving a
      // pulse at 4 radians per second.
      float animTime = Utils.Map(Mathf.Sin(Time.time * 4), -1f, 1f, 0f, 1f, EasingType.SineEaseInOut);
      Color mirrorLineActiveOrInactiveColor = Color.Lerp(mirrorLineInactiveColor, mirrorLineActiveColor, animTime);
      // MirrorX draws a vertical line through the centre and MirrorY draws a horizontal one. The
      // diamond modes draw the two diagonals of the grid.
      if (Editor.MirroringHandler.MirrorX)
      {
        Vector2 x1 = new Vector2(GridRect.position.x + GridRect.width / 2f, GridRect.position.y),
          x2 = new Vector2(GridRect.position.x + GridRect.width / 2f, GridRect.position.y + GridRect.height);
        LineManager.Instance.DrawDebugLine(x1, x2, mirrorLineActiveOrInactiveColor, 1f);
      }
      if (Editor.MirroringHandler.MirrorY)
      {
        Vector2 y1 = new Vector2(GridRect.position.x, GridRect.position.y + GridRect.height / 2f),
          y2 = new Vector2(GridRect.position.x + GridRect.width, GridRect.position.y + GridRect.height / 2f);
        LineManager.Instance.DrawDebugLine(y1, y2, mirrorLineActiveOrInactiveColor, 1f);
      }
      if (Editor.MirroringHandler.MirrorDiamondX)
      {
        Vector2 dx1 = new Vector2(GridRect.position.x, GridRect.position.y),
          dx2 = new Vector2(GridRect.position.x + GridRect.width, GridRect.position.y + GridRect.height);
        LineManager.Instance.DrawDebugLine(dx1, dx2, mirrorLineActiveOrInactiveColor, 1f);
      }
      if (Editor.MirroringHandler.MirrorDiamondY)
      {
        Vector2 dy1 = new Vector2(GridRect.position.x, GridRect.position.y + GridRect.height),
          dy2 = new Vector2(GridRect.position.x + GridRect.width, GridRect.position.y);
        LineManager.Instance.DrawDebugLine(dy1, dy2, mirrorLineActiveOrInactiveColor, 1f);
      }
      // All queued lines are flushed in one render call.
      LineManager.Instance.RenderLines();
    }

    private void DrawSelectionRects()
    {
      if (Event.current.type != EventType.repaint)
      {
        return;
      }
      if (!SelectionHandler.IsSelectionActive)
      {
        return;
      }
      foreach (IntRect selectionRect in SelectionHandler.SelectionRects)
      {
        Vector2 pixelSize = PixelSize;
        // The rectangle starts at the selection's bottom edge and has a negative height, so it
        // extends upward on screen. Example: Height 16, 20-unit pixels, yMin 2 and height 3 give y
        // = 280 and height -60, which covers screen 220..280, rows 2 to 4.
        Rect pxRect = new Rect(GridRect.position.x + selectionRect.xMin * pixelSize.x, GridRect.position.y + (Editor.Anim.Height - selectionRect.yMin) * pixelSize.y, selectionRect.width * pixelSize.x, -selectionRect.height * pixelSize.y);
        // diff colors
        Color antsColorMin = new Color(0f, 0f, 0f, 0.66f);
        Color antsColorMax = new Color(1f, 1f, 1f, 0.66f);
        // anim times
        float animSpeed = 8;
        float animTime = Utils.Map(Mathf.Sin(Time.time * animSpeed), -1f, 1f, 0f, 1f, EasingType.CubicEaseInOut);
        // show or not
        bool isHiding = Editor.CommandHandler.CurrentCommandType == CommandType.HideSelectedPixels;
        if (!isHiding)
        {
          // The outline and fill pulse between black and white so that the selection shows up on
          // any colour. While pixels are being hidden, the outline is skipped and the fill fades
          // to 0.05 opacity.
          LineManager.Instance.DrawDebugRect(pxRect, Color.Lerp(antsColorMin, antsColorMax, animTime), 1f);
          LineManager.Instance.RenderLines();
        }
        // selection fill color
        float selectionRectOpacity = isHiding ? 0.05f : 0.2f;
        Color selectionFillColorMin = new Color(0f, 0f, 0f, selectionRectOpacity);
        Color selectionFillColorMax = new Color(1f, 1f, 1f, selectionRectOpacity);
        SpaceUsurper.QuadManager.Instance.DrawDebugRect(pxRect, Color.Lerp(selectionFillColorMin, selectionFillColorMax, animTime));
        SpaceUsurper.QuadManager.Instance.DrawQuads();
      }
    }

    public void DrawGridLines()
    {
      if (Event.current.type != EventType.repaint)
      {
        return;
      }
      Color gridLineColorMin = (Editor.PixelAssignmentHandler.IsAssignmentModeActive) ? new Color(0f, 0f, 0f, 0.25f) : new Color(0f, 0f, 0f, 0.2f);
      Color gridLineColorMax = (Editor.PixelAssignmentHandler.IsAssignmentModeActive) ? new Color(1f, 1f, 1f, 0.2f) : new Color(1f, 1f, 1f, 0.15f);
      // Only interior lines are drawn, from 1 to Width-1 and from 1 to Height-1, because the
      // grid's outer edges need no line. Each line is drawn dark and then light so that it shows
      // on both light and dark pixels.
      for (int i = 1; i < Editor.Anim.Width; i++)
      {
        Vector2 v1 = new Vector2(GridRect.position.x + PixelSize.x * i, GridRect.position.y);
        Vector2 v2 = new Vector2(GridRect.position.x + PixelSize.x * i, GridRect.position.y + GridRect.height);
        LineManager.Instance.DrawDebugLine(v1, v2, gridLineColorMin, 1f);
        LineManager.Instance.DrawDebugLine(v1, v2, gridLineColorMax, 1f);
      }
      for (int i = 1; i < Editor.Anim.Height; i++)
      {
        Vector2 v1 = new Vector2(GridRect.position.x, GridRect.position.y + PixelSize.y * i);
        Vector2 v2 = new Vector2(GridRect.position.x + GridRect.width, GridRect.position.y + PixelSize.y * i);
        LineManager.Instance.DrawDebugLine(v1, v2, gridLineColorMin, 1f);
        LineManager.Instance.DrawDebugLine(v1, v2, gridLineColorMax, 1f);
      }
      LineManager.Instance.RenderLines();
    }

    public bool ShouldShowGrid
    {
      get
      {
        // Pixel assignment mode and normal mode each keep their own grid setting, and this
        // property reads and writes the one for the active mode.
        return Editor.PixelAssignmentHandler.IsAssignmentModeActive ? ShowGridAssignment : ShowGridNormal;
      }
      set
      {
        if (Editor.PixelAssignmentHandler.IsAssignmentModeActive)
        {
          ShowGridAssignment = value;
        }
        else
        {
          ShowGridNormal = value;
        }
      }
    }
  }
}
