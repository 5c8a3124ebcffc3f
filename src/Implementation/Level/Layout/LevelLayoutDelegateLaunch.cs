using Tether;
using UnityEngine;
using System.Collections.Generic;

///logic for laying out the items for the Launch game mode
public class LevelLayoutDelegateLaunch : LevelLayoutDelegate
{
	/// initialise the stack layout - only really useful for the editor, in game it uses reset
	/*
	 * Parameters:
	 * 
	 * isEditMode - true if being used for the editor
	 */
	private float 		initPos = -3f;
	private Vector3 	startPos = Vector3.up*-3f;
	private Vector3 	maxPos = Vector3.zero;
	private Vector3 	layoutDir = Vector3.up;
	private List<Transform> alignObstacles = new List<Transform>();
	/// <summary>
	/// Lower and upper bound in degrees for the random z tilt of launch items.
	/// </summary>
	private Vector2		tiltRange = new Vector2(-30f, 30f);
	private bool		editorMode = false;
	private int			skipTilt;
	private int			skipTiltMax;
	public float endlessObstacleBuffer = 5f;

	public void init(bool isEditMode)
	{
		// Uses the current initPos, so setStartPosition has to run before init.
		maxPos = layoutDir * initPos;
		startPos = maxPos;
		editorMode = isEditMode;
	}

	/// number of pipe segments to skip randomisation for launch mode
	public void setSkipTilt(int newSkipTilt)
	{
		// Sets both values, so skipping applies straight away and again after each resetToStart.
		skipTiltMax = newSkipTilt;
		skipTilt = skipTiltMax;
	}

	/// range of max tilt allowed for launch pad sections
	public void setTiltRange(Vector2 newRange)
	{
		tiltRange = newRange;
	}

	/// do a runtime update of the initial position, starts giving a bad pos until this is called
	/*
	 * Parameters:
	 * 
	 * newStart - new neg starting position
	 */

	public void setStartPosition(float newStart)
	{
		initPos = newStart;
	}

	/// yes, we want the pivot of the switcher to be centered on the launch pad!
	public bool usesBottomPivot(LevelItem forItem)
	{
		return true;
	}

	/// not used by launch mode
	public bool usesLeftPivot(LevelItem forItem)
	{
		return false;
	}

	/// yes, step up like steps
	public bool shouldSortItemsByHeight()
	{
		return true;
	}

	/// not used by launch mode
	public bool shouldSortItemsInverted()
	{
		return false;
	}

	public bool checkOutOfRangeObstacles()
	{
		return true;
	}

	public float outOfRangeTolerance()
	{
		return 3f;
	}

	/// launch controls switcher placement, don't auto add
	public bool autoSpawnSwitcher()
	{
		return false;
	}

	/// launch controls item splitting, don't auto add
	public bool autoSpawnGaps()
	{
		return false;
	}

	/// launch lets user control star placement, so don't auto add when empty
	public bool autoSpawnStar()
	{
		return false;
	}

	/// position isn't overridden in builder, no forced save needed
	public bool forceSavePos()
	{
		return false;
	}

	/// rotation isn't overridden in builder, no forced save needed
	public bool forceSaveRot()
	{
		return false;
	}

	public bool updateInRangeEndless()
	{
		return false;
	}

	public void updateStartPos()
	{
		startPos = maxPos;
	}

	/// reset start position to initial position, for editor use:
	public void resetToStart()
	{
		maxPos = startPos;
		skipTilt = skipTiltMax;
	}

	public void alignItem(LevelItem item)
	{
		Vector3 startAngles = item.startAngles;
		if (!editorMode && item is LevelItemLaunch)
		{
			// The first skipTilt launch items in game keep their stored angle. Each one uses up
			// the counter, even if its angle is authored.
			if (skipTilt > 0)
			{
				skipTilt--;
			}
			else if (Mathf.Abs(startAngles.z) < Mathf.Epsilon)
			{
				// The random tilt is not rounded, unlike gravity mode.
				float ang = RandomModel.Range(tiltRange.x, tiltRange.y);
				startAngles.z = ang;
			}
		}
		item.mTransform.eulerAngles = startAngles;
	}

	/// position just places it where it would go in the next chain:
	public void placeNextItem(LevelItem item, List<LevelItem> activeItems, int index, int total)
	{
		/// align needs to get done first as in game,
		/// we haven't got any items positioned yet - we
		/// need to make sure any random angle has been done
		/// before we use the item
		alignItem(item);

		bool alignToNext = false;

		if (Mathf.Abs(item.size) > Mathf.Epsilon)
		{
			item.mTransform.localPosition = maxPos;
			// TransformVector uses the tilt just applied, so a tilted pad moves the chain end
			// sideways as well as up.
			Vector3 dir = item.mTransform.TransformVector(layoutDir) * item.size;
			maxPos += dir;
		}
		else
		{
			alignToNext = true;
		}

		/// check global obstacles, and parented obstacles to align to next "proper" page
		updatePendingObstacles(item, alignToNext);
	}

	private void updatePendingObstacles(LevelItem item, bool alignToNext)
	{
		/// layout delegate defines whether we align collectibles to next item or not.
		/// that way they don't have to be parented, and we can ignore that
		/// here. If we align collectible to the next item, it can cause problems
		/// with the gravity game modes requiring the parent item to have a certain
		/// rotation to prevent motion
		bool usePendingObstaclesList = true;
		if (item is Collectible)
		{
			usePendingObstaclesList = false;
		}

		if (usePendingObstaclesList && alignObstacles.Count > 0)
		{
			foreach (Transform t in alignObstacles)
			{
				t.localPosition = item.mTransform.localPosition;
			}
			alignObstacles.Clear();
		}

		if (alignToNext)
		{
			alignObstacles.Add(item.mTransform);
		}
	}

	/// current pos in chain - for fading cur color
	public Vector3 getCurrentPos()
	{
		return maxPos;
	}

	/// endless: read for something new to be approaching?
	public bool readyForNewEndlessItem(ColorSwitchCamera cam)
	{
		Vector2 bounds = cam.getVisibleBounds();
		// Only height counts. New items are requested while the chain end is at or below the y of
		// the visible bounds plus the buffer.
		return maxPos.y <= bounds.y + endlessObstacleBuffer;
	}

	public bool controlEndlessRemove()
	{
		return false;
	}

	/// endless: count items that have past cam range to remove:
	public int countEndlessItemsToRemove(ColorSwitchCamera cam, List<LevelItem> items, ILevelLayoutGameDelegate gameDelegate)
	{
		return 0;
	}
}
