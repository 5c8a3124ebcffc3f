using UnityEngine;
using Tether;

// A level item that is a line a ball can follow.
public interface ILevelItemLineDelegate {
	LevelItem getItem();
	float getLineLength();
	Vector3 getLineAtDistance(float dist);
	Vector3 getLineDirAtDistance(float dist);
	Vector3 getLineAtPercent(float pct);
	Vector3 getLineDirAtPercent(float pct);
}
