/*
 * Alert dialog whose action plays a tap sound and loads the prize wheel scene.
 */
using UnityEngine;
using UnityEngine.UI;

using Tether;

public class PrizeItemDialog : AlertDialog {
	public void launchPrizeWheel() {
		MasterAudioModel.playButtonTap();

		TransitionView.LoadScene(AppModel.PrizeWheelScene);
	}
}
