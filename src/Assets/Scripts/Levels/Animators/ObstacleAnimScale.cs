using UnityEngine;

// Scales the obstacle back and forth between two sizes over its cycle.
public class ObstacleAnimScale : ObstacleAnimBase {

	[Header("Scale-Specific Settings")]
	public Vector3 animMin = Vector3.one * 0.5f;
	public Vector3 animMax = Vector3.one;

	public override string typeName() {
		return "scale";
	}

	protected override void applyUpdate() {
		if( mTransform == null ) {
			mTransform = transform;
		}
		mTransform.localScale = updateVectorLocalTime( animMin, animMax, cycleTimeOffset );
	}
}
