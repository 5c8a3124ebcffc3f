using UnityEngine;

// The game's random numbers, one source for all.
public static class RandomModel {
	public static float Range(float min, float max) {
		return Random.Range(min, max);
	}

	public static int Range(int min, int max) {
		return Random.Range(min, max);
	}

	public static float Value() {
		return Random.value;
	}

	public static bool Bool() {
		return Random.value < 0.5f;
	}
}
