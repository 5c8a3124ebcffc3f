/*
 * Paints a particle system with four ColorModel presets (blue, gold, pink and purple) as a
 * start-color gradient. If colorTrails is set, the same gradient colors the trails. The gradient
 * is rebuilt on each enable and on each updateColor call, and it replaces whatever start color was
 * set before.
 */
using UnityEngine;
using UnityEngine.Assertions;
using Tether;
using static Tether.Extensions;
using Tether.Assertions;
using Tether.UI;

public class ParticleSystemRecolor4: MonoBehaviour, IColorControl {

	public ParticleSystem ps;

	public bool colorTrails = true;

	void Awake() {
		if (ps == null) {
			ps = this.gameObject.GetComponent<ParticleSystem>();
		}
	}

	void OnEnable() {
		updateColor();
	}

	public void updateColor() {
		var main = ps.main;
		var mmg = main.startColor;

		Gradient grad = new Gradient();

		var blue = ColorModel.getColor(ColorModel.Preset.Blue);
		var gold = ColorModel.getColor(ColorModel.Preset.Gold);
		var pink = ColorModel.getColor(ColorModel.Preset.Pink);
		var purple = ColorModel.getColor(ColorModel.Preset.Purple);

		// Each preset fills a quarter of the range. Key pairs 0.001 apart give near-hard steps
		// instead of blends: 0.249 is still blue and 0.25 is gold.
		GradientColorKey[] colorKeys = new GradientColorKey[] {
			new GradientColorKey(blue, 0.0f), 
			new GradientColorKey(blue, 0.249f),
			new GradientColorKey(gold, 0.25f), 
			new GradientColorKey(gold, 0.499f),
			new GradientColorKey(pink, 0.5f), 
			new GradientColorKey(pink, 0.749f),
			new GradientColorKey(purple, 0.75f), 
			new GradientColorKey(purple, 1.0f),
		};

		GradientAlphaKey[] alphaKeys = new GradientAlphaKey[] { 
			new GradientAlphaKey(1.0f, 0.0f), 
			new GradientAlphaKey(1.0f, 1.0f)
		};

		// Eight color keys is the most a Unity gradient accepts.
		grad.SetKeys(colorKeys, alphaKeys);

		mmg.gradient = grad;
		main.startColor = mmg;

		if (colorTrails) {
			var trails = ps.trails;
			trails.colorOverTrail = grad;
		}
	}
}
