using UnityEngine;

// The trail the player has chosen for the ball; none until one is chosen.
public class TrailModel {
	public static TrailModel Instance = new TrailModel();

	public class TrailItem {
		public GameObject trailPrefab;
		public GameObject tapFxPrefab;
		public bool tintTrail = true;
	}

	public TrailItem customTrail;

	public TrailItem getCustomTrail() {
		return customTrail;
	}
}
