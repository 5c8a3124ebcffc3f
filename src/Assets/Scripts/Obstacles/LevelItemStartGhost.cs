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

	public BezierSpline getPath() {
		return path;
	}
}
