using UnityEngine;
using Tether;

// The start of a Ghost level: the first stretch of the line, where on it the ball rests, and the level's own
// settings for the little ghost that runs ahead and the big one that chases (none: the mode's defaults).
public class LevelItemStartGhost : LevelItemStart, ILevelItemLineDelegate {
	public BezierSpline path;
	public float lineStartDistance = 2f;
	public RunnerChaser littleGhostRunner;
	public RunnerChaser bigGhostChaser;

	public LevelItem getItem() {
		return this;
	}

	public float getLineLength() {
		return path.getLength();
	}

	public Vector3 getLineAtDistance(float dist) {
		return getLineAtPercent(dist / getLineLength());
	}

	public Vector3 getLineDirAtDistance(float dist) {
		return getLineDirAtPercent(dist / getLineLength());
	}

	public Vector3 getLineAtPercent(float pct) {
		return path.GetPoint(pct, true, false);
	}

	public Vector3 getLineDirAtPercent(float pct) {
		return (path.GetPoint(pct + 0.01f, true, false) - path.GetPoint(pct - 0.01f, true, false)).normalized;
	}
}
