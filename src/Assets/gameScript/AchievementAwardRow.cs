/*
 * Shows one achievement entry in a row by writing the entry's ToString text into the label; the
 * animated flag is not read.
 */
using UnityEngine;
using UnityEngine.UI;
using Tether;

public class AchievementAwardRow : MonoBehaviour
{
	//-----------------------------------
	// parameters
	//-----------------------------------
	public Text label;
	public Image icon;

	//-----------------------------------
	// public methods
	//-----------------------------------
	public void show(Achievements.Entry entry, bool animated)
	{
		label.text = entry.ToString();
	}
}
