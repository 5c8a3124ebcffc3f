/*
 * Recolors a particle system with one color, passed to setNewColor or read from a ColorModel
 * preset when useGameColor is set. setNewColor changes the start color and, if colorTrails is set,
 * gives the trails a flat gradient. OnEnable and updateColor do nothing unless useGameColor is
 * set.
 */
using UnityEngine;
using UnityEngine.Assertions;
using Tether;
using static Tether.Extensions;
using Tether.Assertions;
using Tether.UI;

public class ParticleSystemRecolor: MonoBehaviour, IColorControl {

	public ParticleSystem ps;

	public bool overrideAlpha = false;
	public bool colorTrails = true;

	public bool useGameColor = false;
	public ColorModel.Preset gameColor;

	public void setNewColor(Color newColor) {
		var main = ps.main;
		var mmg = main.startColor;

		if (overrideAlpha) {
			mmg.color = newColor;
		} else {
			// Keeps the current start alpha so only RGB changes, unless overrideAlpha is set.
			mmg.color = Colors.alpha (newColor, mmg.color.a);
		}

		// The start color is edited as a separate value, so it only takes effect once written back
		// here.
		main.startColor = mmg;

		if (colorTrails) {
			Gradient grad = new Gradient();
			grad.SetKeys(new GradientColorKey[] {
				new GradientColorKey(newColor, 0.0f),
				new GradientColorKey(newColor, 1.0f )
			}, new GradientAlphaKey[] {
				new GradientAlphaKey(1.0f, 0.0f),
				new GradientAlphaKey(1.0f, 1.0f)
			});

			var trails = ps.trails;
			trails.colorOverTrail = grad;
		}
	}

	void Awake() {
		if (ps == null) {
			ps = this.gameObject.GetComponent<ParticleSystem>();
		}
	}

	void OnEnable() {
		if (useGameColor) updateColor();
	}

	public void updateColor() {
		if (!useGameColor) return;

		var newColor = ColorModel.getColor(gameColor);

		setNewColor (newColor);
	}
}
