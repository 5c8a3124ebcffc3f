/*
 * Moves this object between animMin and animMax in its parent's space as the animation runs, and
 * records the velocity each step implies. applyUpdate takes the position from the base animator
 * and works out velocity from the previous world position. It then moves the object through a
 * Rigidbody2D, a Rigidbody or the transform, in that order of preference. getVelocity exposes the
 * result, and direct-child particle systems can be restarted on reset or at each cycle end.
 */
using UnityEngine;
using Tether;

public class ObstacleAnimMove : ObstacleAnimBase {

	// Inspector-adjustable parameters

	[Header("Move-Specific Settings")]
	public Vector3 animMin = Vector3.zero;
	public Vector3 animMax = Vector3.one;
	[Tooltip("Start child particle systems on reset")]
	public bool manageChildParticles;
	[Tooltip("Start child particle systems on loop")]
	public bool playParticlesOnLoop;

	// Runtime parameters
	private Transform[] children;
	private ParticleSystem[] particleChildren;
	private Vector3 velocity = new Vector3();

	public override string typeName() {
		return "move";
	}

	protected override void init() {
		base.init();
		var childCount = transform.childCount;
		children = new Transform[childCount];
		particleChildren = new ParticleSystem[childCount];
		for( int i = 0; i < childCount; i++ ) {
			children[i] = transform.GetChild( i );
			particleChildren[i] = children[i].GetComponent<ParticleSystem>();
		}
	}

	protected override void applyUpdate() {
		if( mTransform == null ) {
			mTransform = transform;
		}
		var localPos = updateVectorLocalTime( animMin, animMax, cycleTimeOffset );
		// Velocity is the world displacement for this tick over the channel's fixed delta,
		// measured before moving; going from 1 to 1.1 over 0.02 gives 5 units per second. A zero
		// delta yields zero velocity.
		if( mTransform != null && TimeModel.Instance.fixedDeltaTime( timeChannel ) != 0 ) {
			var oldPosition = mTransform.position;
			// localPos is in the parent's space, so a parent transform is needed here and in the
			// physics moves below.
			velocity = (mTransform.parent.TransformPoint( localPos ) - oldPosition)/TimeModel.Instance.fixedDeltaTime(timeChannel);
		}
		else {
			velocity = Vector3.zero;
		}
		// If we have a physics body, move it through the physics engine
		if( mRB2D != null ) {
			mRB2D.MovePosition((Vector2)mTransform.parent.TransformPoint(localPos));
		}
		else if( mRB != null ) {
			mRB.MovePosition( mTransform.parent.TransformPoint( localPos ) );
		}
		// Otherwise just move directly
		// ( although we'll have to do it in local space to overcome the jump )
		else if( mTransform != null ) {
			// Without a physics body, the local position is set directly.
			mTransform.localPosition = localPos;
		}
	}

	public Vector3 getVelocity() {
		return velocity;
	}

	public override void reset() {
		base.reset();
		if( manageChildParticles ) {
			resetParticles();
		}
		// Puts the object back at animMin in its parent's space.
		mTransform.localPosition = animMin;
	}

	private void resetParticles() {
		if( particleChildren != null ) {
			foreach( var child in particleChildren ) {
				if( child != null ) {
					child.Play();
				}
			}
		}
	}

	protected override void onCycleFinished() {
		if( playParticlesOnLoop ) {
			resetParticles();
		}
	}
}
