using System;
using System.Collections.Generic;
using UnityEngine;

using static Tether.Anim;

/// <summary>
/// Level layout that stacks a series of items vertically. This layout does not use the time host,
/// hence the need to stop the motion so the player has time to dodge the obstacle.
/// </summary>
public class LevelLayoutDelegateStackVertInverted : LevelLayoutDelegate {
	/// <summary>
	/// Flag to signal editor mode - we want to update startScale after operations take place.
	/// </summary>
	protected bool editorMode;

	/// <summary>
	/// Current max position.
	/// </summary>
	protected float maxPos;

	/// <summary>
	/// Initial start position of the layout.
	/// </summary>
	public float initPos = 10.0f;

	/// <summary>
	/// Actual start position of the layout.
	/// </summary>
	protected float startPos = 10.0f;

	/// <summary>
	/// Layout direction, used during placement of levels.
	/// </summary>
	protected Vector3 layoutDir = Vector3.up;

	/// <summary>
	/// Temporary storage of pending obstacles - we want to align these when we are
	/// either done spawning (i.e. the end of the manifest), or when we are about
	/// to spawn an obstacle or camera switcher.
	/// </summary>
	protected List<Transform> alignObstacles = new List<Transform>();

	/// <summary>
	/// Buffer distance from maxPos that triggers a new spawn.
	/// </summary>
	public float endlessObstacleBuffer = 5.0f;

	/// <summary>
	/// Defines how the item's are pivoted during construction/scaling
	/// </summary>
	public SlideDir itemPivot = SlideDir.Center;


	/// <summary>
	/// Inits this instance.
	/// </summary>
	public void init(bool isEditMode) {
		// Editor mode is stored for placeNextItem, which refreshes startScale from the live
		// transform when it is set.
		editorMode = isEditMode;
		// The default start is y 10, and items stack downward from here.
		maxPos = initPos;
		startPos = initPos;
	}

	/// <summary>
	/// Sets a new start position (to be used at level creation in the Level Editor).
	/// </summary>
	/// <param name="newStart">New start position.</param>
	public void setStartPosition(float newStart) {
		// Takes effect only at the next init.
		initPos = newStart;
	}

	/// <summary>
	/// Determine if the passed in item should use a bottom pivot.
	/// </summary>
	/// <returns><c>true</c>, if bottom pivot should be used, <c>false</c> otherwise.</returns>
	/// <param name="forItem">For item.</param>
	public bool usesBottomPivot(Tether.LevelItem forItem) {
		return false;
	}

	/// <summary>
	/// Determine if the passed in item should use a left edge pivot.
	/// </summary>
	/// <returns><c>true</c>, if batch pivot should be used, <c>false</c> otherwise.</returns>
	/// <param name="forItem">For item.</param>
	public bool usesLeftPivot(Tether.LevelItem forItem) {
		return false;
	}

	/// <summary>
	/// Determines if the passed in item should be sorted (when looping through the layout)
	/// by height.
	/// </summary>
	/// <returns><c>true</c>, if should sorted by height, <c>false</c> otherwise.</returns>
	public bool shouldSortItemsByHeight() {
		return true;
	}

	/// <summary>
	/// If shouldSortItemsByHeight returns <c>true</c>, determines if the sort should
	/// be from the bottom or from the top.
	/// </summary>
	/// <returns><c>true</c>, if sort should be performed using inverted order, <c>false</c> otherwise.</returns>
	public bool shouldSortItemsInverted() {
		// Inverted sort order, matching the top-to-bottom placement below.
		return true;
	}

	/// <summary>
	/// Flag to handle finding an item without length after an item with length (used
	/// to clean up links to stray obstacles).
	/// Also used in endless levels to remove old (off-screen) items after a power-up or
	/// on per frame checks. In such cases the list is automatically cleaned up when
	/// returning <c>false</c>. Returning <c>true</c> does not remove the offending item.
	/// </summary>
	/// <returns><c>true</c>, if out of range obstacles should be checked, <c>false</c> otherwise.</returns>
	public bool checkOutOfRangeObstacles() {
		return true;
	}

	/// <summary>
	/// Buffer for endless items (number of world units to check against).
	/// </summary>
	/// <returns>The tolerance.</returns>
	public float outOfRangeTolerance() {
		return 3.0f;
	}

	/// <summary>
	/// Flag to control if the layout should auto spawn switchers. Generally this is dependent
	/// upon if the item has mTimeInRange set to true.
	/// </summary>
	/// <returns><c>true</c>, if should spawn switchers, <c>false</c> otherwise.</returns>
	public bool autoSpawnSwitcher() {
		return true;
	}

	/// <summary>
	/// Flag to control if the layout should auto spawn gaps. Generally this is dependent
	/// upon if the item is an obstacle.
	/// </summary>
	/// <returns><c>true</c>, if should spawn gaps, <c>false</c> otherwise.</returns>
	public bool autoSpawnGaps() {
		return true;
	}

	/// <summary>
	/// Flag to control auto spawning stars.
	/// </summary>
	/// <returns><c>true</c>, if should spawn star, <c>false</c> otherwise.</returns>
	public bool autoSpawnStar() {
		return true;
	}

	/// <summary>
	/// Updates the start position - called when we reach the end of the manifest.
	/// </summary>
	public virtual void updateStartPos() {
		// Virtual, like placeNextItem. resetToStart is not virtual and always restores maxPos from
		// startPos, so an override must keep startPos in step.
		startPos = maxPos;
	}

	/// <summary>
	/// Resets the layout to the start position (i.e. position cached when updateStartPos
	/// was called last).
	/// </summary>
	public void resetToStart() {
		maxPos = startPos;
	}

