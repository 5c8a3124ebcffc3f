using System.Collections.Generic;
using UnityEngine;
using Tether;

// Where the Valentines ball waits, aimed the way the point faces. Its targets are the level's standing
// bricks, nearest first; the ball takes the colour of the nearest.
public class ValentinesSpawnPoint : MonoBehaviour {
	public static List<ValentinesSpawnPoint> spawnPoints = new List<ValentinesSpawnPoint>();

	private List<LevelItemValentinesBrick> activeTargets = new List<LevelItemValentinesBrick>();

	public static void ResetSpawnPoints() {
		foreach (ValentinesSpawnPoint point in spawnPoints) {
			point.activeTargets.Clear();
			foreach (LevelItemBrick brick in LevelItemBrick.ActiveBricks) {
				LevelItemValentinesBrick target = brick as LevelItemValentinesBrick;
				if (target != null && !target.destroyed) {
					point.activeTargets.Add(target);
				}
			}
			Vector3 from = point.transform.position;
			point.activeTargets.Sort((a, b) => (a.getBrickPosition() - from).sqrMagnitude.CompareTo((b.getBrickPosition() - from).sqrMagnitude));
		}
	}

	public static void removeFromActiveTargets(LevelItemValentinesBrick brick) {
		foreach (ValentinesSpawnPoint point in spawnPoints) {
			point.activeTargets.Remove(brick);
		}
	}

	void OnEnable() {
		spawnPoints.Add(this);
	}

	void OnDisable() {
		spawnPoints.Remove(this);
	}

	public bool hasActiveTargets() {
		return activeTargets.Exists(b => !b.destroyed);
	}

	// the colour of the nearest standing target, None without one
	public ColorModel.Preset getNextBallColor() {
		LevelItemValentinesBrick target = activeTargets.Find(b => !b.destroyed);
		return target != null ? target.getColorType() : ColorModel.Preset.None;
	}
}
