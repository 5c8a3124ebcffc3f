using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using Tether;

// The panel of a reward just won (a ball, or stars): granted as it shows, closed by its claim button.
public class DeliveredRewardView : MonoBehaviour {
	public GameObject visibleParent;
	public Text label;
	public Text footer;
	public Image itemIcon;

	IRewardController rewardController;
	RewardDef reward;
	Action onClose;

	public void hide() {
		visibleParent.Deactivate();
	}

	// fade: fade the panel in
	public void show(IRewardController controller, RewardDef rewardDef, bool fade, Action closeAction = null) {
		rewardController = controller;
		reward = rewardDef;
		onClose = closeAction;

		visibleParent.Activate();
		if (fade) {
			StartCoroutine(Anim.fadeIn(visibleParent, 0.3f));
		}
		var ball = CustomBallModel.Instance.getItem(reward.rewardId ?? "");
		if (ball != null) {
			itemIcon.sprite = ball.sprite;
		}

		rewardController.preClaimPrize(reward);
	}

	public void claimPrize() {
		MasterAudioModel.playButtonTap();
		rewardController.claimPrize(reward);
		hide();
		if (onClose != null) {
			onClose();
		}
	}
}
