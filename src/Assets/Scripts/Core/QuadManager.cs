using System.Collections.Generic;
using UnityEngine;

namespace SpaceUsurper
{
    /// <summary>
    /// Queues filled rects given in GUI space (y down) and draws them all at once with GL.
    /// </summary>
    public class QuadManager
    {
        private static QuadManager _instance;
        public static QuadManager Instance => _instance ?? (_instance = new QuadManager());

        private readonly List<KeyValuePair<Rect, Color>> _quads = new List<KeyValuePair<Rect, Color>>();

        public void DrawDebugRect(Rect rect, Color color)
        {
            _quads.Add(new KeyValuePair<Rect, Color>(rect, color));
        }

        /// <summary>
        /// Draws the queued quads and forgets them.
        /// </summary>
        public void DrawQuads()
        {
            GL.PushMatrix();
            GL.LoadPixelMatrix();
            GL.Begin(GL.QUADS);
            foreach (KeyValuePair<Rect, Color> quad in _quads)
            {
                Rect rect = quad.Key;
                GL.Color(quad.Value);
                GL.Vertex3(rect.xMin, Screen.height - rect.yMin, 0f);
                GL.Vertex3(rect.xMax, Screen.height - rect.yMin, 0f);
                GL.Vertex3(rect.xMax, Screen.height - rect.yMax, 0f);
                GL.Vertex3(rect.xMin, Screen.height - rect.yMax, 0f);
            }
            GL.End();
            GL.PopMatrix();
            _quads.Clear();
        }
    }
}
