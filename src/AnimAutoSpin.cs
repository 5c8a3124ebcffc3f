/*
 * Turns the object either at a constant rate or by oscillating between two sets of angles. Angles
 * captured in Awake are restored on each enable, so a re-enabled object starts again from its
 * original orientation. A nonzero spinSpeed adds spinSpeed times controlSpeed times the channel's
 * frame delta on each managed update. Otherwise the base class's period helpers produce angles
 * from animMin, animMax and the offset.
 */
using UnityEngine;

namespace Tether {
public class AnimAutoSpin : AnimAutoBase, IManagedUpdate
{
	public bool 	spinActive = true;
	public Anim.Modes animMode = Anim.Modes.Linear;
	public float	animPeriod = 1;
	public float	animPeriodOffset;
	public bool		animReflected = true;
	public Vector3	animMin = Vector3.zero;
	public Vector3	animMax = Vector3.one*Mathf.PI;
	public Vector3  spinSpeed = Vector3.zero;

	private Vector3 startAngles;

	void Awake()
	{
		mTransform = this.transform;
		startAngles = mTransform.localEulerAngles;
	}

	void OnEnable()
	{
		ManagedUpdateController.registerUpdate(this);
		startTime = TimeModel.Instance.timeSinceLoad(timeChannel);
		mTransform.localEulerAngles = startAngles;
		enable();
	}

	void OnDisable()
	{
		ManagedUpdateController.unregisterUpdate(this);
	}

	#region IManagedUpdate

	public void ManagedUpdate()
	{
		if (playing)
		{
			// Any nonzero spinSpeed component selects constant spin over the oscillating mode.
			if (spinSpeed.sqrMagnitude > Mathf.Epsilon)
			{
				updateTime(animPeriod, false);
				mTransform.localEulerAngles += spinSpeed * controlSpeed * TimeModel.Instance.deltaTime(timeChannel);
			}
			else
			{
				updateTime(animPeriod, animReflected);
				mTransform.localEulerAngles = updateVector(animPeriod, animMode, animReflected, animMin, animMax, animPeriodOffset);
			}
		}
	}

	#endregion
}

}
