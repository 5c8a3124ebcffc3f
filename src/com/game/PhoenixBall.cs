using UnityEngine;

// A ball lit by the phoenix powerup: it breaks every brick it touches at once.
public class PhoenixBall : MonoBehaviour {
	public bool isPhoenix;

	public void SetPhoenixBall() {
		isPhoenix = true;
		ObstacleDamageModel dmg = GetComponent<ObstacleDamageModel>();
		if (dmg != null) {
			dmg.forceKill = true;
		}
	}
}
