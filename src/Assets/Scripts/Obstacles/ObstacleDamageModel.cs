using UnityEngine;

// The damage a ball does to the bricks it hits.
public class ObstacleDamageModel : MonoBehaviour {
	public int damage = 1;
	public bool forceKill;
}
