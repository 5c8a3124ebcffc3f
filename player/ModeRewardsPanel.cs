// The mode-reward panel the game scene's canvas holds: the "mode ball unlocked" view with its claim button.
using UnityEngine;

public static partial class Scenes
{
	public static ModeRewardsController BuildModeRewards(Transform ui)
	{
		var panel = SceneKit.Make("ModeRewards", ui);
		SceneKit.Add<DeliveredRewardView>(SceneKit.Make("DeliveredReward", panel.transform), d =>
		{
			d.visibleParent = SceneKit.Make("RewardPanel", d.transform);
			var p = d.visibleParent.transform;
			d.label = SceneKit.Label("RewardLabel", p);
			d.footer = SceneKit.Label("RewardFooter", p);
			d.itemIcon = SceneKit.Image("RewardIcon", p);
			SceneKit.Button("ClaimReward", p, () => d.claimPrize());
		});
		return SceneKit.Add<ModeRewardsController>(panel);
	}
}
