using UnityEngine;

namespace Tether {
	// A piece of the line the ball runs along (Ghost): its path, and the point and heading at a distance along it.
	public class LevelItemLine : LevelItem, ILevelItemLineDelegate {
		public BezierSpline path;

		public LevelItem getItem() {
			return this;
		}

		public float getLineLength() {
			return path.getLength();
		}

		public Vector3 getLineAtDistance(float dist) {
			return getLineAtPercent(dist / getLineLength());
		}

		public Vector3 getLineDirAtDistance(float dist) {
			return getLineDirAtPercent(dist / getLineLength());
		}

		public Vector3 getLineAtPercent(float pct) {
			return path.GetPoint(pct, true, false);
		}

		public Vector3 getLineDirAtPercent(float pct) {
			return (path.GetPoint(pct + 0.01f, true, false) - path.GetPoint(pct - 0.01f, true, false)).normalized;
		}
	}
}
