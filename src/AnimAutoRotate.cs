/*
 * Rotates the object by blending its local Euler angles between animMin and animMax over
 * animPeriod, driven by managed updates while playing. updateTime moves a local clock forward and,
 * when reflected, back again, bouncing off each end. getOffsetTime then shifts that clock by a
 * fraction of the period, so several instances can run out of phase. The shifted time passes
 * through the easing mode to give the blend fraction.
 */
using UnityEngine;
using Tether;

public class AnimAutoRotate : AnimAutoBase, IManagedUpdate
{
	public Anim.Modes	animMode = Anim.Modes.Linear;
	public float		animPeriod = 1;
	public float		animPeriodOffset;
	public AnimationCurve animCurve;
	public bool			animReflected = true;
	public Vector3		animMin = Vector3.zero;
	public Vector3		animMax = Vector3.one;

	/// <summary>
	/// True while the clock runs from animPeriod back toward zero.
	/// </summary>
	private bool    	animReverse;
	private float		localTime;

	public override void play()
	{
		base.play();

		localTime = 0;
		animReverse = false;
	}
	#region MonoBehaviour

	void OnEnable()
	{
		ManagedUpdateController.registerUpdate(this);
		enable();
	}

	void OnDisable()
	{
		ManagedUpdateController.unregisterUpdate(this);
	}

	#endregion

	#region IManagedUpdate

	public void ManagedUpdate()
	{
		if (playing)
		{
			updateTime();
			updateRotate();
		}
	}
	#endregion

	void updateTime()
	{
		if (animReverse)
		{
			localTime -= TimeModel.Instance.deltaTime(timeChannel);

			if (localTime <= 0)
			{
				if (looping)
				{
					localTime = -localTime;
					animReverse = false;
				}
				else
				{
					stop();
				}
			}
		}
		else
		{
			localTime += TimeModel.Instance.deltaTime(timeChannel);

			if (localTime >= animPeriod)
			{
				if (animReflected)
				{
					// Overshoot past the end is folded back: with period 1 and localTime 1.1, the
					// clock becomes 0.9 and now runs in reverse.
					localTime = animPeriod - (localTime - animPeriod);
					animReverse = true;
				}
				else if (!looping)
				{
					stop();
				}
			}
		}
	}

	float getOffsetTime()
	{
		float t = localTime;
		// animPeriodOffset is a fraction of the period: an offset of 0.25 with period 2 shifts the
		// clock by 0.5.
		float offset = (animPeriod * animPeriodOffset);

		if (animReverse)
		{
			t -= offset;

			if (t <= 0)
			{
				t = -t;
			}
		}
		else
		{
			t += offset;

			if (t >= animPeriod)
			{
				if (animReflected)
				{
					// Forward example: with period 1, localTime 0.9 and offset 0.25, t becomes
					// 1.15 and folds back to 0.85.
					t = animPeriod - (t - animPeriod);
				}
				else
				{
					// When the clock is not reflected and keeps looping, localTime grows past
					// animPeriod, and this modulo is what wraps it.
					t %= animPeriod;
				}
			}
		}

		return t;
	}

	void updateRotate()
	{
		float adjTime = getOffsetTime();
		float pct = Anim.getPct(adjTime, animPeriod, animMode, animCurve);
		mTransform.localEulerAngles = Vector3.LerpUnclamped(animMin, animMax, pct);
	}
}
