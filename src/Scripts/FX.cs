using UnityEngine;
using Tether;

// The scene's shared effects.
public class FX : MonoBehaviour {
	public static FX instance;

	public GameObject levelDonePrefab;
	private PrefabPool pool;

	void Awake() {
		instance = this;
		pool = new PrefabPool(transform);
	}

	// the burst at the end of a level, where the given object is
	public void spawnLevelDone(Transform at) {
		GameObject fx = pool.getInstance(levelDonePrefab);
		if (fx != null) {
			fx.transform.position = at.position;
		}
	}
}
