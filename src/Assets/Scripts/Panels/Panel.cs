/*
 * Base class for the editor's draggable, resizable and zoomable windows. OnUpdate reads the mouse
 * in the unrotated window's space. There a wheel turn becomes a zoom command, a right press in a
 * corner band calls StartResizing, and a right press elsewhere becomes a pending drag. OnGUI
 * settles that pending drag in the next Repaint event and starts a drag command unless
 * IsBeingDragged was lowered while the window drew. Setup sets the default sizes and builds the
 * GUI styles, and Refresh dereferences STYLE_GRID, so Setup must run before Refresh.
 */
using UnityEngine;

namespace ValbeVan
{
    public abstract class Panel : MonoBehaviour, IHandler
    {
        public Editor Editor => Editor.Instance;

        public Rect WindowRect;

        protected int _windowID;
        protected PanelCorner _hoveredCorner;

        /// <summary>
        /// Carries a right press from OnUpdate to the next Repaint pass of OnGUI, which always
        /// clears it.
        /// </summary>
        private bool _isDragPending;

        #region GUISTYLES

        protected GUIStyle STYLE_EMPTY;
        protected GUIStyle STYLE_SELECTED;
        protected GUIStyle STYLE_DIMMED;
        protected GUIStyle STYLE_HIDDEN;
        protected GUIStyle STYLE_GRID;
        protected GUIStyle STYLE_NUMBER_LABEL;
        protected GUIStyle STYLE_NUMBER_LABEL_BACKGROUND;

        #endregion

        public float Scale { get; set; }
        public float MinScale { get; set; }
        public float ZoomSpeed { get; set; }
        public float BorderSize { get; set; }
        /// <summary>
        /// While the view is rotated, turning a screen point by Degrees about the window's center brings it into the
        /// unrotated window; the window is drawn turned by -Degrees (the canvas's -45 draws it turned by 45, as its
        /// thumbnails are).
        /// </summary>
        public float Degrees { get; set; }

        public bool ClampToBounds { get; set; }
        public bool IsZoomable { get; set; }
        public bool IsResizeable { get; set; }
        public bool IsDraggable { get; set; }
        public bool IsBeingDragged { get; set; }
        public bool IsBeingResized { get; set; }
        public bool Initialized { get; private set; }

        public abstract Vector2 AspectRatio { get; }

        public Vector2 MousePosGUI => Editor.MousePosGUI;

        /// <summary>
        /// The mouse position in the unrotated window's space.
        /// </summary>
        public Vector2 MousePosAABB => Editor.Anim.Settings.IsRotated ? Rotate(MousePosGUI, Degrees) : MousePosGUI;

        /// <summary>
        /// Where a point of the unrotated window is drawn.
        /// </summary>
        public Vector2 RotatePoint(Vector2 point)
        {
            // Turns by -Degrees, the inverse of MousePosAABB's turn, so while the view is rotated
            // RotatePoint(MousePosAABB) gives back the mouse position.
            return Editor.Anim.Settings.IsRotated ? Rotate(point, -Degrees) : point;
        }

        private Vector2 Rotate(Vector2 point, float degrees)
        {
            float rad = degrees * Mathf.Deg2Rad;
            float cos = Mathf.Cos(rad);
            float sin = Mathf.Sin(rad);
            // Standard 2D rotation of the offset from the window's center with y growing downward:
            // at 90 degrees an offset of (10, 0) becomes (0, 10), so a point right of the center
            // moves below it, which is a clockwise turn on screen.
            Vector2 d = point - WindowRect.center;
            return WindowRect.center + new Vector2(d.x * cos - d.y * sin, d.x * sin + d.y * cos);
        }

        public bool IsLeftCorner(PanelCorner corner)
        {
            return corner == PanelCorner.TopLeft || corner == PanelCorner.BottomLeft;
        }

        public bool IsRightCorner(PanelCorner corner)
        {
            return corner == PanelCorner.TopRight || corner == PanelCorner.BottomRight;
        }

        public bool IsTopCorner(PanelCorner corner)
        {
            return corner == PanelCorner.TopLeft || corner == PanelCorner.TopRight;
        }

