/*
 * Measures the jump physics of one ball and lets its forces be tuned while it runs. tapBall
 * records the start height and physics frame. Each FixedUpdate then steps through the Rest, Rise
 * and Fall stages: Rise writes elapsed time, frame count and height gained to the boosted or
 * normal labels, and Fall updates only the time until the ball drops below its start height. The
 * alter methods add to the ball's gravity and tap forces and refresh their labels.
 */
using Tether;

using UnityEngine;
using UnityEngine.UI;


/// <summary>
/// Do you really want to touch this?
/// </summary>
public class BallTestController : MonoBehaviour {
	private ColorBall activeBall;
	public Camera gameCam;

	public Text gravityUpLabel;
	public Text gravityDownLabel;
	public Text tapForceLabel;
	public Text tapForceFirstLabel;
	public Text jumpTimeLabel;
	public Text jumpDistLabel;
	public Text boostTimeLabel;
	public Text boostDistLabel;

	private float startHeight;
	private float startTime;
	private int startFrame;
	private bool isBoosted;
	public enum JumpStage { Rest, Rise, Fall };
	private JumpStage jumpStage = JumpStage.Rest;

	void Start () {
		resetStats ();
	}

	/// <summary>
	/// Since projectile path depend on game frame rate, take this for time/dist analysis
	/// </summary>
	private void FixedUpdate() {
		updateStats ();
	}

	public void setBall(ColorBall ball) {
		activeBall = ball;
		gravityUpLabel.text = Formatter.commaSep (ball.gravityUp, 3);
		gravityDownLabel.text = Formatter.commaSep (ball.gravityDown, 3);
		tapForceLabel.text = Formatter.commaSep (ball.tapForce, 3);
		tapForceFirstLabel.text = Formatter.commaSep (ball.tapForceBoosted, 3);

		updateForceDisplay ();
	}

	public void tapBall(ColorBall ball) {
		jumpStage = JumpStage.Rise;

		// The boost state is read once, at tap time, and it decides which pair of labels the whole
		// jump writes to.
		isBoosted = ball.isBoostActive ();
		startHeight = ball.mTransform.position.y;
		startTime = 0;
		startFrame = TimeModel.Instance.getFixedFrameCount ();
	}


	//call to reset jump stats
	private void resetStats() {
		updateJumpDisplay (true, 0f, 0, 0f);
		updateJumpDisplay (false, 0f, 0, 0f);
	}

	private void updateStats() {
		if (jumpStage == JumpStage.Rest) {
			return;
		}

		// Time is the running sum of the fixed step reported for the Player channel at each
		// physics tick.
		startTime += TimeModel.Instance.fixedDeltaTime (TimeModel.Channel.Player);
		int frames = TimeModel.Instance.getFixedFrameCount () - startFrame;

		if (jumpStage == JumpStage.Rise) {
			float dist = activeBall.mTransform.position.y - startHeight;

			updateJumpDisplay (isBoosted, startTime, frames, dist);

			// Rise ends at the first tick with vertical velocity at or below zero, so the last
			// distance written is about the peak height gained.
			if (activeBall.mRB.velocity.y <= 0f) {
				jumpStage = JumpStage.Fall;
			}
		} 

		if (jumpStage == JumpStage.Fall) {
			//updateTime
			updateJumpDisplay (isBoosted, startTime, frames, -1f);

			// If the ball never falls below its start height, the stage stays Fall and the time
			// keeps growing.
			if (activeBall.mTransform.position.y < startHeight) {
				jumpStage = JumpStage.Rest;
			}
		}
	}

	private void updateForceDisplay() {
		gravityUpLabel.text = Formatter.commaSep (activeBall.gravityUp, 2);
		gravityDownLabel.text = Formatter.commaSep (activeBall.gravityDown, 2);
		tapForceLabel.text = Formatter.commaSep (activeBall.tapForce, 2);
		tapForceFirstLabel.text = Formatter.commaSep (activeBall.tapForceBoosted, 2);
	}

	private void updateJumpDisplay(bool boosted, float time, int frames, float dist) {
		if (boosted) {
			boostTimeLabel.text = string.Format("{0} ({1})", Formatter.commaSep (time, 3), frames);
			if (dist >= 0) {
				boostDistLabel.text = Formatter.commaSep (dist, 3);
			}
		} else {
			jumpTimeLabel.text = string.Format("{0} ({1})", Formatter.commaSep (time, 3), frames);
			if (dist >= 0) {
				jumpDistLabel.text = Formatter.commaSep (dist, 3);
			}
		}
	}

	public void alterGravityUp(float amt) {
		activeBall.gravityUp += amt;
		updateForceDisplay ();
	}

	public void alterGravityDown(float amt) {
		activeBall.gravityDown += amt;
		updateForceDisplay ();
	}

	public void alterTapForce(float amt) {
		activeBall.tapForce += amt;
		updateForceDisplay ();
	}

	public void alterFirstTapForce(float amt) {
		activeBall.tapForceBoosted += amt;
		updateForceDisplay ();
	}
}
