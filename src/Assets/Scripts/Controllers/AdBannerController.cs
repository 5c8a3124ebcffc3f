/*
 * Shows or hides the ad banner through AdModel and keeps one copy alive across scene loads. Awake
 * keeps the first instance and destroys the parent object of any later one. Each enable either
 * hides the banner or waits bannerDelay seconds, then waits frame by frame until AdModel reports
 * ready, then shows it.
 */
using System.Collections;
using UnityEngine;
using Tether;

public class AdBannerController : MonoBehaviour {
	public static AdBannerController instance = null;

	public float bannerDelay = 1f;
	public float bannerHeight = 80f;
	public bool bannerDisabled;
	public bool videoDisabled;

	public AdBannerController() {
	}

	private void Awake() {
		// If an instance already exists and it's not this = suicide
		DontDestroyOnLoad (transform.parent.gameObject);

		// Counts every active object with this component, so a copy that arrives with a new scene
		// removes its whole parent hierarchy.
		if (FindObjectsOfType (GetType()).Length > 1) {
			Destroy (transform.parent.gameObject);
		} else {
			instance = this;
		}
	}

	private void OnEnable() {
		if (bannerDisabled) {
			disableBanner ();
		} else {
		// in OnEnable because can be called twice from init
		StartCoroutine (showDelayed(bannerDelay));
		}
	}

	private IEnumerator showDelayed(float delay) {
		if (delay > 0) {
			yield return new WaitForSeconds (delay);
		}

		while (!AdModel.Ready) {
			yield return new WaitForEndOfFrame ();
		}

		AdModel.Instance.showBanner ();
	}

	public void testAdVideo() {
		AdModel.Instance.showVideo ("TestVideo", (bool didShow) => {
			Debug.LogFormat("Showing reward video gives {0}", didShow);
		});
	}

	public static void enableBanner() {
		if (AdModel.Instance != null) {
			AdModel.Instance.showBanner ();
		} 
	}

	public static void disableBanner() {
		if (AdModel.Instance != null) {
			AdModel.Instance.hideBanner ();
		} 
	}
}
