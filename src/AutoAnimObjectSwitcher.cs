/*
 * Shows one object from toggleObjects at a time, chosen from the eased position within a period.
 * The list is stepped through forward and, when reflected, back again. Each managed update
 * advances a local clock on the chosen time channel, shifts it by the period offset, eases it and
 * maps the result to an index. Objects are activated or deactivated only when that index changes.
 */
using UnityEngine;
using Tether;

public class AutoAnimObjectSwitcher : MonoBehaviour, IManagedUpdate
{
	public GameObject[]	toggleObjects;
	public TimeModel.Channel		timeChannel = TimeModel.Channel.Level;
	public Anim.Modes	animMode = Anim.Modes.Linear;
	public float		animPeriod = 1;
	public float		animPeriodOffset;
	public AnimationCurve animCurve;
	public bool			animReflected = true;

	/// <summary>
	/// Starting at -1 makes the first update always run the activation pass.
	/// </summary>
	private int 		activeObject = -1;
	private bool    	animReverse;
	private float		localTime;

	private void resetTime()
	{
		localTime = 0;
		animReverse = false;
	}

	void OnEnable()
	{
		ManagedUpdateController.registerUpdate(this);
		resetTime();
	}

	void OnDisable()
	{
		ManagedUpdateController.unregisterUpdate(this);
	}

	#region IManagedUpdate

	public void ManagedUpdate()
	{
		if (animReverse)
		{
			localTime -= TimeModel.Instance.deltaTime(timeChannel);

			if (localTime <= 0)
			{
				localTime = -localTime;
				animReverse = false;
			}
		}
		else
		{
			localTime += TimeModel.Instance.deltaTime(timeChannel);

			// Nothing stops this clock. Without reflection it keeps growing, and only
			// getOffsetTime wraps it back into the period.
			if (localTime >= animPeriod && animReflected)
			{
				localTime = animPeriod - (localTime - animPeriod);
				animReverse = true;
			}
		}

		float adjTime = getOffsetTime();
		float pct = Anim.getPct(adjTime, animPeriod, animMode, animCurve);
		// With 4 objects, pct 0.6 gives floor(2.4) = 2. pct 1 gives 4 % 4 = 0, so the end of the
		// period maps to the first object. The array must not be empty, or the modulo divides by
		// zero.
		int i = Mathf.FloorToInt(pct * toggleObjects.Length) % toggleObjects.Length;

		if (activeObject != i)
		{	
			activeObject = i;
			for (int n = 0; n < toggleObjects.Length; n++)
			{
				if (n == i)
				{
					if (toggleObjects[n] != null)
					{
						toggleObjects[n].Activate();
					}
				}
				else
				{
					if (toggleObjects[n] != null)
					{
						toggleObjects[n].Deactivate();
					}
				}
			}
		}
	}

	#endregion

	float getOffsetTime()
	{
		float t = localTime;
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
					// Reflected overshoot folds back: with period 1 and t 1.2, the result is 0.8.
					t = animPeriod - (t - animPeriod);
				}
				else
				{
					t %= animPeriod;
				}
			}
		}

		return t;
	}
}
