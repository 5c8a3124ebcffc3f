/*
 * Flies a reward image from a jittered start point to a target, growing and fading along the way,
 * then deactivates itself and runs an optional callback. fly(true, ...) sets up and starts the
 * flight. Update interpolates position with moveMode, and both size and alpha with fadeMode, over
 * lifetime, using Time.timeSinceLevelLoad. fly(false) only hides the image by setting its alpha to
 * zero.
 */
using UnityEngine;
using UnityEngine.UI;
using Tether;
using System;

public class AnimRewardStar : MonoBehaviour 
{
	public Anim.Modes	moveMode = Anim.Modes.EaseIn;
	public Anim.Modes	fadeMode = Anim.Modes.Linear;
	public float		flyTime;
	public float 		lifetime = 1;
	public Vector3 		origin;
	public Vector3 		destination;
	public float		initialSize = 0.5f;
	public float		finalSize = 1;
	public Image		image;
	public float		initialAlpha;
	public float		finalAlpha = 1;
	public float		startTime;
	public bool			running;
	private Action		onComplete;
	
	void Start()
	{
		// Hides the image at start so it stays invisible until a flight begins.
		fly(false, null, null, null);
	}

	void Update()
	{
		if (running)
		{
			float elapsedTime = Time.timeSinceLevelLoad - startTime;

			// Mathf.Lerp and Vector3.Lerp clamp their fraction, so values at or past lifetime hold
			// at their final settings.
			float flyPct = Anim.getPct(elapsedTime, lifetime, moveMode, null);
			float fadePct = Anim.getPct(elapsedTime, lifetime, fadeMode, null);

			setSize(Mathf.Lerp(initialSize, finalSize, fadePct));
			setAlpha(Mathf.Lerp(initialAlpha, finalAlpha, fadePct));

			this.transform.position = Vector3.Lerp(origin, destination, flyPct);

			if (elapsedTime >= lifetime)
			{
				//	shut it down
				fly(false, null, null, null);
				gameObject.Deactivate();

				//	and call back
				if (onComplete != null)
				{
					// The callback runs after the object is deactivated.
					onComplete();
				}
			}
		}
	}

	void setSize(float sz)
	{
		this.transform.localScale = new Vector3(sz, sz, sz);
	}
	
	void setAlpha(float a)
	{
		image.color = new Color(1f, 1f, 1f, a);
	}

	public void fly(bool state, Transform from = null, Transform to = null, System.Action completion = null)
	{
		if (state)
		{
			// When state is true, from and to must be non-null. The start point is jittered by up
			// to 0.5 units in x and y around from.
			Vector2 p = UnityEngine.Random.insideUnitCircle * 0.5f;
			origin = from.position + new Vector3(p.x, p.y, 0);
			destination = to.position;
			startTime = Time.timeSinceLevelLoad;
			running = true;
			onComplete = completion;

			setSize(initialSize);
			setAlpha(initialAlpha);
			this.transform.position = origin;
		}
		else
		{
			setAlpha(0);
		}
	}
}