	/// <summary>
	/// Flag to determine if position should be saved if it hasn't actually been moved.
	/// </summary>
	/// <returns><c>true</c>, if force save pos was ened, <c>false</c> otherwise.</returns>
	public bool forceSavePos() {
		return false;
	}

	/// <summary>
	/// Flag to determine if rotation should be saved if it hasn't actually been rotated.
	/// </summary>
	/// <returns><c>true</c>, if force save rot was ened, <c>false</c> otherwise.</returns>
	public bool forceSaveRot() {
		return false;
	}

	/// <summary>
	/// Flag to control if the endless layout should be updated while the camera is in range.
	/// </summary>
	/// <returns><c>true</c>, if endless layout should be updated as normal, <c>false</c>
	/// default behaviour, i.e. poping when camera is focused on next item).</returns>
	public bool updateInRangeEndless() {
		return false;
	}

	/// <summary>
	/// Aligns the item for placement.
	/// </summary>
	/// <param name="item">Item.</param>
	public void alignItem(Tether.LevelItem item) {
		item.mTransform.eulerAngles = item.startAngles;
	}

	/// <summary>
	/// Logic for placing an item in the "level", makes the necessary changes
	/// so that the item is located in the next spot in the manifest. This should be called
	/// after alignItem has finished against the same item.
	/// </summary>
	/// <param name="item">Item to place.</param>
	/// <param name="index">Item index being worked on.</param>
	/// <param name="total">Total items in level.</param>
	public virtual void placeNextItem(Tether.LevelItem item, List<Tether.LevelItem> activeItems, int index, int total) {
		// In editor mode, keep the start scale in sync with the current scale.
		if (editorMode) {
			// This is done before alignItem. saveObstacles writes scale only when startScale is
			// not one, so scaling done in the editor reaches the saved file.
			item.startScale = item.mTransform.localScale;
		}

		alignItem(item);

		Vector3 currentPos = layoutDir * maxPos;

		bool shouldAlignObstacles = false;

		// Negative sizes pass too and move the cursor up. Near-zero sizes keep the cursor and are
		// queued.
		if (Mathf.Abs(item.size) > Mathf.Epsilon) {
			// Items hang half their size below the cursor. Example: cursor 10 and size 4 put the
			// centre at y 8 and move the cursor to 6. item.startPos is not used.
			item.mTransform.localPosition = currentPos - layoutDir * (item.size * 0.5f);
			currentPos -= layoutDir * item.size;
		} else {
			shouldAlignObstacles = true;
		}

		// Only y is stored; x and z are 0 throughout.
		maxPos = currentPos.y;

		// Overrides of placeNextItem need this call after placement so that queued items follow
		// placed ones.
		updatePendingObstacles(item, shouldAlignObstacles);
	}

	/// <summary>
	/// Updates the pending obstacles, used to handle stars that should be collected over gaps (no
	/// need to handle switchers - they always get their own column).
	/// </summary>
	/// <param name="item">This particular run's item.</param>
	/// <param name="alignToNext">If we need to store this item for the next run.</param>
	protected void updatePendingObstacles(Tether.LevelItem item, bool alignToNext) {

		// Collectibles never flush the queue. A zero-size item copies its own unplaced position
		// onto earlier queued items and then queues itself, so only the last of such a run follows
		// the next placed item.
		bool alignPending = true;

		// If adding a collectible, stick around for the next loop.
		if (item is Tether.Collectible) {
			alignPending = false;
		}

		// Align any left over items to this item.
		if (alignPending && alignObstacles.Count > 0) {
			foreach (Transform obsTran in alignObstacles) {
				obsTran.localPosition = item.mTransform.localPosition;
			}

			alignObstacles.Clear();
		}

		// We need to align this obstacle, store it and check next time.
		if (alignToNext == true) {
			// Queued transforms survive init and resetToStart.
			alignObstacles.Add(item.mTransform);
		}
	}

	/// <summary>
	/// Gets the current maximum pos of the layout. For resizing requirements.
	/// </summary>
	public Vector3 getCurrentPos() {
		return layoutDir * maxPos;
	}

	/// <summary>
	/// Flag to see if time is up for layout to make room for a new endless item by popping off an old one. This
	/// is generally done usign the view port, thus the level layout must be aware of the camera.
	/// </summary>
	/// <returns><c>true</c>, if for new endless item was ready, <c>false</c> otherwise.</returns>
	/// <param name="cam">Camera for endless item comparison.</param>
	public bool readyForNewEndlessItem(ColorSwitchCamera cam) {
		// For the most part, we generally wait for the entire visible bounds to clear the first endless object
		// before sending out the mic for more endless items.
		Vector2 bounds = cam.getVisibleBounds();
		// True while the cursor is strictly above bounds.x minus the buffer. Example: bounds.x -8
		// and buffer 5 give ready while maxPos is above -13, but not at -13.
		return maxPos > bounds.x - endlessObstacleBuffer;
	}

	/// <summary>
	/// Determines if the layout should take over removing old items from the endless item list.
	/// This method is called every frame (similar to obstacleOutofRange), so in this case it
	/// does not need to return true each time.
	/// </summary>
	/// <returns><c>true</c>, if remove should be handled by this instance, <c>false</c> otherwise.</returns>
	public bool controlEndlessRemove() {
		return false;
	}

	/// <summary>
	/// Controls how many items to remove from the endless list (only called if the flag controlEndlessRemove
	/// returns true. The count returned should be at least 1.
	/// </summary>
	/// <returns>The endless item count to remove.</returns>
	/// <param name="cam">Camera.</param>
	/// <param name="items">Items.</param>
	public int countEndlessItemsToRemove(ColorSwitchCamera cam, List<Tether.LevelItem> items,
			ILevelLayoutGameDelegate gameDelegate) {
		return 0;
	}
}
