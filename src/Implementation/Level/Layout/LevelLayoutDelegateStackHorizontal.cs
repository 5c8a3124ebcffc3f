using Tether;
using UnityEngine;
using System.Collections.Generic;

///logic for laying out the items in a horizontal stack
public class LevelLayoutDelegateStackHorizontal : LevelLayoutDelegate
{
	/// initialise the stack layout - only really useful for the editor, in game it uses reset
	/*
	 * Parameters:
	 * 
	 * isEditMode - true if being used for the editor
	 */
	private float 		initPos = -3f;
	private Vector3 	startPos = Vector3.right*-3f;
	private Vector3 	maxPos = Vector3.zero;
	private Vector3 	layoutDir = Vector3.right;
	private List<Transform> 	alignObstacles = new List<Transform>();
	/// <summary>
	/// Defaults to 0, so by default a new item is requested only once the chain end is within the
	/// visible horizontal bounds.
	/// </summary>
	public float obstacleCameraBuffer = 0f;

    public void init(bool isEditMode)
    {
		// editMode is ignored, and the chain start lies on the x axis.
		maxPos = layoutDir * initPos;
		startPos = maxPos;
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

    /// not used by stack mode
    public bool usesBottomPivot(LevelItem forItem)
    {
        return false;
    }

    /// yes, align items using left pivot as they run left to right
    public bool usesLeftPivot(LevelItem forItem)
    {
        // Items are pivoted on their left edge to match placement at the chain end.
        return true;
    }

    /// no, sort left to right
    public bool shouldSortItemsByHeight()
    {
        return false;
    }

    /// not used by stack mode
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

	/// switcher is placed automatically
	public bool autoSpawnSwitcher()
	{
		return true;
	}

	/// don't auto add item splitting
	public bool autoSpawnGaps()
	{
		return false;
	}

	/// user controls star placement, so don't auto add when empty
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

	/// we want to respawn in case we've marked item out of range
    public bool updateInRangeEndless()
    {
        // Unlike the vertical layouts, this one asks for an in-range update in endless mode.
        return true;
    }

    public void updateStartPos()
    {
        startPos = maxPos;
    }

    /// reset start position to initial position, for editor use:
    public void resetToStart()
    {
        maxPos = startPos;
    }

    public void alignItem(LevelItem item)
    {
		item.mTransform.eulerAngles = item.startAngles;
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
            Vector3 dir = item.mTransform.TransformVector(layoutDir) * item.size;
            // Advances along the item's rotated right axis, so a rotated or scaled item changes
            // both the spacing and the direction.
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
		
		// Collectibles do not take over or flush the queue of zero-size items.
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
        Vector2 bounds = cam.getVisibleBoundsHorizontal();
        // Uses the horizontal bounds. New items are requested while the chain end x is at or below
        // their y plus the buffer.
        return maxPos.x <= bounds.y + obstacleCameraBuffer;
    }

    public bool controlEndlessRemove()
    {
        return true;
    }

    /// endless: count items that have past cam range to remove:
    public int countEndlessItemsToRemove(ColorSwitchCamera cam, List<LevelItem> items, ILevelLayoutGameDelegate gameDelegate)
    {
        return 0;
    }
}
