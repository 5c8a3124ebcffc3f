// What a delivered reward's view asks of the screen that gives the reward: grant it as it shows, then its claim.
public interface IRewardController {
	void preClaimPrize(RewardDef reward);
	void claimPrize(RewardDef reward);
}
