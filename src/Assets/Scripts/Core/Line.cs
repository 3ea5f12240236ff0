/*
 * Holds one line segment from point a to point b, with a color and width at each end and a depth.
 * The constructor sets white, width-1 defaults with both flags on, and Init overwrites every field
 * except active and visible.
 */
using UnityEngine;

namespace ValbeVan {
	public class Line {
		public Vector2 a;
		public Vector2 b;
		public Color aColor;
		public Color bColor;
		public float depth;
		public float aWidth;
		public float bWidth;

		//VALUE TO NOT DRAW LINE TO POOL AGAIN//
		public bool active;
		public bool visible;

		public Line() {
			a = Vector2.zero;
			b = Vector2.zero;
			aColor = Color.white;
			bColor = Color.white;
			depth = 0f;
			aWidth = 1f;
			bWidth = 1f;
			active = true;
			visible = true;
		}

		public void Init(Vector2 a, Vector2 b, Color aColor, Color bColor, float depth, float aWidth, float bWidth) {
			this.a = a;
			this.b = b;
			this.aColor = aColor;
			this.bColor = bColor;
			this.depth = depth;
			this.aWidth = aWidth;
			this.bWidth = bWidth;
		}
	}
}
