/*
 * Builds the achievements screen, which has two tabbed lists: lifetime achievements and session
 * achievements. When the scene starts, prepareView destroys nothing but clears the tracked rows,
 * creates one row from a prefab for each entry in Achievements.Instance, and counts completed rows
 * for the "done / total" label. It then pushes the spacers to the bottom, offsets both lists and
 * opens the lifetime tab. The reset handlers delete stored progress, achievement stats, or both
 * through ProgressModel and AchieveStats, hide the dialog and run prepareView again so the rows
 * are rebuilt from the new data.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Tether;

public class AchievementController : MonoBehaviour
{
	//-------------------------------------
	// singleton-ish class variables
	//-------------------------------------
	public static AchievementController instance;

	//-------------------------------------
	// set in Inspector
	//-------------------------------------
	public GameObject prefabSession;
	public GameObject prefabLifetime;
	public Transform lifeTimeParent;
	public Transform sessionParent;
	public Text doneCounter;
	public Text totalCounter;
	/// <summary>
	/// Layout objects that must stay below every generated row; prepareView moves them back to the
	/// end after each rebuild.
	/// </summary>
	public Transform[] endSpacers;
	public Button lifetimeBtn;
	public Button sessionBtn;
	public AlertDialog deleteDialog;
	/// <summary>
	/// Height of one row in parent-local units; prepareView multiplies it by 1.5 to get the
	/// starting offset of the lists.
	/// </summary>
	public float rowHeight = 200f;

	//-------------------------------------
	// working vars
	//-------------------------------------
	private List<GameObject> activeRows;

	//--------------------------------------
	// private methods
	//--------------------------------------
	private void Awake()
	{
		// Every Awake overwrites the static reference, so the most recently awoken controller is
		// the one other code reaches.
		instance = this;
		activeRows = new List<GameObject>();
	}

	private void Start()
	{
		// Awake has created activeRows by this point, and prepareView relies on that when it
		// clears the list.
		prepareView();
	}

	//--------------------------------------
	// public methods
	//--------------------------------------
	public void exit()
	{
		TransitionView.LoadScene(AppModel.HomeScene, true, null);
	}

	/// <summary>
	/// Passes each tracked row to Deactivate and then empties the list, so a rebuild starts with no
	/// rows tracked.
	/// </summary>
	void clearActiveRows()
	{
		foreach(GameObject t in activeRows)
		{
			t.Deactivate();
		}
		activeRows.Clear();
	}

	void prepareView()
	{
		// Rows from the previous build are cleared first, which keeps repeated calls from the
		// reset handlers from stacking duplicate lists.
		clearActiveRows();
		totalCounter.text = string.Empty;

		// Totals cover both lists together, and only rows that have an AchievementDoneView are
		// counted.
		int total = 0;
		int done = 0;

		//-----------------------
		// add lifetime rows
		//-----------------------
		Dictionary<int, Achievements.Entry> dicLife = Achievements.Instance.getAllLifetime();
		// Each lifetime entry gets a row under lifeTimeParent; the dictionary key is not used,
		// only the entry.
		foreach(KeyValuePair<int, Achievements.Entry> entry in dicLife)
		{
			GameObject lifetimeRow = (GameObject)Instantiate(prefabLifetime);
			if(lifetimeRow != null) 
			{
				Transform transRow = lifetimeRow.transform;
				// Passing false keeps the prefab's local layout values rather than preserving its
				// world position under the new parent.
				transRow.SetParent(lifeTimeParent, false);
				transRow.localScale = Vector3.one;

				AchievementDoneView line = lifetimeRow.GetComponent<AchievementDoneView>();
				if(line != null)
				{
					line.showLifetime(entry.Value);
					// Completion is read back from the view, since showLifetime turns iconDone on
					// only when the entry counts as done.
					if(line.iconDone.activeSelf) done++;
					activeRows.Add(lifetimeRow);
					total++;
				}
			}
		}

		//-----------------------
		// add session rows
		//-----------------------
		Dictionary<int, Achievements.Entry> dicSession = Achievements.Instance.getAllSession();
		foreach(KeyValuePair<int, Achievements.Entry> entry in dicSession)
		{
			GameObject sessionRow = (GameObject)Instantiate(prefabSession);
			if(sessionRow != null) 
			{
				Transform transRow = sessionRow.transform;
				transRow.SetParent(sessionParent, false);
				transRow.localScale = Vector3.one;

				AchievementDoneView line = sessionRow.GetComponent<AchievementDoneView>();
				if(line != null)
				{
					line.showSession(entry.Value);
					if(line.iconDone.activeSelf) done++;
					activeRows.Add(sessionRow);
					total++;
				}
			}
		}
		// The label shows completed rows over all counted rows, across both lists; for example, 3
		// done out of 12 rows reads "3 / 12".
		totalCounter.text = Formatter.commaSep(done) + " / " + Formatter.commaSep(total);

		//-----------------------
		// make sure the spacers are on the bottom
		//-----------------------
		foreach(Transform trans in endSpacers)
		{
			// New rows are added as the last children, so without this step the spacers would sit
			// above them.
			trans.SetAsLastSibling();
		}

		//-----------------------
		// move the scroll down a bit
		//-----------------------
		float visibleRowCount = 1.5f;
		// With rowHeight 200, the offset is 1.5 × 200 = 300, and both lists start at local y 300.
		float newY = visibleRowCount * rowHeight;
		lifeTimeParent.localPosition = new Vector3(0.0f, newY, 0.0f);
		sessionParent.localPosition = new Vector3(0.0f, newY, 0.0f);

		//-----------------------
		// and done!
		//-----------------------
		showLifetime();
	}

	public void showLifetime()
	{
		// Only one list is shown at a time, and the button for the tab that is already open is
		// disabled.
		lifeTimeParent.gameObject.Activate();
		sessionParent.gameObject.Deactivate();
		lifetimeBtn.interactable = false;
		sessionBtn.interactable = true;

		return;
	}

	public void showSession()
	{
		lifeTimeParent.gameObject.Deactivate();
		sessionParent.gameObject.Activate();
		lifetimeBtn.interactable = true;
		sessionBtn.interactable = false;

		return;
	}

	public void requestResetProgress()
	{
		// The dialog is shown and the view is rebuilt, but nothing is deleted until one of the
		// confirm handlers runs.
		deleteDialog.gameObject.Activate();
		deleteDialog.show(true);
		prepareView();
	}

	public void confirmResetProgress()
	{
		// Clears only ProgressModel data; the achievement stats stay as they are.
		ProgressModel.Instance.deleteAllData();
		deleteDialog.hide(true);
		prepareView();
	}

	public void confirmResetAchievements()
	{
		AchieveStats.Instance.deleteAllData();
		deleteDialog.hide(true);
		prepareView();
	}

	public void confirmResetAll()
	{
		// Clears both stores before the view is rebuilt, so the new rows read from the emptied
		// data.
		ProgressModel.Instance.deleteAllData();
		AchieveStats.Instance.deleteAllData();
		deleteDialog.hide(true);
		prepareView();
	}
}
