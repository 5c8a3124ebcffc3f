using System.Collections;
using UnityEngine;
using Tether;

// The scene's shared effects.
public class FX : MonoBehaviour {
	public static FX instance;

	public GameObject levelDonePrefab;
	public GameObject starsPrefab;
	public GameObject ballExplosionPrefab;
	public GameObject implosionPrefab;
	public GameObject starPoofPrefab;
	private PrefabPool pool;

	void Awake() {
		instance = this;
		pool = new PrefabPool(transform);
	}

	// the sparkle of a collected star; inverted for a light background
	public void spawnStars(Collectible item, bool inverted) {
		GameObject fx = pool.getInstance(starsPrefab);
		if (fx != null) {
			fx.transform.position = item.getCollectPosition();
			fx.RecolorParticles(inverted ? Colors.black() : Colors.white());
		}
	}

	// the burst at the end of a level, where the given object is
	public void spawnLevelDone(Transform at) {
		GameObject fx = pool.getInstance(levelDonePrefab);
		if (fx != null) {
			fx.transform.position = at.position;
		}
	}

	// the burst of a ball that leaves play, where it is; inverted for a light background
	public void spawnBallExplosion(Transform at, bool inverted) {
		spawnAt(ballExplosionPrefab, at.position, inverted);
	}

	// the burst that draws in to where a ball comes back
	public IEnumerator spawnImplosion(Vector3 at, bool inverted) {
		spawnAt(implosionPrefab, at, inverted);
		yield return null;
	}

	void spawnAt(GameObject prefab, Vector3 at, bool inverted) {
		GameObject fx = pool.getInstance(prefab);
		if (fx != null) {
			fx.transform.position = at;
			fx.RecolorParticles(inverted ? Colors.black() : Colors.white());
		}
	}

	// the puff of a star that goes away uncollected
	public void spawnStarPoof(Vector3 at) {
		GameObject fx = pool.getInstance(starPoofPrefab);
		if (fx != null) {
			fx.transform.position = at;
		}
	}
}
