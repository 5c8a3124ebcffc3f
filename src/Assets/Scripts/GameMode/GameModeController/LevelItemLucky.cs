using System.Collections.Generic;
using UnityEngine;
using Tether;

// An obstacle of Lucky mode: the mode keeps every one of them moving at the ball's pace.
public class LevelItemLucky : LevelItem {
	/// <summary>
	/// Shared by all instances: an item joins on enableInstance and leaves on disableInstance.
	/// </summary>
	public static List<LevelItemLucky> LuckyObstacles = new List<LevelItemLucky>();

	protected override void enableInstance() {
		base.enableInstance();
		LuckyObstacles.Add(this);
	}

	protected override void disableInstance() {
		base.disableInstance();
		LuckyObstacles.Remove(this);
	}
}
