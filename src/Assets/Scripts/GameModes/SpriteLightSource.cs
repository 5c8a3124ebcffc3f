using System.Collections.Generic;
using UnityEngine;

// A sprite that gives light where the camera's sprite lighting darkens the rest (the fireflies' glow);
// the active ones are listed for the mode to brighten or dim.
public class SpriteLightSource : MonoBehaviour {
	public static List<SpriteLightSource> spriteLightSources = new List<SpriteLightSource>();

	void OnEnable() {
		spriteLightSources.Add(this);
	}

	void OnDisable() {
		spriteLightSources.Remove(this);
	}
}
