/*
 * Store section header that sets its banner text and colour.
 */
using UnityEngine;
using UnityEngine.UI;

public class StoreDivider : MonoBehaviour {
	public Text bannerLabel;
	public Image banner;

	public void show(string label, Color col) {
		bannerLabel.text = label;
		banner.color = col;
	}
}
