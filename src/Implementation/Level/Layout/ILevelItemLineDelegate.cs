using UnityEngine;
using Tether;

// A level item that is a line a ball can follow: its path, and the point and heading at a distance along it.
public interface ILevelItemLineDelegate {
	LevelItem getItem();
	BezierSpline getPath();

	float getLineLength() => getPath().getLength();

	Vector3 getLineAtDistance(float dist) => getLineAtPercent(dist / getLineLength());

	Vector3 getLineDirAtDistance(float dist) => getLineDirAtPercent(dist / getLineLength());

	Vector3 getLineAtPercent(float pct) => getPath().GetPoint(pct, true, false);

	Vector3 getLineDirAtPercent(float pct) =>
		(getPath().GetPoint(pct + 0.01f, true, false) - getPath().GetPoint(pct - 0.01f, true, false)).normalized;
}
