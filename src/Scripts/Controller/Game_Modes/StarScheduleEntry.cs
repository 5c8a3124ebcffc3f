using UnityEngine;

// A star a mode may drop, and the chance (%) that it is the one.
[System.Serializable]
public class StarScheduleEntry {
	public GameObject prefab;
	public float dropChancePct = 100f;
}
