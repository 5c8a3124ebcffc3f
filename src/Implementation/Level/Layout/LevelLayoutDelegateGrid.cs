using Tether;
using UnityEngine;
using System.Collections.Generic;

///layout logic to interpret world space as a grid.
public class LevelLayoutDelegateGrid : LevelLayoutDelegate
{
	/// isEditMode - true if being used for the editor
	private bool editorMode = false;

	/// <summary>
	/// Cell size per axis used for snapping builder positions.
	/// </summary>
	public Vector3 gridSize = new Vector3(0.1f, 0.1f, 1f);

	/// initialise the grid layout - only really useful for the editor, in game it uses reset
	public void init(bool isEditMode)
	{
		editorMode = isEditMode;
	}

	/// grid has no start position, since layout of items does not cause a scrolling effect;
	public void setStartPosition(float newStart)
	{
	}

	/// grid doesn't care about ordering
	public bool usesBottomPivot(LevelItem forItem)
	{
		return false;
	}

	/// grid doesn't care about ordering
	public bool usesLeftPivot(LevelItem forItem)
	{
		return false;
	}

	/// grid items are not height ordered since all items are placed in world space
	public bool shouldSortItemsByHeight()
	{
		return false;
	}

	public bool shouldSortItemsInverted()
	{
		return false;
	}

	public bool checkOutOfRangeObstacles()
	{
		return false;
	}

	public float outOfRangeTolerance()
	{
		return 0f;
	}

	public void updateStartPos()
	{
		/// grid doesn't care about this
		/// no empty space to fill, so no defined start, no notion of scrolling
	}

	/// grid has no start position to reset to
	public void resetToStart()
	{
		/// grid doesn't care about this
		/// no empty space to fill, so no defined start, no notion of scrolling
	}

	/// grid uses an initial 0 position, and doesn't change it
	public Vector3 getCurrentPos()
	{
		return Vector3.zero;
	}

	/// grid overrides position in builder, forceSave then there for builder to call to redo save
	public bool forceSavePos()
	{
		// True because the saved start position is the snapped one, which can differ from the
		// transform.
		return true;
	}

	/// grid doesn't override rotation in builder, no forced save needed
	public bool forceSaveRot()
	{
		return false;
	}

	/// grid never needs to trigger reset on its own:
	public bool updateInRangeEndless()
	{
		return false;
	}

	public void alignItem(LevelItem item)
	{
		item.mTransform.eulerAngles = item.startAngles;
	}

	/// position just places it where it would go in the next chain:
	public void placeNextItem(LevelItem item, List<LevelItem> activeItems, int index, int total)
	{
		// Only the builder records values here, with the position snapped. In game, items keep
		// whatever position they already have.
		if (editorMode)
		{
			/// manage placement of items in builder mode:
			item.startAngles = item.mTransform.eulerAngles;
			item.startPos = getGridPosition(item.mTransform.position);
			item.startScale = item.mTransform.localScale;
		}
	}

	/// <summary>
	/// Snaps each axis to the nearest multiple of gridSize; every component must be non-zero.
	/// Example: x = 0.234 with cell 0.1 becomes round(2.34) * 0.1 = 0.2.
	/// </summary>
	private Vector3 getGridPosition(Vector3 startPos)
	{
		Vector3 gridPos = new Vector3(
			Mathf.Round(startPos.x / gridSize.x)*gridSize.x,
			Mathf.Round(startPos.y / gridSize.y)*gridSize.y,
			Mathf.Round(startPos.z / gridSize.z)*gridSize.z
			);
		return gridPos;
	}

	/// endless mode doesn't use grid as a delegate - can't do it, it always loads the whole thing at once
	public bool readyForNewEndlessItem(ColorSwitchCamera cam)
	{
		return false;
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

	/// grid controls switcher placement, don't auto add
	public bool autoSpawnSwitcher()
	{
		return false;
	}

	/// grid controls item splitting, don't auto add
	public bool autoSpawnGaps()
	{
		return false;
	}

	/// grid lets user control star placement, so don't auto add when empty
	public bool autoSpawnStar()
	{
		return false;
	}
}
