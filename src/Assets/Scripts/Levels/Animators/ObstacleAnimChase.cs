/*
 * Drives a body toward a ColorBall that enters this object's trigger, then back to a rest point.
 * It acts on controlRB, else controlTransform, else this object's own transform. OnTriggerEnter2D
 * stores the ball and enters Chasing; an exit by that same collider, or the target going inactive,
 * enters Leashing, which steps toward the rest point and enters Waiting on arrival.
 * performManualUpdate runs the current state's handler each tick, with moveTo doing the stepping
 * for both moves, and setState switches off the animator groups of the old state before switching
 * on those of the new one.
 */
using UnityEngine;
using Tether;

public class ObstacleAnimChase : ObstacleAnimBase {

	/// <summary>
	/// Waiting rests at the rest point, Chasing follows the target and Leashing returns to the rest
	/// point; the state field starts as Waiting, the first member.
	/// </summary>
	public enum State {
		Waiting, Chasing, Leashing,
	}

	// Inspector-adjustable parameters
	[Header("Chase Parameters")]
	public bool chaseBall = true;
	/// <summary>
	/// Easy, medium and hard values sit in x, y and z; updateCycleTime copies one into
	/// currentChaseSpeed, and turnTimeEasyMediumHard uses the same scheme.
	/// </summary>
	public Vector3 chaseSpeedEasyMediumHard = Vector3.one;
	private float currentChaseSpeed = 1.0f;
	public Vector3 turnTimeEasyMediumHard = Vector3.one;
	private float currentTurnTime = 1.0f;
	[Header("Aim to target?")]
	public bool aimAtTarget;
	/// <summary>
	/// When set, the chase steps along the body's current facing instead of straight at the target,
	/// so the path bends only as aimAtTarget turns the body.
	/// </summary>
	public bool moveUpOnly;
	/// <summary>
	/// One SmoothDampAngle velocity shared by all three states; Start resets it to zero.
	/// </summary>
	private float angleSmoothVel;
	[Header("Who to control")]
	public Rigidbody2D controlRB;
	public Transform controlTransform;
	/// <summary>
	/// Rest point: local to leashParent when one is set, otherwise turned into a world point once
	/// in Start.
	/// </summary>
	public Vector3 leashOffset = Vector3.zero;
	[Header("Where to leash parameters")]
	public Transform leashParent;
	private bool leashComputed;
	public float leashSpeed = 0.5f;
	[Header("Animators to coordinate with states")]
	public ObstacleAnimBase[] obstacleAnimatorsWhileResting;
	public ObstacleAnimBase[] obstacleAnimatorsWhileChasing;
	public ObstacleAnimBase[] obstacleAnimatorsWhileLeashing;
	public AnimAutoBase[] animatorsWhileResting;
	public AnimAutoBase[] animatorsWhileChasing;
	public AnimAutoBase[] animatorsWhileLeashing;

	// Runtime
	private State state;
	/// <summary>
	/// The collider being chased, or null when there is none.
	/// </summary>
	private Collider2D target;

	public override string typeName() {
		return "chase";
	}

	void Start() {
		// The guard keeps the local-to-world conversion to at most one run, since converting twice
		// would shift the point again.
		if( !leashComputed ) {
			leashComputed = true;
			// If we don't have a leash parent to lock onto, compute our own world positions for the
			// extant values
			if( leashParent == null ) {
				// With neither controlRB nor controlTransform set, leashOffset stays as given and
				// is later read as a world point.
				if( controlRB != null ) {
					leashOffset = controlRB.transform.TransformPoint( leashOffset );
				}
				else if( controlTransform != null ) {
					leashOffset = controlTransform.TransformPoint( leashOffset );
				}
			}
			// Otherwise, just use them as local values
		}
		angleSmoothVel = 0f;

		// Every group starts disabled so that the setState call below enables only the resting
		// ones.
		for( int i = 0; i < obstacleAnimatorsWhileResting.Length; i++ ) {
			obstacleAnimatorsWhileResting[i].enabled = false;
		}
		for( int i = 0; i < animatorsWhileResting.Length; i++ ) {
			animatorsWhileResting[i].enabled = false;
		}
		for( int i = 0; i < obstacleAnimatorsWhileChasing.Length; i++ ) {
			obstacleAnimatorsWhileChasing[i].enabled = false;
		}
		for( int i = 0; i < animatorsWhileChasing.Length; i++ ) {
			animatorsWhileChasing[i].enabled = false;
		}
		for( int i = 0; i < obstacleAnimatorsWhileLeashing.Length; i++ ) {
			obstacleAnimatorsWhileLeashing[i].enabled = false;
		}
		for( int i = 0; i < animatorsWhileLeashing.Length; i++ ) {
			animatorsWhileLeashing[i].enabled = false;
		}
		setState( State.Waiting );
	}

