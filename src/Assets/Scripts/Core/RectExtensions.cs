using UnityEngine;

namespace ValbeVan
{
    public static partial class RectExtensions
    {
        /// <summary>
        /// Does the segment from a to b cross the rect? enter and exit are where it comes in and goes out
        /// (a or b when that end is inside).
        /// </summary>
        public static bool IntersectsLine(this Rect rect, Vector2 a, Vector2 b, out Vector2 enter, out Vector2 exit)
        {
            Vector2 d = b - a;
            float[] p = { -d.x, d.x, -d.y, d.y };
            float[] q = { a.x - rect.xMin, rect.xMax - a.x, a.y - rect.yMin, rect.yMax - a.y };
            float tEnter = 0f;
            float tExit = 1f;
            for (int i = 0; i < 4; i++)
            {
                if (p[i] == 0f)
                {
                    if (q[i] < 0f)
                    {
                        tEnter = 1f;
                        tExit = 0f;
                    }
                }
                else if (p[i] < 0f)
                {
                    tEnter = Mathf.Max(tEnter, q[i] / p[i]);
                }
                else
                {
                    tExit = Mathf.Min(tExit, q[i] / p[i]);
                }
            }
            enter = a + d * tEnter;
            exit = a + d * tExit;
            return tEnter <= tExit;
        }
    }
}
