using System.Collections;
using UnityEngine;
using Tether;

// While enabled, throws an item (Phoenix's fireball) up from below one side of the tracked camera's view
// every fireDelay seconds, so that it peaks over the middle at peakInView of the view's height, then falls
// away under gravity.
public class BallisticSpawner : MonoBehaviour {
	public GameObject itemPrefab;
	public float fireDelay = 2f;
	[Range(0f, 1f)]
	public float peakInView = 0.6f;
	public float lifeTime = 4f;
	public float edgeMargin = 0.5f;
	[Tooltip("How far from the middle (of the half width) items start; they peak over the middle")]
	public float spread = 0.5f;

	private IBallisticSpawnerDelegate spawnDelegate;
	private ColorSwitchCamera trackedCamera;
	private PrefabPool pool;
	private bool active;
	private float nextFire;

	public void setDelegate(IBallisticSpawnerDelegate newDelegate) {
		spawnDelegate = newDelegate;
	}

	public void trackCamera(ColorSwitchCamera cam) {
		trackedCamera = cam;
	}

	public void enable() {
		active = true;
		nextFire = 0f;
	}

	public void disable() {
		active = false;
	}

	public bool isActive() {
		return active;
	}

	// stops firing and takes back every item in flight
	public void reset() {
		disable();
		if (pool != null) {
			pool.deactivateAll();
		}
	}

	void Update() {
		if (!active || trackedCamera == null || itemPrefab == null) {
			return;
		}
		nextFire -= Time.deltaTime;
		if (nextFire <= 0f) {
			nextFire = fireDelay;
			fire();
		}
	}

	private void fire() {
		Vector2 vert = trackedCamera.getVisibleBounds();
		Vector2 horz = trackedCamera.getVisibleBoundsHorizontal();
		float centre = (horz.x + horz.y) * 0.5f;
		float side = RandomModel.Bool() ? 1f : -1f;
		Vector3 pos = new Vector3(centre + side * (horz.y - centre) * spread, vert.x - edgeMargin, 0f);

		if (pool == null) {
			pool = new PrefabPool(transform);
		}
		GameObject item = pool.getInstance(itemPrefab);
		item.transform.position = pos;
		Rigidbody2D rb = item.GetComponent<Rigidbody2D>();
		if (rb != null) {
			// v^2 = 2gh to rise from below the view to its peak, over the middle of the view
			float rise = edgeMargin + (vert.y - vert.x) * peakInView;
			float gravity = Mathf.Abs(Physics2D.gravity.y * rb.gravityScale);
			float up = Mathf.Sqrt(2f * gravity * rise);
			rb.position = pos;
			rb.velocity = new Vector2((centre - pos.x) * gravity / up, up);
		}
		StartCoroutine(despawnLater(item));
		if (spawnDelegate != null) {
			spawnDelegate.itemSpawned(this, item);
		}
	}

	private IEnumerator despawnLater(GameObject item) {
		yield return new WaitForSeconds(lifeTime);
		item.Deactivate();
	}
}
