/*
 * Shows a score text that moves from start by moveDist. It then fades out over 0.2 seconds and
 * deactivates its game object.
 */
using UnityEngine;
using UnityEngine.Assertions;
using System;
using Tether;
using static Tether.Extensions;
using Tether.Assertions;
using UnityEngine.UI;

public class ScoreEffect : MonoBehaviour {

	public Text label;
	public Vector3 moveDist;
	public float animSpeed = 1.0f;
	public Anim.Modes animMode = Anim.Modes.EaseOut;

	public void play(Vector3 start, string score) {
		label.text = score;
		// Restores full opacity, which the previous play's fade may have lowered.
		label.color = Colors.alpha (label.color, 1.0f);
		var end = start + moveDist;

		Action done = () => StartCoroutine(Anim.fadeOut(label, 0.2f, 0.0f, Anim.Modes.EaseOut, ()=>{
			this.gameObject.Deactivate();
		}));

		StartCoroutine(Anim.move(this.transform, start, end, animSpeed, 0.0f, animMode, done));
	}
}