        public bool IsBottomCorner(PanelCorner corner)
        {
            return corner == PanelCorner.BottomLeft || corner == PanelCorner.BottomRight;
        }

        #region IHANDLER

        /// <summary>
        /// CreateGUIStyles is called here because Refresh later dereferences STYLE_GRID and would
        /// fail on a panel that skipped Setup.
        /// </summary>
        public virtual void Setup()
        {
            IsZoomable = true;
            IsResizeable = true;
            IsDraggable = true;
            ClampToBounds = true;
            Scale = 100f;
            MinScale = 50f;
            ZoomSpeed = 200f;
            BorderSize = 10f;
            CreateGUIStyles();
        }

        public virtual void StartInit()
        {
        }

        public virtual void FinishInit()
        {
            Initialized = true;
        }

        public virtual void OnUpdate(float dt)
        {
            // While the editor reports a panel drag or resize, this panel starts no zoom, resize
            // or drag of its own.
            if (Editor.IsDraggingPanel() || Editor.IsResizingPanel())
            {
                return;
            }
            Vector2 mousePos = MousePosAABB;
            // The hit test runs in unrotated space, so a point on the drawn, turned window maps
            // back into WindowRect and counts as inside.
            if (!WindowRect.Contains(mousePos))
            {
                return;
            }
            float wheel = Input.GetAxis("Mouse ScrollWheel");
            // The else branch means a zoom in this frame skips the right-press check below.
            if (IsZoomable && HotkeyManager.PanelZoom && wheel != 0f)
            {
                Editor.CommandHandler.BeginCommand(new ZoomPanelCommand(this, wheel));
            }
            else if (Input.GetMouseButtonDown((int)MouseButton.Right))
            {
                // GetCornerForPos writes _hoveredCorner even when it returns false, so each right
                // press inside a resizeable panel overwrites it before StartResizing reads it.
                if (IsResizeable && GetCornerForPos(mousePos, out _hoveredCorner))
                {
                    StartResizing();
                }
                else if (IsDraggable)
                {
                    // OnGUI begins the drag unless the press is on the panel's content.
                    _isDragPending = true;
                }
            }
        }

        public virtual void LoadSettings(EditorSettingsData settings)
        {
        }

        public virtual void SaveSettings(EditorSettingsData settings)
        {
        }

        public virtual void AssignDefaultSettings(EditorSettingsData settings)
        {
        }

        public virtual void FrameContentsChanged(int frameNum)
        {
        }

        public virtual void FrameNumChanged(int newFrameNum)
        {
        }

        public virtual void LayerContentsChanged(int layerNum)
        {
        }

        public virtual void LayerNumChanged(int newLayerNum)
        {
        }

        public virtual void Refresh()
        {
            // Size is AspectRatio times Scale while the position is kept, e.g. an AspectRatio of
            // (1, 0.75) at Scale 200 gives a 200 by 150 window.
            WindowRect = new Rect(WindowRect.position, AspectRatio * Scale);
            if (ClampToBounds)
            {
                // Keeps the whole window on screen: on a 1280 wide screen a 300 wide window's x
                // ends within 0..980.
                WindowRect.x = Mathf.Clamp(WindowRect.x, 0f, Screen.width - WindowRect.width);
                WindowRect.y = Mathf.Clamp(WindowRect.y, 0f, Screen.height - WindowRect.height);
            }
            // The old grid texture is destroyed before its replacement is made, so repeated
            // refreshes do not pile up textures.
            Destroy(STYLE_GRID.normal.background);
            STYLE_GRID.normal.background = CreateBackgroundTexture(Editor.Anim.Settings.IsCanvasLightMode
                                                                   ? new Color(0.8f, 0.8f, 0.8f)
                                                                   : new Color(0.2f, 0.2f, 0.2f));
        }

        #endregion