	public override void updateCycleTime() {
		base.updateCycleTime();
		// Any difficulty other than Hard or Medium falls back to the easy values in x.
		switch( instDifficulty ) {
			case Difficulty.Hard:
				currentChaseSpeed = chaseSpeedEasyMediumHard.z;
				currentTurnTime = turnTimeEasyMediumHard.z;
				break;
			case Difficulty.Medium:
				currentChaseSpeed = chaseSpeedEasyMediumHard.y;
				currentTurnTime = turnTimeEasyMediumHard.y;
				break;
			default:
				currentChaseSpeed = chaseSpeedEasyMediumHard.x;
				currentTurnTime = turnTimeEasyMediumHard.x;
				break;
		}
	}

	private void setState( State newState ) {
		// Groups of the state being left are switched off before the new state's groups are
		// switched on; calling with the current state switches its groups off and back on.
		switch( state ) {
			case State.Waiting:
				for( int i = 0; i < obstacleAnimatorsWhileResting.Length; i++ ) {
					obstacleAnimatorsWhileResting[i].enabled = false;
				}
				for( int i = 0; i < animatorsWhileResting.Length; i++ ) {
					animatorsWhileResting[i].enabled = false;
				}
				break;
			case State.Chasing:
				for( int i = 0; i < obstacleAnimatorsWhileChasing.Length; i++ ) {
					obstacleAnimatorsWhileChasing[i].enabled = false;
				}
				for( int i = 0; i < animatorsWhileChasing.Length; i++ ) {
					animatorsWhileChasing[i].enabled = false;
				}
				break;
			case State.Leashing:
				for( int i = 0; i < obstacleAnimatorsWhileLeashing.Length; i++ ) {
					obstacleAnimatorsWhileLeashing[i].enabled = false;
				}
				for( int i = 0; i < animatorsWhileLeashing.Length; i++ ) {
					animatorsWhileLeashing[i].enabled = false;
				}
				break;
		}
		switch( newState ) {
			case State.Waiting:
				for( int i = 0; i < obstacleAnimatorsWhileResting.Length; i++ ) {
					obstacleAnimatorsWhileResting[i].enabled = true;
				}
				for( int i = 0; i < animatorsWhileResting.Length; i++ ) {
					animatorsWhileResting[i].enabled = true;
				}
				break;
			case State.Chasing:
				for( int i = 0; i < obstacleAnimatorsWhileChasing.Length; i++ ) {
					obstacleAnimatorsWhileChasing[i].enabled = true;
				}
				for( int i = 0; i < animatorsWhileChasing.Length; i++ ) {
					animatorsWhileChasing[i].enabled = true;
				}
				break;
			case State.Leashing:
				// With the target dropped, a later exit by the old collider no longer matches in
				// OnTriggerExit2D.
				target = null;
				for( int i = 0; i < obstacleAnimatorsWhileLeashing.Length; i++ ) {
					obstacleAnimatorsWhileLeashing[i].enabled = true;
				}
				for( int i = 0; i < animatorsWhileLeashing.Length; i++ ) {
					animatorsWhileLeashing[i].enabled = true;
				}
				break;
		}
		state = newState;
	}

