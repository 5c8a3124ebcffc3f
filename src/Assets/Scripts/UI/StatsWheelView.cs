/*
 * Shows a ratio as a filled wheel with a title, a truncated percentage and a numerator/denominator
 * fraction that appears only when asked for.
 */
using Tether;
using Tether.UI;

using UnityEngine;
using UnityEngine.UI;
using Extensions = Tether.Extensions;

public class StatsWheelView : MonoBehaviour {
	// slot elements
	public Text label;
	public Image wheel;
	public Text percentage;
	public Text fraction;

	private float currentValue;

	public bool showFraction = false;
	public float updateTime = 2.0f;

    void Start() {
    }

    void Update() { }

	public void show(string title, int numerator, int denominator, bool showFraction = false) {
		label.text = title;

		fraction.enabled = showFraction;
		setValue(numerator, denominator);
	}

	private void setValue(int numerator, int denominator) {
		fraction.text = numerator.ToString() + "/" + denominator.ToString();

		// For 2 of 3, target is 0.666..., the wheel fills two thirds and the text reads "66%"
		// because the cast to int truncates rather than rounds.
		float target = (float)numerator / (float)denominator;
		wheel.fillAmount = target;
		percentage.text = ((int)(target*100.0f)).ToString() + "%";
	}
}
