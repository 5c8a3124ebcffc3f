using UnityEngine;

// Gives a particle system's material the texture of a sprite (e.g. the ball's skin for its respawn burst).
public class ParticleSystemMaterialUpdate : MonoBehaviour {

	public ParticleSystemRenderer psRenderer;

	public void updateWithSprite(Sprite sprite) {
		if (psRenderer == null) {
			psRenderer = GetComponent<ParticleSystemRenderer>();
		}
		if (psRenderer != null && sprite != null) {
			psRenderer.material.mainTexture = sprite.texture;
		}
	}
}