	void OnTriggerEnter2D( Collider2D col ) {
		var cb = col.GetComponent<ColorBall>();
		// Only a ColorBall that is active in the hierarchy starts a chase; a second ball entering
		// replaces the current target.
		if( cb != null && cb.gameObject.activeInHierarchy ) {
			target = col;
			setState( State.Chasing );
		}
	}

	void OnTriggerStay2D( Collider2D col ) {}

	void OnTriggerExit2D( Collider2D col ) {
		// Exits by colliders other than the current target are ignored.
		if( target == col ) {
			setState( State.Leashing );
		}
	}

	public override void performManualUpdate() {
		// A disabled component skips the tick even when this is still called.
		if( !enabled ) {
			return;
		}
		switch( state ) {
			case State.Chasing: {
				updateChase();
				break;
			}
			case State.Leashing: {
				updateLeash();
				break;
			}
			case State.Waiting: {
				updateWait();
				break;
			}
		}
	}

	private void updateWait() {
		if( aimAtTarget ) {
			Vector3 newAngles = getControlAngles();
			// Eases the facing back to 0 degrees, which points up.
			newAngles.z = Mathf.SmoothDampAngle( newAngles.z, 0f, ref angleSmoothVel, currentTurnTime );
			setControlAngles( newAngles );
		}
	}

	private void updateChase() {
		// A destroyed or deactivated target ends the chase at once.
		if( target == null || !target.gameObject.activeSelf ) {
			setState( State.Leashing );
			return;
		}
		Vector3 controlPos = getControlPos();
		Vector3 targetPos = target.transform.position;
		// Abs keeps a negative controlSpeed from reversing the movement.
		float speedMax = currentChaseSpeed * Mathf.Abs( controlSpeed );
		if( moveUpOnly ) {
			// The goal lies speedMax ahead, farther than one step of speedMax times delta whenever
			// delta is below 1, so each tick moves one step forward; for example, speedMax 2 and
			// delta 0.02 give a 0.04 step toward a point 2 units ahead.
			var freeAim = getControlUp() * speedMax;
			moveTo( controlPos + freeAim, speedMax );
		}
		else {
			moveTo( targetPos, speedMax );
		}
		// Rotation?
		if( aimAtTarget ) {
			var targetDir = ( targetPos - controlPos );
			targetDir.z = 0f;
			var targetDirNorm = targetDir.normalized;
			// Angle from world up to the target direction around +z: a target due right gives -90
			// and one due left gives +90, matching the z rotation that turns up toward it.
			var targetAngle = Vector3.SignedAngle( Vector3.up, targetDirNorm, Vector3.forward );
			Vector3 newAngles = getControlAngles();
			newAngles.z = Mathf.SmoothDampAngle( newAngles.z, targetAngle, ref angleSmoothVel, currentTurnTime );
			setControlAngles( newAngles );
		}
	}

	private void updateLeash() {
		Vector3 computedLeash;
		Vector3 controlPos = getControlPos();
		if( leashParent != null ) {
			// Recomputed each tick so the rest point follows a moving leashParent.
			computedLeash = leashParent.TransformPoint( leashOffset );
		}
		else {
			computedLeash = leashOffset;
		}
		// Arrival switches to Waiting, but the rotation below still runs this tick.
		if( moveTo( computedLeash, leashSpeed*Mathf.Abs( controlSpeed ) ) ) {
			setState( State.Waiting );
		}
		// Rotation?
		if( aimAtTarget ) {
			var targetDir = ( computedLeash - controlPos );
			targetDir.z = 0f;
			var targetDirNorm = targetDir.normalized;
			Vector3 newAngles = getControlAngles();
			var targetAngle = Vector3.SignedAngle( Vector3.up, targetDirNorm, Vector3.forward );
			newAngles.z = Mathf.SmoothDampAngle( newAngles.z, targetAngle, ref angleSmoothVel, currentTurnTime );
			setControlAngles( newAngles );
		}
	}

