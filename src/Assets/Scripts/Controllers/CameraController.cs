using System.Collections.Generic;
using UnityEngine;

public class CameraController : MonoBehaviour {

	public static CameraController instance;

	public Camera cam3D; //the slidey camera target
	public Camera camUI; //the fixed camera that renders the UI

    public CameraController() {
    }

    void OnEnable() {
        // The most recently enabled controller becomes the instance.
        instance = this;
    }

    void OnDisable() {
        // Disabling any controller clears the instance, even when another one is current.
        instance = null;
    }

	public void frameObjects(List<GameObject> all) {

	}
}
