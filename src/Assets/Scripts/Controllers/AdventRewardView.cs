using UnityEngine;
using UnityEngine.UI;
using Tether;

// One day's door on the advent calendar's layout (the layout's n-th door is day n). Today's door opens when
// today's daily challenge is won, whose reward is the day's; a later day's door stays shut.
public class AdventRewardView : MonoBehaviour {
	public Text dayLabel;
	public ChallengeRewardView reward;
	public GameObject door;

	int adventDay {
		get { return transform.GetSiblingIndex(); }
	}

	void OnEnable() {
		bool opened = AdventModel.Instance.isAdventCompleted(adventDay);
		dayLabel.text = (adventDay + 1).ToString();
		reward.setReward(AdventModel.Instance.getReward(adventDay));
		reward.gameObject.SetActive(opened);
		door.SetActive(!opened);
	}

	// a tap on the door: today's plays today's challenge; any other is refused
	public void open() {
		int today = AdventModel.Instance.getAdventDay();
		if (adventDay != today || AdventModel.Instance.isAdventCompleted(adventDay)) {
			Debug.LogFormat("advent door {0} stays shut: today is day {1}", adventDay + 1, today + 1);
			return;
		}
		MasterAudioModel.playButtonTap();
		ChallengeModel.Instance.activateDailyChallengeLevel();
		TransitionView.LoadScene(AppModel.GameSceneForMode(AppModel.ActiveMode));
	}
}
