/*
 * spawnFromScreen turns an edge into a start point edgeMargin outside the camera's view and a
 * straight inward velocity of speed. The projectile comes from a pool made on first use under this
 * spawner, and a coroutine deactivates it after lifeTime.
 */
using System.Collections;
using UnityEngine;
using Tether;

// Fires a projectile (a bat, a lava rock) across the view from one of its edges; each one
// returns to the pool after its life time.
public class ProjectileSpawner : MonoBehaviour {
	public GameObject projectilePrefab;
	[Tooltip("Delay between shots (min, max) for modes that fire on a timer")]
	public Vector2 firingTime = Vector2.zero;
	public float speed = 4f;
	public float lifeTime = 5f;
	public float edgeMargin = 1f;
	private PrefabPool pool;

	public void spawnFromScreen(FireAngle angle) {
		ColorSwitchCamera cam = ColorSwitchCamera.instance;
		if (projectilePrefab == null || cam == null) {
			return;
		}
		if (angle == FireAngle.Random) {
			// Any value this cast gives that is not Top, Bottom or Left falls to the default case
			// below and fires from the right edge.
			angle = (FireAngle)RandomModel.Range(0, 4);
		}
		Vector2 vert = cam.getVisibleBounds();
		Vector2 horz = cam.getVisibleBoundsHorizontal();
		float x = RandomModel.Range(horz.x, horz.y);
		float y = RandomModel.Range(vert.x, vert.y);
		Vector3 pos;
		Vector2 dir;
		switch (angle) {
		// With view x -3..3, y 0..10, margin 1 and speed 4, Top starts at (x, 11) and moves at (0,
		// -4).
		case FireAngle.Top:    pos = new Vector3(x, vert.y + edgeMargin, 0f); dir = Vector2.down; break;
		case FireAngle.Bottom: pos = new Vector3(x, vert.x - edgeMargin, 0f); dir = Vector2.up; break;
		case FireAngle.Left:   pos = new Vector3(horz.x - edgeMargin, y, 0f); dir = Vector2.right; break;
		default:               pos = new Vector3(horz.y + edgeMargin, y, 0f); dir = Vector2.left; break;
		}

		if (pool == null) {
			pool = new PrefabPool(transform);
		}
		GameObject projectile = pool.getInstance(projectilePrefab);
		projectile.transform.position = pos;
		Rigidbody2D rb = projectile.GetComponent<Rigidbody2D>();
		if (rb != null) {
			rb.position = pos;
			rb.velocity = dir * speed;
		}
		StartCoroutine(despawnLater(projectile));
	}

	private IEnumerator despawnLater(GameObject projectile) {
		yield return new WaitForSeconds(lifeTime);
		projectile.Deactivate();
	}
}
