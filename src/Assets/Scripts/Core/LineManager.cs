/*
 * Collects the lines requested during a frame and draws them in one GL.LINES batch when
 * RenderLines is called, turning GUI y-down positions into GL pixel coordinates. Line objects are
 * reused through a stack pool: GetLine pops one or makes a new one and queues it, and RenderLines
 * pushes every queued line back and clears the queue. RenderLines has to run once per frame, or
 * the queue keeps growing.
 */
using System.Collections.Generic;
using UnityEngine;

namespace ValbeVan
{
    /// <summary>
    /// Queues lines given in GUI space (y down) and draws them all at once with GL.
    /// </summary>
    public class LineManager
    {
        private static LineManager _instance;
        public static LineManager Instance => _instance ?? (_instance = new LineManager());

        private readonly Stack<Line> _pool = new Stack<Line>();
        private readonly List<Line> _lines = new List<Line>();

        public void DrawDebugLine(Vector2 a, Vector2 b, Color color, float width)
        {
            GetLine().Init(a, b, color, color, 0f, width, width);
        }

        public void DrawDebugLine(Vector2 a, Vector2 b, Color colorA, Color colorB)
        {
            GetLine().Init(a, b, colorA, colorB, 0f, 1f, 1f);
        }

        public void DrawDebugRect(Rect rect, Color color, float width)
        {
            // The corners go round the outline in order, so the four segments join end to end.
            DrawDebugLine(rect.XMinYMin(), rect.XMaxYMin(), color, width);
            DrawDebugLine(rect.XMaxYMin(), rect.XMaxYMax(), color, width);
            DrawDebugLine(rect.XMaxYMax(), rect.XMinYMax(), color, width);
            DrawDebugLine(rect.XMinYMax(), rect.XMinYMin(), color, width);
        }

        /// <summary>
        /// Draws the queued lines and returns them to the pool.
        /// </summary>
        public void RenderLines()
        {
            GL.PushMatrix();
            GL.LoadPixelMatrix();
            GL.Begin(GL.LINES);
            foreach (Line line in _lines)
            {
                if (line.visible)
                {
                    GL.Color(line.aColor);
                    // Screen.height - y flips GUI y-down into the y-up pixel matrix: y 10 on a
                    // 720-high screen becomes 710.
                    GL.Vertex3(line.a.x, Screen.height - line.a.y, line.depth);
                    GL.Color(line.bColor);
                    GL.Vertex3(line.b.x, Screen.height - line.b.y, line.depth);
                }
                line.active = false;
                _pool.Push(line);
            }
            GL.End();
            GL.PopMatrix();
            _lines.Clear();
        }

        private Line GetLine()
        {
            Line line = _pool.Count > 0 ? _pool.Pop() : new Line();
            line.active = true;
            line.visible = true;
            _lines.Add(line);
            return line;
        }
    }
}
