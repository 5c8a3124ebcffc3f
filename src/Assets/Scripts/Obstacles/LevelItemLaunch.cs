using Tether;
using UnityEngine;

// An item of a launch level: a pad the ball is launched to (its target node), tilted by the launch layout
// as it places it. Once it is the ball's next target, its stars wait a while, then go away uncollected.
public class LevelItemLaunch : LevelItem {
	public Transform targetNode;
	[Tooltip("How long the stars wait for the ball")]
	public float starTime = 3f;

	private float starTimeRemain = -1f;

	// the ball has reached the pad: its stars stop waiting
	public void consumeObstacle() {
		starTimeRemain = -1f;
	}

	public void beginStarTimer() {
		starTimeRemain = starTime;
	}

	public override void ManagedFixedUpdate() {
		base.ManagedFixedUpdate();
		if (starTimeRemain < 0f) {
			return;
		}
		starTimeRemain -= TimeModel.Instance.fixedDeltaTime(TimeModel.Channel.Player);
		if (starTimeRemain < 0f && GameModeControllerLaunch.Instance != null) {
			foreach (Collectible star in collectStars) {
				GameModeControllerLaunch.Instance.starMissed(this, star);
			}
		}
	}
}
