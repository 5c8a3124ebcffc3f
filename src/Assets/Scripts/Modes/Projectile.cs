using System.Collections.Generic;
using UnityEngine;
using Tether;

// A thing fired across the view (a lava rock); all of those in flight go away when a game starts over.
public class Projectile : MonoBehaviour {
	static List<Projectile> active = new List<Projectile>();

	public static void resetAll() {
		foreach (Projectile p in active.ToArray()) {
			p.gameObject.Deactivate();
		}
	}

	void OnEnable() {
		active.Add(this);
	}

	void OnDisable() {
		active.Remove(this);
	}
}
