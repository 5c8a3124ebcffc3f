/*
 * Fades this object's direct children between two alpha values over the animation. Below a
 * threshold it switches off their colliders and can also clear trails and stop particles. init
 * caches each child's components in parallel arrays that fadeChild reads by index. applyUpdate
 * drives every child through fadeChild, and reset puts them all back at the starting alpha.
 */
using UnityEngine;
using Tether;

public class ObstacleAnimFade : ObstacleAnimBase {

	// Inspector-adjustable parameters

	[Tooltip("Initial and final alpha")]
	public Vector2 alphaRange;
	[Tooltip("Turn off child colliders below this alpha")]
	public float colliderThreshold = 0.15f;
	[Tooltip("Turn off trail renderers below collider threshold")]
	public bool manageTrailRenderers;
	[Tooltip("Turn off particle emitters below collider threshold")]
	public bool manageParticleEmitters;

	// Runtime parameters

	private Transform[] children;
	private SpriteRenderer[] spriteChildren;
	private ColorObstacle[] obstacleChildren;
	private Collider2D[] colliderChildren;
	private TrailRenderer[] trailChildren;
	private ParticleSystem[] particleChildren;

	public override string typeName() {
		return "fade";
	}

	protected override void init() {
		base.init();
		var childCount = transform.childCount;
		children = new Transform[childCount];
		spriteChildren = new SpriteRenderer[childCount];
		obstacleChildren = new ColorObstacle[childCount];
		colliderChildren = new Collider2D[childCount];
		trailChildren = new TrailRenderer[childCount];
		particleChildren = new ParticleSystem[childCount];
		// The arrays are parallel and indexed by child position; children added after init are not
		// tracked.
		for( int i = 0; i < childCount; i++ ) {
			children[i] = transform.GetChild( i );
			spriteChildren[i] = children[i].GetComponent<SpriteRenderer>();
			obstacleChildren[i] = children[i].GetComponent<ColorObstacle>();
			colliderChildren[i] = children[i].GetComponent<Collider2D>();
			trailChildren[i] = children[i].GetComponent<TrailRenderer>();
			particleChildren[i] = children[i].GetComponent<ParticleSystem>();
		}
	}

	public override void reset() {
		base.reset();
		// children stays null until init has run.
		if( children != null ) {
			for( int i = 0; i < children.Length; i++ ) {
				fadeChild( i, alphaRange.x );
			}
		}
	}

	protected override void applyUpdate() {
		for( int i = 0; i < children.Length; i++ ) {
			float localAlpha = updateScalarLocalTime( animationCurve, alphaRange.x, alphaRange.y, 0f );
			fadeChild( i, localAlpha );
		}
	}

	private void fadeChild( int i, float alphaPct ) {
		var sprite = spriteChildren[i];
		// Children without a SpriteRenderer are skipped entirely, their colliders included.
		if( sprite != null ) {
			var colorObst = obstacleChildren[i];
			// A ColorObstacle sets its own alpha, while a plain sprite gets its colour's alpha
			// replaced.
			if( colorObst == null ) {
				sprite.color = sprite.color.alpha(alphaPct);
			}
			else {
				colorObst.setAlpha(alphaPct);
			}
			// With the default threshold of 0.15, alpha 0.1 disables the collider and alpha 0.15
			// keeps it on.
			var shouldExist = alphaPct >= colliderThreshold;
			var coll = colliderChildren[i];
			if( coll != null ) {
				coll.enabled = shouldExist;
			}
			var trail = trailChildren[i];
			// Trails are only cleared while faded out, never switched off.
			if( trail != null && manageTrailRenderers ) {
				if( !shouldExist ) {
					trail.Clear();
				}
			}
			var particle = particleChildren[i];
			if( particle != null && manageParticleEmitters ) {
				// Particles restart once alpha climbs back to the threshold.
				if( shouldExist && particle.isStopped ) {
					particle.Play();
				}
				else if( !shouldExist && particle.isPlaying ) {
					particle.Stop();
				}
			}
		}
	}
}
