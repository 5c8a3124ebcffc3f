using UnityEngine;
using Tether;

// The start of a rebound level: where the paddle sits, the colours the ball may start with and the goal
// colours that win, and how hard the opposing paddle plays.
public class LevelItemStartRebound : LevelItemStart {
	public Vector3 paddleOffset = Vector3.zero;
	public ColorModel.Preset[] colorTypesToStart;
	public ColorModel.Preset[] colorTypesToWin;
	/// <summary>
	/// x is the low end and y the high end.
	/// </summary>
	public Vector2 paddleDifficultyRange = new Vector2(0.2f, 0.6f);
}
