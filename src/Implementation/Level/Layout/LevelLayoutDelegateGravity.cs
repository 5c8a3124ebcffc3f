using Tether;
using UnityEngine;
using System.Collections.Generic;

///logic for laying out the items for the Gravity game mode
public class LevelLayoutDelegateGravity : LevelLayoutDelegate
{
	/// initialise the gravity layout - only really useful for the editor, in game it uses reset
	/*
	 * Parameters:
	 * 
	 * isEditMode - true if being used for the editor
	 */
	private float initPos = -3f;
	private float lastAngle = 0;
	private Vector3 startPos 	= Vector3.up*-3f;
	private Vector3 maxPos 		= Vector3.zero;
	private Vector3 layoutDir 	= Vector3.up;
	/// <summary>
	/// Transforms of zero-size items, waiting to be moved onto the next non-collectible item
	/// placed.
	/// </summary>
	private List<Transform> 	alignObstacles = new List<Transform>();
	private bool editorMode = false;
	public float endlessObstacleBuffer = 5f;

	private float tiltSkipChance = 0.2f;
	/// <summary>
	/// Size of the random deviation in degrees, applied in either direction before clamping and
	/// rounding.
	/// </summary>
	private Vector2 tiltRangeEndless = new Vector2(46f, 95f);
	public bool canUseRandomAngles = true;
	private float randomAngleStepSizeEndless = 45f;

