/*
 * Shows one stats row made of a key, an optional value and up to three optional icons. show sets
 * the key text, then handles the value and each icon in turn: a null argument hides that element,
 * and any other argument fills and shows it. Because every element is set on each call, a reused
 * row never keeps content from an earlier call.
 */
using Tether;
using Tether.UI;

using UnityEngine;
using UnityEngine.UI;
using Extensions = Tether.Extensions;

public class StatsEntryView : MonoBehaviour {
	public Text statKey;
	public Text statValue;
	public Image iconImage1;
	public Image iconImage2;
	public Image iconImage3;

    void Start() {
    }

    void Update() { }

	public void show(string key, string value, Sprite icon1 = null, Sprite icon2 = null, Sprite icon3 = null) {
		statKey.text = key;

		if (value == null) {
			statValue.gameObject.Deactivate();
		}
		else {
			statValue.text = value;
			statValue.gameObject.Activate();
		}

		if (icon1 == null) {
			iconImage1.gameObject.Deactivate();
		}
		else {
			iconImage1.sprite = icon1;
			iconImage1.gameObject.Activate();
		}
		if (icon2 == null) {
			iconImage2.gameObject.Deactivate();
		}
		else {
			iconImage2.sprite = icon2;
			iconImage2.gameObject.Activate();
		}
		if (icon3 == null) {
			iconImage3.gameObject.Deactivate();
		}
		else {
			iconImage3.sprite = icon3;
			iconImage3.gameObject.Activate();
		}
	}
}
