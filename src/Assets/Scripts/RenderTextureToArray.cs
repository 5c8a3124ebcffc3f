/*
 * When the component wakes, allocates an int grid sized to the assigned render texture's width and
 * height.
 */
using UnityEngine;
using Tether;
using static Tether.Extensions;
using Tether.Assertions;

public class RenderTextureToArray : MonoBehaviour {

	public RenderTexture tex;
	public int[,] colors;

	// Use this for initialization
	void Awake () {
		colors = new int[tex.width, tex.height];
	}

	void fillArray() {
		var buffer = tex.colorBuffer;
	}
}
