/*
 * Plays a one-shot pulse: it blends a set of sprites and UI graphics from colorMin to colorMax
 * while scaling the object from scaleMinMax.x to scaleMinMax.y, then snaps back to the minimum
 * state. play restarts a coroutine that runs its own clock on the level time channel, and stop
 * cancels it. When a color preset is set, it replaces the RGB of that end's color and keeps the
 * existing alpha.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using Tether;

public class AnimAutoPulse : AnimAutoBase, IColorControl
{
	public Anim.Modes		animMode = Anim.Modes.Linear;
	public float			animTime = 1;
	public AnimationCurve	animCurve;
	public Color			colorMin = Colors.white(1);
	public Color			colorMax = Colors.white(1);
	public Vector2			scaleMinMax = Vector2.one;
	public ColorModel.Preset colorTypeMin;
	public ColorModel.Preset colorTypeMax;
	public SpriteRenderer[]	sprites;
	public Graphic[]		graphics;
	private float			localTime;

	void Start()
	{
		reset();
	}

	public override void play()
	{
		base.play();

		StopAllCoroutines();
		StartCoroutine(updateAnim());
	}

	public override void stop()
	{
		base.stop();
		StopAllCoroutines();
	}

	public void updateColor()
	{
		if (colorTypeMin != ColorModel.Preset.None)
		{
			Color c = ColorModel.getColor(colorTypeMin, false);
			colorMin = Colors.alpha(c, colorMin.a);
		}

		if (colorTypeMax != ColorModel.Preset.None)
		{
			Color c = ColorModel.getColor(colorTypeMax, false);
			colorMax = Colors.alpha(c, colorMax.a);
		}
		
		reset();
	}

	public void adoptColor(ColorModel.Preset newType)
	{
		// Only ends that already use a preset take the new one. An end left at None keeps its
		// fixed color.
		if (colorTypeMin != ColorModel.Preset.None)
		{
			colorTypeMin = newType;
		}

		if (colorTypeMax != ColorModel.Preset.None)
		{
			colorTypeMax = newType;
		}
		
		updateColor();
	}

	IEnumerator updateAnim()
	{
		localTime = 0;
		reset();

		// Time advances after the yield, so the first frame shows the reset state. Once localTime
		// reaches animTime, one more frame passes before the final reset.
		while (localTime < animTime)
		{
			yield return null;

			localTime += TimeModel.Instance.deltaTime(TimeModel.Channel.Level);

			float time = Anim.getPct(localTime, animTime, animMode, animCurve);
			setAllColors(Color.LerpUnclamped(colorMin, colorMax, time));
			mTransform.localScale = Vector3.one * Mathf.LerpUnclamped(scaleMinMax.x, scaleMinMax.y, time);
		}

		yield return null;

		reset();
	}

	public override void reset()
	{
		base.reset();

		setAllColors(colorMin);	
		// mTransform may still be null here, so it falls back to this object's transform.
		if (mTransform == null)
		{
			mTransform = this.transform;
		}
		mTransform.localScale = Vector3.one * scaleMinMax.x;
	}

	private void setAllColors(Color newColor)
	{
		// Null entries are skipped, but both arrays themselves must be non-null.
		for (int n = 0; n < sprites.Length; n++)
		{
			if (sprites[n] != null)
			{
				sprites[n].color = newColor;
			}
		}

		for (int n = 0; n < graphics.Length; n++)
		{
			if (graphics[n] != null)
			{
				graphics[n].color = newColor;
			}
		}
	}
}
