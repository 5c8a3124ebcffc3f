using UnityEngine;

namespace Tether {
	// The first item of a level: where the ball rests before the first tap, with the mode's title above it.
	public class LevelItemStart : LevelItem {

		public Vector3 ballOffset = Vector3.zero;
		public GameObject title;
		public Vector3 titleOffset = Vector3.zero;

		public override bool isStart {
			get {
				return true;
			}
		}

		public virtual Vector3 getTitlePosition() {
			return transform.TransformPoint(titleOffset);
		}

		public void hideTitle() {
			if (title != null) {
				title.SetActive(false);
			}
		}
	}
}
