using UnityEngine;
using Tether;

// The burst of light round a colour-cycling obstacle, in the colour it shows now.
public class ObstacleAnimStarburst : MonoBehaviour {
	public SpriteRenderer[] sprites = new SpriteRenderer[0];
	public ParticleSystem burst;

	public void setBurstFxColor(ColorModel.Preset color) {
		Color c = ColorModel.getColor(color);
		foreach (SpriteRenderer sprite in sprites) {
			if (sprite != null) {
				sprite.color = c.alpha(sprite.color.a);
			}
		}
		if (burst != null) {
			burst.gameObject.RecolorParticles(c);
		}
	}
}
