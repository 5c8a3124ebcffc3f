/*
 * Links one advent layout in the scene to AdventModel. It registers on enable and unregisters on
 * destroy, and it passes reward lookups on to the model. It also turns its teaser and live feature
 * objects on or off from the current advent's date checks. checkTeaser and checkCurrent take the
 * reference time from the caller, so one instant can drive both sets of objects.
 */
using UnityEngine;
using UnityEngine.UI;
using Tether;

public class AdventController : MonoBehaviour {
	[Header("Unique advent ID")]
	public string adventId;

	[Header("Advent element layout")]
	public GameObject layoutParent;
	public GameObject[] teaserFeatures; //what should I show/hide before the event is live?
	public GameObject[] adventFeatures; //what should I show/hide while the event is live?

	public AlertDialog adventInfo; //info popup that explains how to play

	public AdventController() {
		//empty
	}

	void Awake() {
	}

	void Start() {
	}

	void OnEnable() {
		AdventModel.Instance.registerController (this);
	}

	private void OnDestroy() {
		AdventModel.Instance.unregisterController (this);
	}

	public void disableLayout() {
		if (layoutParent != null) {
			layoutParent.Deactivate ();
		}
	}

	public void enableLayout() {
		if (layoutParent != null) {
			layoutParent.Activate ();
		}
	}
		
	public int getRewardCount() {
		return AdventModel.Instance.getRewardCount();
	}

	/// <summary>
	/// Searches the layout's active children on every call, so index i follows hierarchy order; an
	/// index at or past the number of views gives null.
	/// </summary>
	public AdventRewardView getRewardView(int i) {
		AdventRewardView[] rewardViews = layoutParent.GetComponentsInChildren<AdventRewardView> ();
		if (rewardViews.Length > i) {
			return rewardViews [i];
		} else {
			return null;
		}
	}

	public void checkTeaser(System.DateTime referenceTime) {
		var isTeaser = AdventModel.Instance.currentAdvent.isTeaser(referenceTime);
		if (isTeaser) {
			teaserFeatures.ForEach(go => go.Activate());
		} else {
			teaserFeatures.ForEach(go => go.Deactivate());
		}	
	}

	public void checkCurrent(System.DateTime referenceTime) {
		var isCurrent = AdventModel.Instance.currentAdvent.isCurrent(referenceTime);
		if (isCurrent) {
			adventFeatures.ForEach(go => go.Activate());
		} else {
			adventFeatures.ForEach(go => go.Deactivate());
		}	
	}

	public RewardDef getReward(int adventDay) {
		return AdventModel.Instance.getReward (adventDay);
	}

	public void showInfo() {
		if (adventInfo != null) {
			adventInfo.show (true);
		}
	}
}
