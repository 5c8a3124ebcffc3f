using UnityEngine;

namespace Tether {
	// A piece of the line the ball runs along (Ghost), along its path.
	public class LevelItemLine : LevelItem, ILevelItemLineDelegate {
		public BezierSpline path;

		public LevelItem getItem() {
			return this;
		}

		public BezierSpline getPath() {
			return path;
		}
	}
}
