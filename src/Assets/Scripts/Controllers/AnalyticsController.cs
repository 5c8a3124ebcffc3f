/*
 * Turns Unity logging on only in debug builds or the development environment. Attribution starts
 * either in Start, when autoInit is set, or through init. After that, each resume from pause calls
 * it again with true.
 */
using UnityEngine;

public class AnalyticsController : MonoBehaviour {
	public bool autoInit = false;
	private bool didInit = false;

	public AnalyticsController() {
	}

    private void Start() {
        if (Debug.isDebugBuild || AppModel.ActiveEnv == AppModel.Environment.Development) {
            Debug.unityLogger.logEnabled = true;
        } else {
			Debug.Log("DISABLE LOGGING ...");
            Debug.unityLogger.logEnabled = false;
        }

		if (autoInit == true) {
			didInit = true;
			Attribution.init(false);
		}
	}

	public void init() {
		didInit = true;
		Attribution.init (false);
	}

	void OnApplicationPause(bool status) {
		if (didInit == true && status == false) {
			Attribution.init (true);
		}
	}
}
