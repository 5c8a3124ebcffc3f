using UnityEngine;
using UnityEngine.UI;
using Tether;

public enum ChallengeRewardType
{
	Currency,
	Other
}

// A challenge's reward on the challenge screen: stars or an item. With a slot id it is that challenge's card:
// the challenge as ChallengeModel picked it today, its reward, whether it is done, and its play button.
public class ChallengeRewardView : MonoBehaviour
{
	public string slotId;
	public Text titleLabel;
	public Text rewardLabel;
	public GameObject doneCheck;
	public ChallengeRewardType rewardType;

	/// <summary>
	/// Checks slotId against the four slots in a fixed order; no match returns null.
	/// </summary>
	ChallengeSlot getSlot()
	{
		var model = ChallengeModel.Instance;
		foreach (var slot in new[] { model.dailySlot, model.streakSlot, model.endlessSlot, model.eventSlot })
		{
			if (slot.slotId == slotId)
			{
				return slot;
			}
		}
		return null;
	}

	void Start()
	{
		var model = ChallengeModel.Instance;
		var slot = getSlot();
		if (slot == null)
		{
			// An unknown slot id leaves the labels as they are in the scene.
			return;
		}

		if (slot == model.dailySlot)
		{
			var level = model.getCurrentDailyChallenge();
			// challengeDisplayLevel is zero-based: 0 shows as "LEVEL 1".
			titleLabel.text = string.Format("{0} LEVEL {1}", AppModel.ModeName(level.challengeMode), level.challengeDisplayLevel + 1);
			// the daily reward is the advent day's while an advent is on: its calendar shows beside it
			if (AdventModel.Instance.currentAdvent != null)
			{
				AdventModel.Instance.findControllerForAdvent(AdventModel.Instance.currentAdvent);
			}
		}
		else if (slot == model.streakSlot)
		{
			titleLabel.text = string.Format("WIN {0}/{1}", model.getStreakProgress(), model.getStreakTotal());
		}
		else if (slot == model.endlessSlot)
		{
			titleLabel.text = string.Format("{0} ENDLESS {1}/{2}", AppModel.ModeName(model.getCurrentEndlessChallenge()), model.getEndlessProgress(), model.getEndlessTotal());
		}
		else
		{
			// Only the event slot reaches here, since getSlot returns one of the four slots.
			var level = model.getEventChallenge();
			titleLabel.text = string.Format("{0} LEVEL {1}", AppModel.ModeName(level.challengeMode), level.challengeDisplayLevel + 1);
			// The card is hidden while the event is not live, but its reward and done check are
			// still filled below.
			gameObject.SetActive(model.eventChallengeLive());
		}

		setReward(slot.getReward());
		doneCheck.SetActive(slot.hasCompleted());
	}

	public void setReward(RewardDef reward)
	{
		rewardType = reward.rewardKind == RewardKind.Currency ? ChallengeRewardType.Currency : ChallengeRewardType.Other;
		// Currency shows the comma-separated amount and the upper-cased currency name; any other
		// kind shows the reward id.
		rewardLabel.text = rewardType == ChallengeRewardType.Currency ? reward.amount.commaSep() + " " + reward.currency.ToString().ToUpper() : reward.rewardId;
	}

	// plays the challenge: its level, or its endless mode
	public void play()
	{
		var model = ChallengeModel.Instance;
		var slot = getSlot();
		if (slot == model.dailySlot)
		{
			model.activateDailyChallengeLevel();
		}
		else if (slot == model.endlessSlot)
		{
			model.activateEndlessChallenge();
		}
		else if (slot == model.eventSlot)
		{
			model.activateEventChallengeLevel();
		}
		else
		{
			// The streak slot, or no slot, has nothing to play: no tap sound and no scene change.
			return;
		}
		MasterAudioModel.playButtonTap();
		TransitionView.LoadScene(AppModel.GameSceneForMode(AppModel.ActiveMode));
	}
}