	public void init(bool isEditMode)
	{
		// Uses the current initPos, so setStartPosition has to run before init to take effect.
		maxPos = layoutDir * initPos;
		startPos = maxPos;
		editorMode = isEditMode;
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

	/// not used by gravity mode
	public bool usesLeftPivot(LevelItem forItem)
	{
		return false;
	}

	/// no need to sort items by height
	public bool shouldSortItemsByHeight()
	{
		return false;
	}

	/// not used by gravity mode
	public bool shouldSortItemsInverted()
	{
		return false;
	}

	/// objects bobbing/bouncing around could mean we need to remove obstacles out of range
	public bool checkOutOfRangeObstacles()
	{
		return true;
	}

	/// buffer around camera
	public float outOfRangeTolerance()
	{
		return 3f;
	}

	/// gravity controls switcher placement, don't auto add
	public bool autoSpawnSwitcher()
	{
		return false;
	}

	/// gravity controls item splitting, don't auto add
	public bool autoSpawnGaps()
	{
		return false;
	}

	/// gravity lets user control star placement, so don't auto add when empty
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

	/// default - assume camera doesn't move in this mode
	public bool updateInRangeEndless()
	{
		return false;
	}

	/// <summary>
	/// Snapshots the chain end, so resetToStart rewinds to here rather than to the init position.
	/// </summary>
	public void updateStartPos()
	{
		startPos = maxPos;
	}

	/// reset start position to initial position, for editor use:
	public void resetToStart()
	{
		maxPos = startPos;
	}

	private float getRandomAngleEndless(LevelItem item, float lastAngle, List<LevelItem> activeItems)
	{
		if (!canUseRandomAngles)
		{
			return 0f;
		}
		float optimalAngle = 0f;
		float deviationAngle = 0f;

		// When the roll falls below tiltSkipChance, the previous tilt is reused unchanged and no
		// deviation is drawn.
		if (RandomModel.Value() < tiltSkipChance)
		{
			return lastAngle;
		}

		if (activeItems != null && activeItems.Count >= 2)
		{
			/// use the p2 -> end of last item as basis of optimal layout.
			/// don't use current point at start since camera movement
			/// can cause it to jump unexpectedly
			Vector3 minBound, maxBound;

			// Index 0 is left out of the bounds. They start from both ends of item 1 and then take
			// only the end point of each later item.
			Vector3 midPointStart = activeItems[1].getPositionStart(Vector3.zero);
			Vector3 midPointEnd = activeItems[1].getPositionEnd(Vector3.zero);
			minBound = Vector3.Min(midPointStart, midPointEnd);
			maxBound = Vector3.Max(midPointStart, midPointEnd);
			for (int i = 2, count = activeItems.Count; i < count; ++i)
			{
				Vector3 endPos = activeItems[i].getPositionEnd(Vector3.zero);
				minBound = Vector3.Min(minBound, endPos);
				maxBound = Vector3.Max(maxBound, endPos);
			}
			// Centre of the bounding box. rad is half its diagonal and is only handed to the
			// controller.
			Vector3 centerPos = Vector3.Lerp(minBound, maxBound, 0.5f); 

			Vector3 extents = maxBound - centerPos;
			float rad = extents.magnitude;
			// Direction from the cluster centre to the current end of the chain, where the next
			// item will go.
			Vector3 centreNext = maxPos - centerPos;
			Vector3 normal = centreNext.normalized;
			// Angle between the direction and straight up, in degrees. It is negated when the
			// direction points right, so it matches a z rotation where positive turns up toward
			// the left. Example: normal (1,0) gives acos(0) = 90, so -90.
			optimalAngle = Mathf.Acos(normal.y) * Mathf.Rad2Deg;
			if (normal.x > 0f)
			{
				optimalAngle = -optimalAngle;
			}
			if (GameModeControllerGravity.instance != null)
			{
				GameModeControllerGravity.instance.lastRandomRad = rad;
				GameModeControllerGravity.instance.lastRandomPos = centerPos;
				GameModeControllerGravity.instance.lastRandomNormal = normal;
				GameModeControllerGravity.instance.lastRandomBoundMin = minBound;
				GameModeControllerGravity.instance.lastRandomBoundMax = maxBound;
			}
		}
		else
		{
			// With fewer than two items the optimum equals the last angle, so offsetAngle is 0 and
			// the range stays symmetric.
			optimalAngle = lastAngle;
		}

		/// offest from optimal by rand
		if (RandomModel.Bool())
		{
			deviationAngle = RandomModel.Range(tiltRangeEndless.x, tiltRangeEndless.y);
		}
		else
		{
			deviationAngle = -RandomModel.Range(tiltRangeEndless.x, tiltRangeEndless.y);
		}

		/// calculate full range
		float offsetAngle = Mathf.DeltaAngle(lastAngle, optimalAngle);
		Vector2 fullRange = new Vector2(-tiltRangeEndless.y, tiltRangeEndless.y);
		// The side facing away from the optimal direction shrinks by the offset, so moves away
		// from optimal are limited. Example: lastAngle 0 and optimal -60 give a range of (-95,
		// 35); a pick of +70 clamps to 35.
		if (offsetAngle < -Mathf.Epsilon)
		{
			/// angle is shifted left, clamp our rang on the right
			fullRange.y += offsetAngle;
		}
		else if (offsetAngle > Mathf.Epsilon)
		{
			/// angle is shifted right, clamp our range on the left
			fullRange.x += offsetAngle;
		}

		/// clamp to full range (keeps within our set range, but can go towards optimal)
		deviationAngle = Mathf.Clamp(deviationAngle, fullRange.x, fullRange.y);

		if (GameModeControllerGravity.instance != null)
		{
			// Stored as absolute angles, both sides offset from lastAngle.
			GameModeControllerGravity.instance.lastRandomTiltLimits = new Vector2(lastAngle + fullRange.x, lastAngle + fullRange.y);
		}

		/// round to increments
		/// round negatives towards 0 as well
		if (deviationAngle < 0f)
		{
			deviationAngle = -Mathf.Floor(-deviationAngle / randomAngleStepSizeEndless) * randomAngleStepSizeEndless;
		}
		else
		{
			deviationAngle = Mathf.Floor(deviationAngle / randomAngleStepSizeEndless) * randomAngleStepSizeEndless;
		}

		// The sum is not wrapped to 0..360. DeltaAngle above copes with any winding of lastAngle.
		return lastAngle + deviationAngle;
	}

	private float getRandomAngleForLevel(LevelItem item, float lastAngle, List<LevelItem> activeItems, int index, int total)
	{
		if (!canUseRandomAngles)
		{
			return 0f;
		}

		return 0f;
	}

	public void alignItem(LevelItem item, List<LevelItem> activeItems, int index, int total)
	{
		Vector3 startAngles = item.startAngles;
		int currIndex = activeItems.IndexOf(item);

		/// don't mess with splines end or switcher
		if (activeItems.Count <= 1 || (currIndex >= 0 && currIndex <= 1))
		{
			lastAngle = startAngles.z;
		}
		/// only randomise in game, leave editor/builder alone!
		else if (!editorMode)
		{
			if (item is LevelItemLaunch || item is LevelItemGravity)
			{
				// A non-zero stored z is treated as an authored tilt and kept. Only zero counts as
				// unset.
				if (Mathf.Abs(startAngles.z) < Mathf.Epsilon)
				{
					if (GameModeModel.isEndless(AppModel.ActiveMode))
					{
						startAngles.z = getRandomAngleEndless(item, lastAngle, activeItems);
					}
					else
					{
						startAngles.z = getRandomAngleForLevel(item, lastAngle, activeItems, index, total);
					}
					if (GameModeControllerGravity.instance != null)
					{
						// Recorded before placeNextItem moves maxPos, so it is the start point of
						// this item.
						GameModeControllerGravity.instance.lastRandomTiltPos = maxPos;
					}
				}
				// Authored tilts also become the reference for the next random tilt. Other item
				// types leave lastAngle alone.
				lastAngle = startAngles.z;
			}
		}

		/// backup catch all for small floating point error:
		startAngles.z = Mathf.Round(startAngles.z);
		/// assign final rotation:
		item.mTransform.eulerAngles = startAngles;
	}

	/// position just places it where it would go in the next chain:
	public void placeNextItem(LevelItem item, List<LevelItem> activeItems, int index, int total)
	{
		/// align needs to get done first as in game,
		/// we haven't got any items positioned yet - we
		/// need to make sure any random angle has been done
		/// before we use the item
		alignItem(item, activeItems, index, total);

		bool alignToNext = false;

		// Zero-size items do not move the chain. They are queued to take the position of the next
		// item.
		if (Mathf.Abs(item.size) > Mathf.Epsilon)
		{
			item.mTransform.localPosition = maxPos;
			// TransformVector applies the item's rotation and scale, so a tilted item advances the
			// chain along its tilt. Example: z = 90 and size 2 move maxPos by (-2, 0, 0) at unit
			// scale.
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
				// Every non-collectible item, including a zero-size one, moves the queue onto its
				// own localPosition. The flush runs before the add, so an item is never aligned to
				// itself.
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
		float radius = cam.getVisibleRadius();
		// Distance is measured in the XY plane only, since z is dropped.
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
		// Squared once so the loop can compare sqrMagnitude without a square root.
		float sqrRadius = radius + endlessObstacleBuffer;
		sqrRadius *= sqrRadius;

		int count = items.Count;
		int countRemoved = 0;
		/// start at index 1, never remove switcher
		for (int i = 1; i < count; ++i)
		{
			Vector3 startPos = cam.transform.position - items[i].getPositionStart(Vector3.zero);
			Vector3 endPos = cam.transform.position  - items[i].getPositionEnd(Vector3.zero);
			startPos.z = 0;
			endPos.z = 0;
			if (startPos.sqrMagnitude >= sqrRadius && endPos.sqrMagnitude >= sqrRadius)
			{
				// The item is only deactivated here. The list is not changed, and the caller gets
				// the count.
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