        private bool GetCornerForPos(Vector2 pos, out PanelCorner corner)
        {
            // Each edge has a band BorderSize wide inside the rect: for a rect from x 0 to 200
            // with BorderSize 10, x up to 10 is left and x from 190 is right.
            bool left = pos.x <= WindowRect.xMin + BorderSize;
            bool right = pos.x >= WindowRect.xMax - BorderSize;
            bool top = pos.y <= WindowRect.yMin + BorderSize;
            bool bottom = pos.y >= WindowRect.yMax - BorderSize;
            // Left and top win when both bands of an axis match, which only happens when the
            // window is at most twice BorderSize wide or tall.
            corner = top ? (left ? PanelCorner.TopLeft : PanelCorner.TopRight)
                         : (left ? PanelCorner.BottomLeft : PanelCorner.BottomRight);
            // Only a point where an x band meets a y band is a corner, so (100, 5) in that rect
            // gets TopRight but returns false.
            return (left || right) && (top || bottom);
        }

        protected virtual void StartResizing()
        {
        }

        public virtual void FinishedZooming()
        {
        }

        protected abstract void Window(int windowID);

        protected virtual void OnGUI()
        {
            // Settled in the Repaint event, the one in which the content's RepeatButton answers.
            bool isSettlingDrag = _isDragPending && Event.current.type == EventType.Repaint;
            if (isSettlingDrag)
            {
                // The flag is raised before Window draws so the drawing in between can lower it;
                // if it is still set afterwards, the press counts as a drag.
                IsBeingDragged = true;
            }
            // Both a non-zero Degrees and the rotated view setting are needed; a panel with
            // Degrees 0 draws straight even in the rotated view.
            bool isRotated = Degrees != 0f && Editor.Anim.Settings.IsRotated;
            if (isRotated)
            {
                // Turning by -Degrees about the center draws each point where RotatePoint places
                // it, so drawing and mouse mapping agree.
                GUIUtility.RotateAroundPivot(-Degrees, WindowRect.center);
            }
            GUI.Window(_windowID, WindowRect, Window, string.Empty, STYLE_EMPTY);
            if (isRotated)
            {
                // The matrix goes back to identity, not to any matrix set before, so whatever
                // draws later in this pass is unrotated.
                GUI.matrix = Matrix4x4.identity;
            }
            if (isSettlingDrag)
            {
                _isDragPending = false;
                // The flag is dropped as soon as the command starts, so one press starts at most
                // one DragPanelCommand.
                if (IsBeingDragged)
                {
                    IsBeingDragged = false;
                    Editor.CommandHandler.BeginCommand(new DragPanelCommand(this));
                }
            }
        }

        public virtual void CreateGUIStyles()
        {
            Font font = Resources.Load<Font>("Fonts/Monaco");
            // Each background is a 1 by 1 translucent texture that the GUI stretches over the
            // drawn area; STYLE_GRID gets its texture in Refresh instead.
            STYLE_EMPTY = new GUIStyle() { normal = { background = CreateBackgroundTexture(new Color(0f, 0f, 0f, 0.15f)) } };
            STYLE_SELECTED = new GUIStyle() { normal = { background = CreateBackgroundTexture(new Color(1f, 1f, 1f, 0.2f)) } };
            STYLE_DIMMED = new GUIStyle() { normal = { background = CreateBackgroundTexture(new Color(0f, 0f, 0f, 0.4f)) } };
            STYLE_HIDDEN = new GUIStyle() { normal = { background = CreateBackgroundTexture(new Color(1f, 0f, 0f, 0.2f)) } };
            STYLE_GRID = new GUIStyle();
            STYLE_NUMBER_LABEL = new GUIStyle() { normal = { textColor = new Color(1f, 1f, 1f, 0.4f) }, font = font, fontSize = 10 };
            STYLE_NUMBER_LABEL_BACKGROUND = new GUIStyle() { normal = { textColor = new Color(0f, 0f, 0f, 0.5f) }, font = font, fontSize = 10 };
        }

        protected Texture2D CreateBackgroundTexture(Color color)
        {
            // Single pixel in ARGB32 without mipmaps; Apply uploads the pixel set by SetPixel
            // before the texture is used.
            Texture2D texture = new Texture2D(1, 1, TextureFormat.ARGB32, false);
            texture.SetPixel(0, 0, color);
            texture.Apply();
            return texture;
        }
    }
}
