/*
 * Fills one achievement row with the entry's group name and text, a random background color, and a
 * completion mark. Lifetime rows also fill a progress slider: a stored completion counts as done,
 * and otherwise Goals.getPct computes the fraction from AchieveStats. Session rows only show
 * whether a completion has been recorded.
 */
using UnityEngine;
using UnityEngine.UI;
using Tether;

public class AchievementDoneView : MonoBehaviour
{
	//------------------------------
	// set in Inspector
	//------------------------------
	public Image background;
	public Image icon;
	public Text title;
	public Text desc;
	public Text target;
	public Text current;
	public Slider progressSlider;
	public Image slideFG;
	public Color colorDone;
	public Color colorNotDone;
	public GameObject iconDone;
	
	//---------------------
	// public methods
	//---------------------
	public void showLifetime(Achievements.Entry entry)
	{
		title.text = entry.groupName;
		desc.text = entry.ToString();
		// A new random color is chosen on every call, so the color changes each time the view is
		// rebuilt.
		background.color = Colors.random(1.0f);

		float progress = 1.0f;
		// Completion records are keyed by the entry id converted to a string.
		bool done = AchieveProgress.Instance.isComplete(entry.id+"");
		if(!done)
		{
			progress = Goals.getPct(AchieveStats.Instance, entry.expression);
			// A goal counts as done once its computed progress reaches 1, even if no completion
			// has been recorded for it.
			if(progress >= 1.0f)
			{
				done = true;
			}
		}

		if(done)
		{
			iconDone.Activate();
			slideFG.color = colorDone;
			progressSlider.value = 1.0f;
		}
		else
		{
			iconDone.Deactivate();
			slideFG.color = colorNotDone;
			progressSlider.value = progress;
		}
	}

	public void showSession(Achievements.Entry entry)
	{
		title.text = entry.groupName;
		desc.text = entry.ToString();
		background.color = Colors.random(1.0f);

		// Session rows depend only on the stored completion record; the progress slider is left as
		// it was.
		bool done = AchieveProgress.Instance.isComplete(entry.id+"");
		if(done)
		{
			iconDone.Activate();
		}
		else
		{
			iconDone.Deactivate();
		}
	}
}
