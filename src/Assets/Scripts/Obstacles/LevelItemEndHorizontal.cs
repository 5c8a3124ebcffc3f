/*
 * A terminal left-pivot item: isEnd is true, setAlpha has no effect, and the title position is
 * titleOffset in local space. On start and after each layout entry, child collectibles lose
 * allowBonusUpgrade.
 */
using UnityEngine;

namespace Tether {
	public class LevelItemEndHorizontal : LevelItemLeftPivot {

		public Transform finishLine;
		public Vector3 titleOffset = Vector3.zero;
		
		public override bool isEnd {
			get {
				return true;
			}
		}
		
		public override void setAlpha(float newAlpha) {
		}
		
		public virtual Vector3 getTitlePosition() {
			return transform.TransformPoint(titleOffset);
		}
		
		protected override void startInstance() {
			base.startInstance ();
			disableStarChildrenAspirations ();
		}
		
		public override void updateFromEntry(LevelLayoutLoader.ObstacleEntry entry) {
			base.updateFromEntry(entry);
			disableStarChildrenAspirations ();
		}
		private void disableStarChildrenAspirations() {
			Collectible[] cols = gameObject.GetComponentsInChildren<Collectible>();
			if (cols != null) {
				// Null slots are skipped. GetComponentsInChildren is called without
				// includeInactive, so inactive children keep their flag.
				for (int i = 0; i < cols.Length; i++) { 
					if (cols[i] != null) {
						cols[i].allowBonusUpgrade = false;
					}
				}
			}
		}
	}
}
