/*
 * Bottom-pivot level item that can swap its blue and gold colors depending on whether it sits in
 * an odd or even slot. Gathering in Awake records every switcher, plus the blue and gold
 * obstacles, the single-color switchers and the forced endless color as they stand at first.
 * setOdd then recolors from those snapshots, at once if Start has run or from startInstance
 * otherwise. Separate helpers despawn or respawn the gathered switchers.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using Tether;

public class LevelItemBlackWhite : LevelItemBottomPivot
{
    [Tooltip("Do colors get flipped in this obstacle when placed in an Odd slot?")]
	public bool flipColorsBySpawnLocation = false;
	[HideInInspector]
	public bool isOdd = false;
	/// <summary>
	/// Together these let a setOdd call made before Start defer the recolor to startInstance.
	/// </summary>
	private bool isStarted = false;
	private bool needsOddFlip = false;

	[Tooltip("Should we advance the even/odd counter?")]
	public bool advanceOdd = true;

	protected Collectible[] collectSwitchers;

	private List<ColorObstacle> startBlueObstacles;
	private List<ColorObstacle> startGoldObstacles;
	private List<Collectible>   startGoldSwitchers;
	private List<Collectible>   startBlueSwitchers;
	private ColorModel.Preset startEndlessSwitch;
	/// <summary>
	/// Set on the first gathering so the starting colors are captured once; later recolors keep
	/// reading those originals.
	/// </summary>
	private bool endlessSwitchSaved;

    public override void updateFromEntry(LevelLayoutLoader.ObstacleEntry entry)
	{
		if(entry == null)
			return;

		base.updateFromEntry(entry);

		if(entry.customParams == null)
			return;
        
		// advanceOdd passes through as an int so its current value is the default when
		// customParams lacks the key; any stored value other than 1 reads as false.
		int boolCalc = advanceOdd ? 1 : 0;
		boolCalc = Tether.Tools.getInt("advanceOdd", entry.customParams, boolCalc);
		advanceOdd = boolCalc == 1;

	}
    
	/// <summary>
	/// Works like the base gathering but keeps every switcher in collectSwitchers, with the first
	/// also in collectSwitch, and then snapshots the starting colors.
	/// </summary>
	protected override void gatherCollectibles()
	{
		Collectible[] allCollects = gameObject.GetComponentsInChildren<Collectible>();

		int sCount = 0; // star count
		int wCount = 0; // switch count
		for(int i = 0; i < allCollects.Length; i++)
		{
			if(allCollects[i].type == Collectible.Type.Star)
				sCount++;
			else if(allCollects[i].type == Collectible.Type.Switcher)
				wCount++;
		}

		collectStars = new Collectible[sCount];
		collectSwitchers = new Collectible[wCount];

		sCount = 0; // star count
		wCount = 0; // switch count
		for(int i = 0; i < allCollects.Length; i++)
		{
			if(allCollects[i].type == Collectible.Type.Star)
			{
				collectStars[sCount] = allCollects[i];
				sCount++;
			}
			else if(allCollects[i].type == Collectible.Type.Switcher)
			{
				if(collectSwitch == null)
				{
					collectSwitch = allCollects[i];
				}

				collectSwitchers[wCount] = allCollects[i];
				wCount++;
			}
		}

		collectStartObstacles();
	}

	private void collectStartObstacles()
	{
		if(endlessSwitchSaved)
			return;

		endlessSwitchSaved = true;
		startEndlessSwitch = endlessForceSwitch;

		if(startBlueObstacles == null)
		{
			startBlueObstacles = new List<ColorObstacle>();
			startGoldObstacles = new List<ColorObstacle>();
			ColorObstacle[] allObstacles = GetComponentsInChildren<ColorObstacle>(true);
			for(int i = 0; i < allObstacles.Length; i++)
			{
				ColorObstacle obs = allObstacles[i];
				if(obs.colorType == ColorModel.Preset.Blue)
				{
					startBlueObstacles.Add(obs);
				}
				else if(obs.colorType == ColorModel.Preset.Gold)
				{
					startGoldObstacles.Add(obs);
				}
			}
		}

		if(startBlueSwitchers == null)
		{
			startBlueSwitchers = new List<Collectible>();
			startGoldSwitchers = new List<Collectible>();
			for(int i = 0; i < collectSwitchers.Length; i++)
			{
				Collectible col = collectSwitchers[i];
				// Only switchers with exactly one color are tracked, so multi-color switchers are
				// never recolored.
				if(col.colorTypes.Length == 1)
				{
					if(col.colorTypes[0] == ColorModel.Preset.Blue)
					{
						startBlueSwitchers.Add(col);
					}
					else if(col.colorTypes[0] == ColorModel.Preset.Gold)
					{
						startGoldSwitchers.Add(col);
					}
				}
			}
		}
	}

	/// <summary>
	/// Does nothing at all unless flipColorsBySpawnLocation is set.
	/// </summary>
	public void setOdd(bool newOdd)
	{
		if(!flipColorsBySpawnLocation)
			return;

		isOdd = newOdd;
		needsOddFlip = true;

		if(isStarted)
		{
			updateOddColors();
		}
	}

	protected override void startInstance()
	{
		base.startInstance();

		isStarted = true;

		if(flipColorsBySpawnLocation && needsOddFlip)
		{
			updateOddColors();
		}
	}

	/// <summary>
	/// Odd keeps the original colors and even swaps them: with isOdd false, obstacles that started
	/// blue become gold and vice versa. Because it works from the start lists, repeated calls give
	/// the same result, and the forced endless color follows the same mapping.
	/// </summary>
	private void updateOddColors()
	{
		needsOddFlip = false;
		ColorModel.Preset blue;
		ColorModel.Preset gold;
		if(isOdd)
		{
			blue = ColorModel.Preset.Blue;
			gold = ColorModel.Preset.Gold;
		}
		else
		{
			blue = ColorModel.Preset.Gold;
			gold = ColorModel.Preset.Blue;
		}

		if(startEndlessSwitch == ColorModel.Preset.Blue)
		{
			endlessForceSwitch = blue;
		}
		else if(startEndlessSwitch == ColorModel.Preset.Gold)
		{
			endlessForceSwitch = gold;
		}

		// Makes sure the start lists are filled even if gathering has not happened yet.
		collectStartObstacles();

		for(int i = 0; i < startBlueObstacles.Count; i++)
		{
			startBlueObstacles[i].setColor(blue);
		}
		for(int i = 0; i < startGoldObstacles.Count; i++)
		{
			startGoldObstacles[i].setColor(gold);
		}
		for(int i = 0; i < startBlueSwitchers.Count; i++)
		{
			startBlueSwitchers[i].colorTypes[0] = blue;
		}
		for(int i = 0; i < startGoldSwitchers.Count; i++)
		{
			startGoldSwitchers[i].colorTypes[0] = gold;
		}
	}

	public void copyParams(LevelItemBottomPivot other)
	{
		copyFrom(other);

		useEndlessSwitchColor = other.useEndlessSwitchColor;
	}

	// disable the switch collectible for when the player is player-switching
	public void disableSwitchers()
	{
		if(collectSwitchers != null)
		{
			for(int i = 0; i < collectSwitchers.Length; i++)
			{
				collectSwitchers[i].despawnItem();
				// Clearing autoSpawn keeps the switchers from reappearing until enableSwitchers.
				collectSwitchers[i].autoSpawn = false;
			}
		}
	}

	public void enableSwitchers()
	{
		for(int i = 0; i < collectSwitchers.Length; i++)
		{
			collectSwitchers[i].autoSpawn = true;
			collectSwitchers[i].spawnItem(false);
		}
	}

	public void disableSwitcherNear(Vector3 pos, float dist)
	{
		if(collectSwitchers != null)
		{
			// Compares squared distances to skip a square root; a dist of 2 gives a threshold of
			// 4.
			float distSqr = dist*dist;
			for(int i = 0; i < collectSwitchers.Length; i++)
			{
				if((collectSwitchers[i].mTransform.position-pos).sqrMagnitude <= distSqr)
				{
					collectSwitchers[i].despawnItem();
					collectSwitchers[i].autoSpawn = false;
				}
			}
		}
	}
}
