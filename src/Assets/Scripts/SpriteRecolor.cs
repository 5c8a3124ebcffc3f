/*
 * Tints a sprite with a ColorModel preset, or its unscrambled variant, and keeps the sprite's
 * alpha. setAlpha fades it by blending toward the camera background color. It blends from
 * baseColor, which only updateColor sets.
 */
using UnityEngine;
using Tether;
using static Tether.Extensions;
using Tether.UI;

public class SpriteRecolor : MonoBehaviour, IColorControl, IFadeControl {

	public ColorModel.Preset colorType;

	public SpriteRenderer sprite;
	Color baseColor;
	public bool unscramble;
	public bool manageAlpha = true;

	void Awake ()
	{
		if (sprite == null) {
			sprite = this.gameObject.GetComponent<SpriteRenderer>();
		}
	}

	void OnEnable() {
		if (sprite != null) updateColor();
	}
	
	public void updateColor() {
		if (unscramble) {
			baseColor = ColorModel.getUnscrambledColor(colorType);
		} else {
			baseColor = ColorModel.getColor(colorType);
		}

		if (sprite != null) {
			sprite.color = Colors.alpha(baseColor, sprite.color.a);
		}
	}

	public void adoptColor (ColorModel.Preset newType) {
		colorType = newType;
		updateColor ();
	}

	public void setAlpha(float newAlpha) {
		if (!manageAlpha) return;

		var backColor = ColorSwitchCamera.getBackgroundColor();
		// With newAlpha 0.5 the color is the midpoint between baseColor and the background.
		var showColor = Color.Lerp (baseColor, backColor, 1.0f-newAlpha);
		if (sprite != null) {
			// Only below 0.1 does the sprite also turn transparent. Above that it stays opaque and
			// fades by color alone.
			if (newAlpha < 0.1f) {
				sprite.color = Colors.alpha(showColor, newAlpha);
			} else {
				sprite.color = Colors.alpha(showColor, 1.0f);
			}
		}
	}
}
