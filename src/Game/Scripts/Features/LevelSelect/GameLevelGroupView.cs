using UnityEngine;
using UnityEngine.UI;

// The banner over a group of levels (EASY, MEDIUM, ...) in the level select.
public class GameLevelGroupView : MonoBehaviour {
	public Text label;
	public Graphic banner;

	public void show(string text, Color color) {
		if (label != null) {
			label.text = text;
		}
		if (banner != null) {
			banner.color = color;
		}
	}
}
