/*
 * Shows a reward popup for a game-mode entry through a child DeliveredRewardView and grants the
 * reward item to the inventory before claiming. Awake finds and hides the view, show fills its
 * texts and opens it after a short delay, and preClaimPrize does the granting.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using Newtonsoft.Json;

public class ModeRewardsController : MonoBehaviour, IRewardController {
    public DeliveredRewardView deliveredReward;

    public Text headerText;
    public Text footerText;

    void Awake() {
        // Falls back to the first DeliveredRewardView among children, inactive ones included; hide
        // runs unconditionally afterwards, so a view must be assigned or found.
        if (deliveredReward == null) {
            var drvs = GetComponentsInChildren<DeliveredRewardView>(true);
            if (drvs.Length > 0) {
                deliveredReward = drvs[0];
            }
        }
        deliveredReward.hide();
    }

    void Start() {
    }

    public void show(Tether.ModeRewardEntry entry, Action closeAction=null) {
        // The inspector Text fields are replaced by the view's own label and footer each time show
        // runs.
        headerText = deliveredReward.label;
        footerText = deliveredReward.footer;

        var item = CustomBallModel.Instance.getItem(entry.reward.rewardId);

        if (item != null) {
            headerText.text = $"{AppModel.ModeName(entry.gameMode)} MODE BALL UNLOCKED";
        }
        else {
            headerText.text = $"(missing) {AppModel.ModeName(entry.gameMode)} MODE BALL!";
        }
        // Only Easy tier gets the "keep playing" footer; every other tier gets a single space.
        if (entry.levelTier == Tether.Cfg.LevelTier.Easy) {
            footerText.text = "KEEP PLAYING TO FIND MORE!";
        }
        else {
            footerText.text = " ";
        }

        StartCoroutine(Tether.Anim.delay(0.2f, () => 
            deliveredReward.show(this, entry.reward, false, closeAction)
        ));
    }

    /// <summary>
    /// Grants only when the item exists and the reward kind is Item; other kinds do nothing here.
    /// </summary>
    public void preClaimPrize(RewardDef reward) {
        var item = CustomBallModel.Instance.getItem(reward.rewardId);
        if (item == null) {
            Debug.LogWarning("ball not found");
            return;
        }

        if (reward.rewardKind == RewardKind.Item) {
            Tether.Inventory.Instance.grantItem(CustomBallModel.Instance.getItem(reward.rewardId));
        }
    }

    public void claimPrize(RewardDef reward) {
    }
}
