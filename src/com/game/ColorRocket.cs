using UnityEngine;
using Tether;

// A rocket powerup: flies up from where it is launched and explodes on the first brick it meets, doing it its damage.
public class ColorRocket : MonoBehaviour {
	public float speed = 12f;
	public float lifeTime = 3f;

	private ICollideGameDelegate gameDelegate;
	private float timeLeft;

	public void launch(ICollideGameDelegate del, Transform from) {
		gameDelegate = del;
		transform.position = new Vector3(from.position.x, from.position.y, transform.position.z);
		timeLeft = lifeTime;
	}

	void Update() {
		transform.position += Vector3.up * speed * Time.deltaTime;
		timeLeft -= Time.deltaTime;
		if (timeLeft <= 0) {
			gameObject.Deactivate();
		}
	}

	void OnTriggerEnter2D(Collider2D other) {
		LevelItemBrick brick = other.GetComponentInParent<LevelItemBrick>();
		if (brick == null) {
			return;
		}
		if (gameDelegate != null) {
			gameDelegate.brickDamaged(brick, GetComponent<ObstacleDamageModel>());
			gameDelegate.rocketExploded(this);
		}
		gameObject.Deactivate();
	}
}
