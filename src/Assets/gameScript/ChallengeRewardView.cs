using UnityEngine;

public enum ChallengeRewardType
{
	Currency,
	Other
}
