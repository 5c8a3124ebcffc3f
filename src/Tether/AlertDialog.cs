/*
 * Shows a dialog by activating it and, when animated, fading it in while its box scales from
 * scaleMin to 1; hiding deactivates it at once, then runs the close action from the latest show.
 */
using System;
using System.Collections;
using UnityEngine;
using Tether;

// Base of the game's dialogs: shown over the screen (faded and scaled in), hidden by its close button.
public class AlertDialog : MonoBehaviour {
	public Transform dialogTransform;
	public float animSpeed = 0.25f;
	public float scaleMin = 0.8f;

	protected bool shown;
	Action onClose;

	public bool isShown() {
		return shown;
	}

	public virtual void show(bool animated = true, Action closeAction = null) {
		onClose = closeAction;
		gameObject.SetActive(true);
		// A second show while shown only replaces the close action, with no new animation.
		if (shown) return;
		shown = true;
		if (animated) {
			StartCoroutine(Anim.fadeIn(gameObject, animSpeed, 0f, Anim.Modes.EaseInOut));
			if (dialogTransform != null) {
				StartCoroutine(Anim.scale(dialogTransform, scaleMin, 1f, animSpeed, 0f, Anim.Modes.EaseOut));
			}
		}
	}

	public virtual void hide(bool animated = true) {
		if (!shown) {
			gameObject.SetActive(false);
			return;
		}
		shown = false;
		Action done = onClose;
		onClose = null;
		gameObject.SetActive(false);
		if (done != null) done();
	}
}
