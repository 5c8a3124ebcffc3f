/*
 * Moves the object's direct children along a horizontal line, each a fixed step apart in phase, so
 * they travel like a repeating conveyor. When the object is enabled, it caches the children once,
 * registers for managed updates and records a start time. Each managed update turns elapsed time
 * into an eased fraction of the period, mirrored on odd periods when reflected, and then places
 * every child from that shared fraction. Child positions are written in local space with z forced
 * to zero.
 */
using UnityEngine;
using Tether;

public class AnimAutoPathMover : AnimAutoBase, IManagedUpdate
{
	public enum PathType
	{
		Line
	}

	public Anim.Modes		animMode = Anim.Modes.Linear;
	public AnimationCurve	animCurve;
	public float			animPeriod = 1;
	public bool				animReflected = true;
	public Vector3			animMax;
	public Vector3			animMin;
	/// <summary>
	/// Eased fraction of the current period: advanceTime writes it and updatePathLine reads it.
	/// </summary>
	private float			curLocalTime;
	
	[Header("Path Movement Algorithm")]
	public PathType			pathType;

	private Transform[]		children;

	void OnDisable()
	{
		ManagedUpdateController.unregisterUpdate(this);
	}

	public void ManagedUpdate()
	{
		updatePath();
	}

	protected void init()
	{
		// Children are gathered only once, so children added or removed later are not picked up.
		if (children != null)
		{
			return;
		}

		int count = this.transform.childCount;
		children = new Transform[count];
		for (int n = 0; n < count; n++)
		{
			children[n] = this.transform.GetChild(n);
		}
	}

	void OnEnable()
	{
		ManagedUpdateController.registerUpdate(this);

		init();
		enable();
		startTime = TimeModel.Instance.fixedTimeSinceLoad(timeChannel);
		curLocalTime = 0;
	}

	void advanceTime()
	{
		if (!playing)
		{
			return;
		}

		float totalTime = TimeModel.Instance.timeSinceLoad(timeChannel) - startTime;

		float curTime = totalTime % animPeriod;

		if (animReflected)
		{
			// Odd periods run backwards. With animPeriod 2 and totalTime 3, periodCount is 1,
			// curTime is 1, and the eased input is 2 - 1 = 1.
			int periodCount = Mathf.FloorToInt(totalTime / animPeriod);
			bool dir = (periodCount & 1) == 1;
			if (dir)
			{
				curLocalTime = Anim.getPct(animPeriod - curTime, animPeriod, animMode, animCurve);
			}
			else
			{
				curLocalTime = Anim.getPct(curTime, animPeriod, animMode, animCurve);
			}
		}
		else
		{
			curLocalTime = Anim.getPct(curTime, animPeriod, animMode, animCurve);
		}
	}

	public void updatePath()
	{
		if (!enabled || children == null || children.Length <= 0)
		{
			return;
		}

		advanceTime();
		applyUpdate();
	}

	protected void applyUpdate()
	{
		if (!enabled || children == null || children.Length <= 0)
		{
			return;
		}

		switch (pathType)
		{
			case PathType.Line:
				updatePathLine();
				break;

			default:
				break;
		}
	}

	void updatePathLine()
	{
		// Each child is one step of 1/count further along the cycle. With 4 children and
		// curLocalTime 0.9, the phases after wrapping are 0.9, 0.15, 0.4 and 0.65.
		float inc = 1f / children.Length;
		float offset = 0f;

		for (int n = 0; n < children.Length; n++)
		{
			float t = (offset + curLocalTime) % 1f;
			// Maps phase 0..1 to -1..1, so x sweeps from -animMax.x to animMax.x. For example,
			// phase 0.25 gives u = -0.5, and y stays at animMin.y.
			float u = Mathf.LerpUnclamped(-1f, 1f, t);
			moveChild(n, new Vector2(animMax.x * u, animMin.y));
			offset += inc;
		}
	}

	void moveChild(int i, Vector2 localPos)
	{
		children[i].localPosition = new Vector3(localPos.x, localPos.y, 0f);
	}
}
