using Tether;
using UnityEngine;
using System.Collections.Generic;

///logic for laying out the items along a line
public class LevelLayoutDelegateLine : LevelLayoutDelegate
{
	/// initialise the line layout - not used in game mode
	/*
	 * Parameters:
	 * 
	 * isEditMode - true if being used for the editor
	 */
	private bool editorMode = false;
    /// line doesn't have a fixed starting point, but line items are scaled
    /// to use a "pad" of 3 units, so we want to instantiate past that point
    /// to have our whole first item instantiated.
	private float       initPos = -3f;
	/// <summary>
	/// Exit angle of the previous line item in degrees from up. It is zeroed by init and
	/// resetToStart.
	/// </summary>
	private float       lastAngle = 0;
	private Vector3     startPos = Vector3.up*-3f;
	private Vector3     maxPos = Vector3.zero;
	private Vector3     layoutDir = Vector3.up;
	/// <summary>
	/// Larger buffer than the other modes, both for spawning ahead and for removing behind.
	/// </summary>
	public float        endlessObstacleBuffer = 10f;

    public void init(bool isEditMode)
    {
		editorMode = isEditMode;
        maxPos = layoutDir * initPos;
		startPos = maxPos;
		lastAngle = 0f;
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

    /// not used by line mode
    public bool usesLeftPivot(LevelItem forItem)
    {
        return false;
    }

    /// no, we need items to follow a line, not sorted by height
    public bool shouldSortItemsByHeight()
    {
        return false;
    }

    /// not used by line mode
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

	/// line controls switcher placement, don't auto add
	public bool autoSpawnSwitcher()
	{
		return false;
	}

	/// line controls item splitting, don't auto add
	public bool autoSpawnGaps()
	{
		return false;
	}

	/// line lets user control star placement, so don't auto add when empty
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
		lastAngle = 0f;
	}

	public void alignItem(LevelItem item, List<LevelItem> activeItems, int index, int total)
	{
		if (item is ILevelItemLineDelegate)
		{
			// Each line item starts at the previous exit angle, rounded to whole degrees.
			Vector3 newStartAngles = new Vector3(0f, 0f, Mathf.Round(lastAngle));
			item.mTransform.eulerAngles = newStartAngles;
			/// get delegate so we can get line points out:
			ILevelItemLineDelegate asLine = (ILevelItemLineDelegate)item;
			// The exit direction is read after the new rotation has been applied.
			Vector3 lineDir = asLine.getLineDirAtPercent(1f);
			// Signed angle from up, positive counter-clockwise, matching the z rotation. Example:
			// an exit direction of (1,0) gives -90. lastAngle is replaced, not added to.
			float newAngle = Vector2.SignedAngle(Vector2.up, lineDir);
			lastAngle = newAngle;
		}
		else if (item is LevelItemEnd)
		{
			// End items take the chain angle but do not change it.
			Vector3 newStartAngles = new Vector3(0f, 0f, Mathf.Round(lastAngle));
			item.mTransform.eulerAngles = newStartAngles;
		}
		else
		{
			// Items off the line keep their authored rotation.
			item.mTransform.eulerAngles = item.startAngles;
		}
	}

    /// position just places it where it would go in the next chain:
    public void placeNextItem(LevelItem item, List<LevelItem> activeItems, int index, int total)
    {
		if (editorMode)
		{
			item.startScale = item.mTransform.localScale;
		}

		/// align needs to get done first as in game,
		/// we haven't got any items positioned yet - we
		/// need to make sure any random angle has been done
		/// before we use the item
		alignItem(item, activeItems, index, total);
		
		if (item is ILevelItemLineDelegate)
		{
			item.mTransform.localPosition = maxPos;		
			/// get delegate so we can get line points out:
			ILevelItemLineDelegate asLine = (ILevelItemLineDelegate)item;
			// The chain end jumps to the line's end point instead of advancing by size.
			maxPos = asLine.getLineAtPercent(1f);
		}
		else if (item is LevelItemEnd)
		{
			item.mTransform.localPosition = maxPos;
		}
		else 
		{
			// In the builder the current transform becomes the stored start values. The position
			// is then restored from startPos, which also holds in game.
			if (editorMode)
			{
				item.startAngles = item.mTransform.eulerAngles;
				item.startPos = item.mTransform.position;
				item.startScale = item.mTransform.localScale;
			}
			item.mTransform.localPosition = item.startPos;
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
        float radius = cam.getVisibleRadius();
        Vector3 remainingVec = cam.transform.position - maxPos;
        remainingVec.z = 0f;
        return remainingVec.magnitude <= radius + endlessObstacleBuffer;
    }

	public bool controlEndlessRemove()
	{
		return true;
	}

    /// endless: count items that have past cam range to remove:
    public int countEndlessItemsToRemove(ColorSwitchCamera cam, List<LevelItem> items, ILevelLayoutGameDelegate gameDelegate)
    {
		float radius = cam.getVisibleRadius();
        float sqrRadius = radius + endlessObstacleBuffer;
        sqrRadius *= sqrRadius;

        int count = items.Count;
        int countRemoved = 0;
        /// start at the first item
		for (int i = 0; i < count; ++i)
        {
            Vector3 startPos = cam.transform.position - items[i].getPositionStart(Vector3.zero);
			Vector3 endPos = cam.transform.position  - items[i].getPositionEnd(Vector3.zero);
			startPos.z = 0;
			endPos.z = 0;
            if (startPos.sqrMagnitude >= sqrRadius && endPos.sqrMagnitude >= sqrRadius)
            {
                items[i].gameObject.Deactivate();
                countRemoved++;

				if (gameDelegate != null)
				{
					gameDelegate.endlessItemDespawned(items[i]);
				}
            }
            else
            {
                break;
            }
        }
        return countRemoved;
    }
}
