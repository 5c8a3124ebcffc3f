/*
 * Alert dialog that names a game mode in that mode's colours and can send the player there. show
 * stores the mode, then tints the label, every banner image and the backdrop. launchMode asks the
 * mode select screen to jump to the stored mode, passing 0, and then loads that scene.
 */
using UnityEngine;
using UnityEngine.UI;

using Tether;

public class ProgressItemDialog : AlertDialog {
	public Text label;
	public Text modeLabel;
	public Image[] modeBanner;
	public Image modeBackdrop;

	private AppModel.Mode associatedMode;

	public void show(AppModel.Mode modeId, bool animated, System.Action closeAction = null) {
		base.show(animated, closeAction);

		associatedMode = modeId;

		modeLabel.text = AppModel.ModeName(modeId);
		modeLabel.color = GameModeModel.Instance.getFgColor(modeId);

		foreach(Image img in modeBanner) {
			img.color = GameModeModel.Instance.getBgColor(modeId);
		}

		modeBackdrop.color = GameModeModel.Instance.getShadedBgColor(modeId);
	}

	public void launchMode() {
		MasterAudioModel.playButtonTap();

		GameModeSelectController.requestJumpTo(associatedMode, 0);

		TransitionView.LoadScene(AppModel.ModeSelectScene);
	}
}
