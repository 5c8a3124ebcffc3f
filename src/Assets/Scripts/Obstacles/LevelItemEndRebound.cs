using UnityEngine;

/// <summary>
/// End item that also carries paddle and ball spawn offsets.
/// </summary>
public class LevelItemEndRebound : Tether.LevelItemEnd {

	// spawn the balls at these points
	public Vector3 paddleOffset = Vector3.zero;
    public Vector3 ballOffset = Vector3.zero;

}
