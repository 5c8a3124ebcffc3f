using UnityEngine;
using Tether;

// A player of a World Cup level: the ball is shot to its node (its target) and goes on from there.
public class LevelItemWorldCup : LevelItem {
	public Transform targetNode;

	public Vector3 getTargetPosition() {
		return targetNode != null ? targetNode.position : transform.position;
	}

	// the ball has reached this player: its node takes no more
	public void consumeObstacle() {
		foreach (Collectible node in GetComponentsInChildren<Collectible>()) {
			if (node.type == Collectible.Type.WorldCupPlayerNode) {
				node.consumeItem();
			}
		}
	}
}
