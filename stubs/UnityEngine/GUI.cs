// Stands in for Unity's immediate-mode GUI and GL (UnityEngine); not the real thing, it draws nothing.
// It keeps the group offsets, answers buttons clicked by name or text, and holds the typed text of the focused field.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public static class GUI
    {
        public delegate void WindowFunction(int id);

        static readonly Stack<Vector2> Offsets = new Stack<Vector2>();
        static string _nextControlName;
        static string _click;
        static string _pendingTyped;
        static string _typed;
        static string _focused = string.Empty;

        static float _angle;
        static Vector2 _pivot;

        public static int depth { get; set; }

        /// <summary>Only the identity is ever set: it ends a rotation.</summary>
        public static Matrix4x4 matrix
        {
            // The value is ignored and only the rotation is reset, unlike Unity, where GUI.matrix
            // applies whatever matrix is set.
            set => _angle = 0f;
        }

        /// <summary>The next OnGUI pass clicks the control of that name (GUI.SetNextControlName) or text.</summary>
        public static void Click(string nameOrText) => _click = nameOrText;

        /// <summary>What the focused text field holds from the next OnGUI pass on.</summary>
        public static void Type(string text) => _pendingTyped = text;

        /// <summary>
        /// Runs func at once and returns clientRect unchanged; in Unity the returned rect can be
        /// moved by dragging.
        /// </summary>
        public static Rect Window(int id, Rect clientRect, WindowFunction func, string text, GUIStyle style)
        {
            BeginGroup(clientRect);
            func(id);
            EndGroup();
            return clientRect;
        }

        public static void BeginGroup(Rect position) => Offsets.Push(Offset + position.position);
        public static void EndGroup() => Offsets.Pop();

        public static void Box(Rect position, string text, GUIStyle style) => TakeName();
        public static void Label(Rect position, string text, GUIStyle style) => TakeName();

        /// <summary>True while a mouse button is held over the rect, as drawn (turned by RotateAroundPivot).</summary>
        public static bool RepeatButton(Rect position, string text, GUIStyle style)
        {
            TakeName();
            Vector2 mouse = new Vector2(Input.mousePosition.x, Screen.height - Input.mousePosition.y) - _pivot;
            float rad = -_angle * Mathf.Deg2Rad;
            mouse = _pivot + new Vector2(mouse.x * Mathf.Cos(rad) - mouse.y * Mathf.Sin(rad), mouse.x * Mathf.Sin(rad) + mouse.y * Mathf.Cos(rad));
            return Input.AnyMouseButton && new Rect(Offset + position.position, position.size).Contains(mouse);
        }

        public static void SetNextControlName(string name) => _nextControlName = name;
        public static string GetNameOfFocusedControl() => _focused;

        public static void FocusControl(string name)
        {
            _focused = name ?? string.Empty;
            _typed = null;
        }

        internal static void RotateAroundPivot(float angle, Vector2 pivotPoint)
        {
            _angle += angle;
            _pivot = Offset + pivotPoint;
        }

        static Vector2 Offset => Offsets.Count > 0 ? Offsets.Peek() : Vector2.zero;

        internal static string TakeName()
        {
            string name = _nextControlName;
            _nextControlName = null;
            return name;
        }

        internal static bool Clicked(string name, string text)
        {
            if (_click == null || (_click != name && _click != text)) return false;
            _click = null;
            return true;
        }

        internal static string TextField(string text)
        {
            string name = TakeName();
            if (name != null && Clicked(name, null))
                FocusControl(name);
            if (name == null || name != _focused) return text;
            if (_pendingTyped != null)
            {
                _typed = _pendingTyped;
                _pendingTyped = null;
            }
            return _typed ?? text;
        }

        internal static void BeginPass()
        {
            Offsets.Clear();
            _nextControlName = null;
            _angle = 0f;
        }

        internal static void EndFrame()
        {
            _click = null;
            _pendingTyped = null;
        }

        internal static void Reset()
        {
            EndFrame();
            BeginPass();
            FocusControl(string.Empty);
            GUIUtility.systemCopyBuffer = null;
        }
    }

    public static class GUILayout
    {
        public static GUILayoutOption Width(float width) => new GUILayoutOption();
        public static GUILayoutOption Height(float height) => new GUILayoutOption();

        public static void BeginArea(Rect screenRect) => GUI.BeginGroup(screenRect);
        public static void EndArea() => GUI.EndGroup();
        public static void BeginHorizontal() { }
        public static void EndHorizontal() { }
        public static void Space(float pixels) { }
        public static void FlexibleSpace() { }

        public static void Label(string text, GUIStyle style, params GUILayoutOption[] options) => GUI.Label(new Rect(), text, style);
        /// <summary>
        /// True only for a click scripted through GUI.Click, unlike Unity, where a real mouse click
        /// on the button returns true.
        /// </summary>
        public static bool Button(string text, GUIStyle style, params GUILayoutOption[] options) => GUI.Clicked(GUI.TakeName(), text);

        /// <summary>The typed text while this field has focus and something was typed since, else the given text.</summary>
        public static string TextField(string text, GUIStyle style, params GUILayoutOption[] options) => GUI.TextField(text);
    }

    public sealed class GUILayoutOption
    {
    }

    public static class GUIUtility
    {
        public static string systemCopyBuffer { get; set; }
        public static int keyboardControl { get; set; }

        /// <summary>
        /// Makes a new object on every call, unlike Unity, which returns the same state object for
        /// the same controlID.
        /// </summary>
        public static object GetStateObject(Type t, int controlID) => Activator.CreateInstance(t);

        public static void RotateAroundPivot(float angle, Vector2 pivotPoint) => GUI.RotateAroundPivot(angle, pivotPoint);
    }

    public class TextEditor
    {
        /// <summary>
        /// Does nothing here, while Unity's SelectAll selects the whole text.
        /// </summary>
        public void SelectAll() { }
    }

    public class GUIStyleState
    {
        public Texture2D background { get; set; }
        public Color textColor { get; set; }
    }

    public class GUIStyle
    {
        public GUIStyleState normal { get; set; } = new GUIStyleState();
        public Font font { get; set; }
        public int fontSize { get; set; }
        public TextAnchor alignment { get; set; }
        public TextClipping clipping { get; set; }

        /// <summary>7 pixels a character, 12 high: there is no font.</summary>
        public Vector2 CalcSize(GUIContent content) => new Vector2(7f * content.text.Length, 12f);
    }

    public class GUIContent
    {
        public string text;

        public GUIContent(string text)
        {
            this.text = text;
        }
    }

    public enum EventType
    {
        KeyDown = 4,
        Repaint = 7,
        repaint = 7,
    }

    public class Event
    {
        public EventType type;
        public KeyCode keyCode;

        /// <summary>KeyDown with the first key pressed this frame, else Repaint.</summary>
        public static Event current
        {
            get
            {
                KeyCode key = Input.FirstKeyDown;
                return new Event { type = key == KeyCode.None ? EventType.Repaint : EventType.KeyDown, keyCode = key };
            }
        }
    }

    /// <summary>Does nothing: there is no renderer.</summary>
    public static class GL
    {
        public const int LINES = 1;
        public const int QUADS = 7;

        public static void PushMatrix() { }
        public static void PopMatrix() { }
        public static void LoadPixelMatrix() { }
        public static void Begin(int mode) { }
        public static void End() { }
        public static void Color(UnityEngine.Color c) { }
        public static void Vertex3(float x, float y, float z) { }
    }
}
