using System.Collections.Generic;
using UnityEngine;

// An obstacle moved by physics, that balls knock about (and that may collect items).
public class PhysicalObstacle : MonoBehaviour {
	static List<PhysicalObstacle> active = new List<PhysicalObstacle>();
	static IPhysicalObstacleDelegate allDelegate;

	public Rigidbody2D mRB;

	private IPhysicalObstacleDelegate gameDelegate;

	public static void setAllDelegates(IPhysicalObstacleDelegate newDel) {
		allDelegate = newDel;
		foreach (PhysicalObstacle ob in active) {
			ob.gameDelegate = newDel;
		}
	}

	void OnEnable() {
		active.Add(this);
		gameDelegate = allDelegate;
		if (mRB == null) {
			mRB = GetComponent<Rigidbody2D>();
		}
	}

	void OnDisable() {
		active.Remove(this);
	}

	public Vector2 getVelocity() {
		return mRB.velocity;
	}

	public void setVelocity(Vector2 vel) {
		mRB.velocity = vel;
	}

	// a ball knocks it on the way it was going
	void OnCollisionEnter2D(Collision2D coll) {
		ColorBall ball = coll.gameObject.GetComponent<ColorBall>();
		if (ball == null) {
			return;
		}
		if (mRB.velocity.sqrMagnitude < Mathf.Epsilon) {
			mRB.velocity = ball.getVelocity();
		}
		if (gameDelegate != null) {
			gameDelegate.ballHitPhysicalObstacle(ball, this);
		}
	}
}