	private bool moveTo( Vector3 pos, float speedMax ) {
		// Step length for this tick is the speed scaled by the Level channel's fixed delta.
		var frameSpeed = speedMax * TimeModel.Instance.fixedDeltaTime( TimeModel.Channel.Level );
		if( controlRB != null ) {
			var v2 = (Vector2)pos;
			var toGoal = v2 - mRB2D.position;
			var dist = toGoal.magnitude;
			// Within one step of the goal the body snaps there and reports arrival; for example,
			// 0.03 left with a 0.04 step lands exactly and returns true. With a zero step nothing
			// moves, and the result is false even when the body is already on the goal.
			if( dist < frameSpeed ) {
				controlRB.MovePosition( v2 );
				return true;
			}
			else {
				var destination = mRB2D.position + toGoal.normalized * frameSpeed;
				controlRB.MovePosition( destination );
				return false;
			}
		}
		else {
			// Movement is kept in the z = 0 plane; without controlTransform the component's own
			// transform moves.
			pos.z = 0;
			var ct = controlTransform != null ? controlTransform : transform;
			var toGoal = ( pos - ct.position );
			var dist = toGoal.magnitude;
			if( dist < frameSpeed ) {
				ct.position = pos;
				return true;
			}
			else {
				ct.position = ct.position + toGoal.normalized * frameSpeed;
				return false;
			}
		}
	}

	private Vector3 getControlPos() {
		if( controlRB != null ) {
			return (Vector3)controlRB.position;
		}
		if( controlTransform != null ) {
			return controlTransform.position;
		}
		return transform.position;
	}

	private Vector3 getControlUp() {
		if( controlRB != null ) {
			// Rigidbody2D rotation is counterclockwise degrees, and up rotated by r is (-sin r,
			// cos r), written here as the sine and cosine of -r; at 90 this gives (-1, 0), facing
			// left.
			var angleRad = (-controlRB.rotation) * Mathf.Deg2Rad;
			return new Vector3( Mathf.Sin( angleRad ), Mathf.Cos( angleRad ), 0f );
		}
		if( controlTransform != null ) {
			return controlTransform.up;
		}
		return Vector3.up;
	}

	private Vector3 getControlAngles() {
		if( controlRB != null ) {
			// A 2D body carries only a z angle.
			return new Vector3( 0f, 0f, controlRB.rotation );
		}
		if( controlTransform != null ) {
			return controlTransform.eulerAngles;
		}
		return Vector3.zero;
	}

	/// <summary>
	/// With neither controlRB nor controlTransform set, angles read as zero and are never written,
	/// so aiming has no visible effect.
	/// </summary>
	private void setControlAngles( Vector3 newAngles ) {
		if( controlRB != null ) {
			controlRB.rotation = newAngles.z;
		}
		else if( controlTransform != null ) {
			controlTransform.eulerAngles = newAngles;
		}
	}

	/// <summary>
	/// Editor view of the state: a red line to the target while chasing, a yellow line to the rest
	/// point while leashing and a green sphere while waiting.
	/// </summary>
	void OnDrawGizmos() {
		// Draw AI gizmos
		Vector3 controlPos;
		if( controlRB != null ) {
			controlPos = (Vector3)controlRB.position;
		}
		else if( controlTransform != null ) {
			controlPos = controlTransform.position;
		}
		else {
			controlPos = transform.position;
		}

		switch( state ) {
			case State.Chasing: {
				Gizmos.color = Colors.red( 1f );
				if( target != null ) {
					Gizmos.DrawLine( controlPos, target.transform.position );
				}
				break;
			}
			case State.Leashing: {
				Gizmos.color = Colors.yellow( 1f );
				Vector3 computedLeash;
				if( leashParent != null ) {
					computedLeash = leashParent.TransformPoint(leashOffset);
				}
				else {
					computedLeash = leashOffset;
				}
				Gizmos.DrawLine( controlPos, computedLeash );
				break;
			}
			case State.Waiting: {
				Gizmos.color = Colors.green( 0.5f );
				Gizmos.DrawWireSphere( controlPos, 1.0f );
				break;
			}
		}
	}

}
