/*
 * Adds shading to the scale animation: after the base update it rebuilds the eased percentage and
 * maps it through two linear ramps, initialAlpha to midpointAlpha and then midpointAlpha to
 * finalAlpha. The alpha goes to every ColorObstacle on or below this object. It also goes to every
 * other SpriteRenderer that doesn't share a transform with one, so no sprite is set through both
 * paths.
 */
using UnityEngine;
using Tether;
using System.Linq;

public class ObstacleAnimFlip : ObstacleAnimScale {

	[Header("Flip Shading")]
	public float initialAlpha = 0.9f;
	public float midpointAlpha = 0.2f;
	public float finalAlpha = 0.4f;
	public float midpoint = 0.5f;

	private SpriteRenderer[] spriteChildren;
	private Tether.ColorObstacle[] obstacleChildren;

	public override string typeName() {
		return "flip";
	}

	protected override void init() {
		base.init();
		var childCount = transform.childCount;
		obstacleChildren = GetComponentsInChildren<Tether.ColorObstacle>();
		var obstacleTransforms = obstacleChildren.Select( (co)=>co.transform );
		spriteChildren = GetComponentsInChildren<SpriteRenderer>().Where((sr) =>!obstacleTransforms.Contains(sr.transform)).ToArray();
	}

	public override void performManualUpdate() {
		base.performManualUpdate();
		float localTime = curLocalTime + cycleTimeOffset;
		// Looping wraps time into [0, 1); otherwise time is clamped just short of 1.
		float mAdjustedTime = looping ? Mathf.Abs( localTime % 1f ) : Mathf.Clamp( localTime, 0f, 0.9999f );
		float pct;
		if( animReflected ) {
			int floor = Mathf.FloorToInt( localTime / 1f );
			if( ( floor & 1 ) == 1 ) {
				pct = Tether.Anim.getPct( 1.0f - mAdjustedTime, 1f, animMode, animationCurve );
			}
			else {
				pct = Tether.Anim.getPct( mAdjustedTime, 1f, animMode, animationCurve );
			}
		}
		else {
			pct = Tether.Anim.getPct( mAdjustedTime, 1f, animMode, animationCurve );
		}

		// broken into first pass/second pass
		var splitMidpoint = midpoint;
		var splitPct = pct;
		var splitStart = initialAlpha;
		var splitEnd = midpointAlpha;

		// Past the midpoint, the second ramp is rescaled to its own length: midpoint 0.5 and pct
		// 0.75 give 0.25 / 0.5 = 0.5, so alpha is halfway from 0.2 to 0.4, which is 0.3.
		if( pct > midpoint ) {
			splitMidpoint = ( 1.0f - midpoint );
			splitPct = pct - midpoint;
			splitStart = midpointAlpha;
			splitEnd = finalAlpha;
		}

		var alpha = Mathf.Lerp( splitStart, splitEnd, splitPct/splitMidpoint );
		if( spriteChildren != null ) {
			foreach( var sr in spriteChildren ) {
				if( sr != null ) {
					sr.color = sr.color.alpha(alpha);
				}
			}
		}
		if( obstacleChildren != null ) {
			foreach( var co in obstacleChildren ) {
				if( co != null ) {
					co.setAlpha(alpha);
				}
			}
		}
	}

}
