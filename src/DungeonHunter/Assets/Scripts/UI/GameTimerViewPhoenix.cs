/*
 * Drives a power meter that fills a bar from the bottom and moves an icon between two positions
 * according to a 0 to 1 power value. configureSteps switches the layout for one, two or three
 * steps. It saves the inspector layout on its first call so the three-step layout can be restored
 * later. setPower either sets the position at once or animates to it, with separate times and
 * easing for rising and falling. The remaining methods toggle an active-state image and a pulse
 * effect.
 */
using UnityEngine;
using Tether;

public class GameTimerViewPhoenix : MonoBehaviour {

	public RectTransform pip1;
	public RectTransform pip2 ;

	public UnityEngine.UI.Image powerSlider;
	public UnityEngine.UI.Image phoenixActive;
	public UnityEngine.UI.Image collectFlash;

	public AnimAutoPulse collectFlashPulse;

	public Transform sliderIcon;

	public RectTransform outerParent;	// resize for power level
	
	[Header("1 Fireball layout")]
	public float sliderHeightMax_1Ball;			// the maximum height to which we grow the slider
	public Vector3 iconPosMin_1Ball;		// the minimum position of the slider icon

	[Header("2 Fireball layout")]
	public float sliderHeightMax_2Ball;			// the maximum height to which we grow the slider
	public Vector3 iconPosMin_2Ball;		// the minimum position of the slider icon

	[Header("3 Fireball layout (default)")]
	public float sliderHeightMax;			// the maximum height to which we grow the slider
	public Vector3 iconPosMin;		// the minimum position of the slider icon

	public Vector3 iconPosMax;		// the maximum position of the slider icon

	/// <summary>
	/// The x and y components give the outer frame size for the one-step and two-step layouts.
	/// </summary>
	public Vector3 stepWidth = new Vector3(100f, 125f, 150f);
	public Vector3 stepHeight = new Vector3(100f, 125f, 150f);

	private float sliderPos = 0f;		// (from 0 to 1)

	private bool defaultLayoutSaved = false;
	private float defaultSliderHeightMax;
	private Vector3 defaultIconPosMin;
	private Vector2 defaultPip1AnchorMin;
	private Vector2 defaultPip1AnchorMax;
	private Vector2 defaultOuterSize;

	public float animTimeRaise = 0.5f;
	public float animTimeLower = 0.2f;

	public Anim.Modes animModeRaise = Tether.Anim.Modes.EaseOut;
	public Anim.Modes animModeLower = Tether.Anim.Modes.EaseIn;

	public void configureSteps (int newSteps) {
		// The first call records the inspector layout as the three-step default, before any branch
		// below overwrites sliderHeightMax, iconPosMin or pip1's anchors.
		if (!this.defaultLayoutSaved) {
			this.defaultSliderHeightMax = this.sliderHeightMax;
			this.defaultIconPosMin = this.iconPosMin;
			this.defaultPip1AnchorMin = this.pip1.anchorMin;
			this.defaultPip1AnchorMax = this.pip1.anchorMax;
			this.defaultOuterSize = outerParent.sizeDelta;
			this.defaultLayoutSaved = true;
		}

		if (newSteps <= 1) {
			this.pip1.gameObject.Deactivate();
			this.pip2.gameObject.Deactivate();

			this.sliderHeightMax = this.sliderHeightMax_1Ball;
			this.iconPosMin = this.iconPosMin_1Ball;
			outerParent.sizeDelta = new Vector2(stepWidth.x, stepHeight.x);
		} else if (newSteps == 2) {
			this.pip2.gameObject.Deactivate();
			this.pip1.gameObject.Activate();

			// With two steps, the single visible pip is anchored to the centre of its parent.
			this.pip1.anchorMin = Vector2.one * 0.5f;
			this.pip1.anchorMax = Vector2.one * 0.5f;
		
			this.sliderHeightMax = this.sliderHeightMax_2Ball;
			this.iconPosMin = this.iconPosMin_2Ball;
			outerParent.sizeDelta = new Vector2(stepWidth.y, stepHeight.y);
		} else {	// restore the default layout, which is set up to go to 3
			this.pip1.gameObject.Activate();
			this.pip2.gameObject.Activate();

			this.pip1.anchorMin = this.defaultPip1AnchorMin;
			this.pip1.anchorMax = this.defaultPip1AnchorMax;

			this.sliderHeightMax = this.defaultSliderHeightMax;
			this.iconPosMin = this.defaultIconPosMin;
			outerParent.sizeDelta = this.defaultOuterSize;
		}

		// Each layout change also empties the meter, because sliderHeightMax and iconPosMin may
		// now differ.
		setSlidersToPos(0f);
	}

	public void reset () {
		setSlidersToPos(0f);
		this.phoenixActive.gameObject.Deactivate();
		
		collectFlashPulse.stop();
	}

	public void flashThing () {
		collectFlashPulse.play();
	}

	public void setPower (float powerPct, bool animated) {
		// Stopping running coroutines cancels an earlier animation, so the new one starts from
		// whatever sliderPos that animation had reached.
		this.StopAllCoroutines();

		if (animated) {
			float pctStart = this.sliderPos;
			float pctEnd = powerPct;
			
			float animTime;
			Anim.Modes mode;

			// An equal value takes the lowering time and easing.
			if (powerPct > this.sliderPos) {		// raising the pips
				animTime = this.animTimeRaise;
				mode = this.animModeRaise;
			} else {		// lowering them
				animTime = this.animTimeLower;
				mode = this.animModeLower;
			}

			StartCoroutine(Anim.interp(animTime, 0f, mode, 
				delegate (float pct) {
					float pos = Mathf.Lerp(pctStart, pctEnd, pct);
					setSlidersToPos(pos);
				},
				null, 
				null
			));	
		} else {
			setSlidersToPos(powerPct);
		}
	}

	private void setSlidersToPos (float newPos) {
		sliderPos = newPos;

		// The bar grows from the bottom edge; for example, pos 0.5 with sliderHeightMax 200 gives
		// a 100-unit bar. Vector3.Lerp clamps the icon's t to 0 to 1, but the height is not
		// clamped.
		float newHeight = this.sliderPos * this.sliderHeightMax;
		powerSlider.rectTransform.SetInsetAndSizeFromParentEdge(RectTransform.Edge.Bottom, 0, newHeight);

		Vector3 newPos3d = Vector3.Lerp(this.iconPosMin, this.iconPosMax, this.sliderPos);
		sliderIcon.localPosition = newPos3d;
	}

	public void setPhoenixActive () {
		this.phoenixActive.gameObject.Activate();
	}

	public void setPhoenixInactive () {
		this.phoenixActive.gameObject.Deactivate();
	}
}
