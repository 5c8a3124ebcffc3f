/*
 * Base behaviour for an obstacle placed in a level layout. Each enabled instance joins a shared
 * static list and the managed fixed-update loop, and static helpers reset, recolor, pause or sort
 * every item in that list. Awake gathers collectibles and OnEnable registers the item. Start then
 * applies the stored difficulty, caches the child speed, range, color, fade and trigger
 * components, and pushes speed and colors down to them; later calls fan out to those cached
 * arrays. Visibility comes either from a Unity CullingGroup or from a manual vertical-bounds test,
 * and both end in setInRange or setOutOfRange.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using Tether;

namespace Tether
{
	public class LevelItem : MonoBehaviour, IManagedFixedUpdate
	{
		/// <summary>
		/// Cleared whenever ActiveItems gains or loses a member; SortItems checks it so the list is
		/// re-sorted only after such a change.
		/// </summary>
		public static bool ActiveItemsSorted = false;
		/// <summary>
		/// Holds every enabled LevelItem, added in OnEnable and removed in OnDisable; the static
		/// reset, color and pause helpers walk it in its current order.
		/// </summary>
		public static List<LevelItem> ActiveItems = new List<LevelItem>();
		/// <summary>
		/// World-space span over which getVerticalHue and getHorizontalHue run through one full hue
		/// cycle for gizmo colors.
		/// </summary>
		protected static float hueDistance = 80;
		protected static float gizmoAlphaSolid = 0.15f;
		protected static float gizmoAlphaWire = 0.3f;

		[Header("Prefab-only Parameters")]
		public string spawnName;
		public string catalogGroup;
		public ColorModel.Preset endlessForceSwitch; // preset that's enforced for pre-timeline levelitems in endless
		public bool endlessForceStar;
		/// <summary>
		/// CompareItemSpawnLevel rounds the x value to an int when ordering items.
		/// </summary>
		public Vector2 endlessStartEnd = new Vector2(0f, -1f); // start to end level to spawn during endless mode
		/// <summary>
		/// setDifficulty compares the level against these values: with (10, 20), level 10 is Easy,
		/// 15 is Medium and 21 is Hard; a y of zero or less keeps levels above x Easy.
		/// </summary>
		public Vector2 endlessMediumHard = new Vector2(10f, 20f); // Level where the obstacke becomes medium then hard. Actual difficulty value is set randomly between these values
		public bool endlessAvailable = false; // Is this item available in Endless mode?
		[Label("Can Reverse Motion")]
		public bool endlessCanReverse = false; // Should we advertise the ability to be reversed?
		public bool canReverseEndlessOnly = false;
		[Label("Can Flip")]
		public bool endlessCanFlip = false; // can this be flipped vertically?
		public bool canFlipEndlessOnly = false;
		public bool isSafe = false; // did this obstacle originally appear in Explore mode?

		[Header("Level Layout Parameters")]
		public float size = 6f;
		public float speed = 1f;
		[Tooltip("Additional distance beyond the size to allow for off-screen culling. Set this higher if the obstacle extends outside it's bounding circle.")]
		public float cullingBuffer =1f;
		[Header("Level Difficulty Rating, used for most modes")]
		public ObstacleAnimBase.Difficulty difficulty;
		[Header("Level Difficulty Rating 0-100")]
		public float customDifficulty;
		/// <summary>
		/// Random value last passed to applyDifficulty; setDifficulty compares against it to skip
		/// reapplying an unchanged setting.
		/// </summary>
		private float localRandom = 0;

		[NonSerialized]
		public Transform mTransform;
		[NonSerialized]
		public LevelItem itemParent;
		/// <summary>
		/// Filled in Start and sorted by hierarchy score, so ManagedFixedUpdate steps the controls
		/// in that order; it is null until Start, which every loop over it checks.
		/// </summary>
		protected List<ISpeedControl> speedControls;
		/// <summary>
		/// Fetched lazily by setInRange and setOutOfRange as well as by Start, because
		/// setCullingGroup or checkVisibleBounds can run before Start.
		/// </summary>
		private IRangeControl[] rangeControls;
		private IColorControl[] colorControls;
		private IFadeControl[] fadeControls;
		private ObstacleAnimTrigger[] triggers;

		[HideInInspector]
		public bool inRange = true;

		/// <summary>
		/// Created by setCullingGroup and disposed in OnDestroy; while it exists, reset leaves the
		/// range state to its visibility events.
		/// </summary>
		protected CullingGroup cullGroup;
		protected Vector3 cullPos;
		/// <summary>
		/// Stays negative until setCullingGroup stores a sphere, which is what lets the selected
		/// gizmo skip the cyan sphere.
		/// </summary>
		protected float cullRad = -1;

		/// <summary>
		/// Cleared by the Start of an enclosing LevelItem or by setAnimationsActive(false); while
		/// false, ManagedFixedUpdate does not step the speed controls.
		/// </summary>
		protected bool speedControlUpdateAllowed = true;

		[HideInInspector]
		public bool reversed;
		[HideInInspector]
		public bool flipped;

		[Header("Custom starting position / rotation")]
		public Vector3 startPos = Vector3.zero; // absolute position
		public Vector3 startAngles = Vector3.zero; // absolute rotation
		public Vector3 startScale = Vector3.one; // absolute scale

		[NonSerialized]
		public bool switcherDisabled; // should the collectible switcher stay invisible?

		public Collectible collectSwitch; // this needs to be referenced every time the obstacle is spawned so we get positive bonus
		public Collectible[] collectStars;

		/// <summary>
		/// Subclasses override these to mark a layout's start or end; a plain item is neither.
		/// </summary>
		public virtual bool isStart { get { return false; } }
		public virtual bool isEnd { get { return false; } }

		void OnEnable()
		{
			// Caches the transform before anything uses mTransform, including the fixed-update
			// loop registered next.
			mTransform = transform;
			ManagedUpdateController.registerFixedUpdate(this);

			// The Contains check keeps one entry per item even if OnEnable runs again without a
			// matching OnDisable.
			if(!ActiveItems.Contains(this))
			{
				ActiveItems.Add(this);
				ActiveItemsSorted = false;
			}

			enableInstance();
		}

		void OnDisable()
		{
			ManagedUpdateController.unregisterFixedUpdate(this);

			if(ActiveItems.Contains(this))
			{
				ActiveItems.Remove(this);
				ActiveItemsSorted = false;
			}

			disableInstance();
		}

		void Start()
		{
			// Reapplies the inspector difficulty and the stored random value to every child
			// animation before the controls are gathered.
			applyDifficulty(difficulty, localRandom);

			// Every nested LevelItem other than this one, inactive ones included, has its own
			// stepping turned off, so speed controls found below here are stepped from this item's
			// loop.
			LevelItem[] allsubitems = gameObject.GetComponentsInChildren<LevelItem>(true);
			if(allsubitems.Length > 0)
			{
				for(int i = 0; i < allsubitems.Length; i++)
				{
					if(allsubitems[i] != this)
						allsubitems[i].speedControlUpdateAllowed = false;
				}
			}
				
			speedControls = new List<ISpeedControl>();
			// This overload fills the existing list with every speed control in the hierarchy,
			// inactive ones included.
			gameObject.GetComponentsInChildren<ISpeedControl>(true, speedControls);
			for(int i = 0; i < speedControls.Count; i++)
			{
				// Switches each control to manual updating with this item's transform; from then
				// on ManagedFixedUpdate calls performManualUpdate on it.
				speedControls[i].enableManualUpdate(mTransform);
			}
			// Ascending hierarchy score, so a control scoring 1 is stepped before one scoring 2.
			speedControls.Sort(CompareSpeedControlDepth);

			// Kept if setInRange or setOutOfRange already fetched it.
			if(rangeControls == null)
				rangeControls = gameObject.GetComponentsInChildren<IRangeControl>(true);

			colorControls = gameObject.GetComponentsInChildren<IColorControl>(true);
			fadeControls = gameObject.GetComponentsInChildren<IFadeControl>(true);
			triggers = gameObject.GetComponentsInChildren<ObstacleAnimTrigger>(true);

			// Runs after the arrays are filled so the initial speed and colors reach every child.
			setSpeed(speed);
			updateColors();

			startInstance();
		}

		/// <summary>
		/// Orders by getHierarchyScore ascending; equal scores return 0, and because List.Sort is
		/// unstable such controls may end up in either order.
		/// </summary>
		public static int CompareSpeedControlDepth(ISpeedControl lhs, ISpeedControl rhs)
		{
			float lhsVal = lhs.getHierarchyScore();
			float rhsVal = rhs.getHierarchyScore();

			if(lhsVal > rhsVal)
				return 1;
			else if(lhsVal < rhsVal)
				return -1;
			else
				return 0;
		}

		protected virtual void disableInstance() {}

		protected virtual void enableInstance() {}
		protected virtual void startInstance() {}

		void Awake()
		{
			// Runs in Awake so collectStars and collectSwitch exist before OnEnable and Start;
			// only active children are searched here.
			gatherCollectibles();
		}

		public virtual void setAnimationsActive(bool enable)
		{
			speedControlUpdateAllowed = enable;
		}

		/// <summary>
		/// Called by ManagedUpdateController each fixed step while the item is registered; does
		/// nothing before Start fills speedControls.
		/// </summary>
		public virtual void ManagedFixedUpdate() // updates position only
		{
			if(speedControlUpdateAllowed && speedControls != null)
			{
				int scCount = speedControls.Count;
				for(int i = 0; i < scCount; i++)
				{
					speedControls[i].performManualUpdate();
				}
			}
		}
			
		public virtual Vector3 getPosition()
		{
			return mTransform.position;
		}

		/// <summary>
		/// With size 6 and layoutDir up, an item at y 10 ends at y 13 and starts at y 7 (see
		/// getPositionStart).
		/// </summary>
		public virtual Vector3 getPositionEnd(Vector3 layoutDir)
		{
			return mTransform.position + layoutDir * (size * 0.5f);
		}

		public virtual Vector3 getPositionStart(Vector3 layoutDir)
		{
			return mTransform.position - layoutDir * (size * 0.5f);
		}

		/// <summary>
		/// Treats startPos as the item's leading edge and moves the transform half of size ahead
		/// along layoutDir, so size 6 placed from y 0 lands at y 3.
		/// </summary>
		public virtual Vector3 setPosition(Vector3 startPos, Vector3 layoutDir)
		{
			mTransform.position = startPos + layoutDir * (size * 0.5f);

			return mTransform.position;
		}

		/// <summary>
		/// Two passes: the first counts stars so collectStars is sized exactly, and the second
		/// fills it. The first Switcher found goes into collectSwitch unless one is already
		/// assigned.
		/// </summary>
		protected virtual void gatherCollectibles()
		{
			Collectible[] allCollects = gameObject.GetComponentsInChildren<Collectible>();

			int sCount = 0;
			for(int i = 0; i < allCollects.Length; i++)
			{
				if(allCollects[i].type == Collectible.Type.Star)
					sCount++;
			}

			collectStars = new Collectible[sCount];

			sCount = 0;
			for(int i = 0; i < allCollects.Length; i++)
			{
				if(allCollects[i].type == Collectible.Type.Star)
				{
					collectStars[sCount] = allCollects[i];
					sCount++;
				}
				else if(collectSwitch == null && allCollects[i].type == Collectible.Type.Switcher)
				{
					collectSwitch = allCollects[i];
				}
			}
		}

		public Collectible[] returnCollectibles()
		{
			Collectible[] allCollects = gameObject.GetComponentsInChildren<Collectible>();
			return allCollects;
		}

		/// <summary>
		/// Despawns the switcher, flags it and deactivates its object; resetSwitcher undoes all
		/// three.
		/// </summary>
		public virtual void hideSwitcher()
		{
			if(collectSwitch != null)
			{
				collectSwitch.despawnItem();
				switcherDisabled = true;
				collectSwitch.gameObject.Deactivate();
			}
		}

		/// <summary>
		/// Restores full alpha and current colors and resets triggers; without a culling group the
		/// item is forced back in range, since no visibility event would do it.
		/// </summary>
		public virtual void reset()
		{
			setAlpha(1f);
			updateColors();

			if(cullGroup == null)
				setInRange();
			
			if(triggers != null)
			{
				foreach(ObstacleAnimTrigger t in triggers)
				{
					t.reset();
				}
			}
		}

		public virtual void resetSwitcher()
		{
			if(collectSwitch != null)
			{
				collectSwitch.refreshItem();
				switcherDisabled = false;
				collectSwitch.gameObject.Activate();
			}
		}

		/// <summary>
		/// Forwards a continue to the speed controls and triggers only, leaving colors, alpha and
		/// range untouched, unlike reset.
		/// </summary>
		public virtual void resetFromContinue()
		{
			if(speedControls != null)
			{
				for(int i = 0,iCount = speedControls.Count; i < iCount; i++)
				{
					speedControls[i].resetFromContinue();
				}
			}

			if(triggers != null)
			{
				for(int i = 0, iCount = triggers.Length; i < iCount; i++)
				{
					triggers[i].resetFromContinue();
				}
			}
		}

		public static void resetAll()
		{
			for(int i = 0, iCount = LevelItem.ActiveItems.Count; i < iCount; i++)
				LevelItem.ActiveItems[i].reset();
		}

		public static void resetAllOnContinue()
		{
			for(int i = 0, iCount = LevelItem.ActiveItems.Count; i < iCount; i++)
				LevelItem.ActiveItems[i].resetFromContinue();
		}

		public static void updateAllColors()
		{
			for(int i = 0, iCount = LevelItem.ActiveItems.Count; i < iCount; i++)
				LevelItem.ActiveItems[i].updateColors();
		}

		public virtual void updateColors()
		{
			// propagate down tree
			if(colorControls != null)
			{
				foreach(IColorControl cc in colorControls)
				{
					cc.updateColor();
				}
			}
		}

		public virtual void setAlpha(float newAlpha)
		{
			if(fadeControls != null)
			{
				foreach(IFadeControl fc in fadeControls)
				{
					fc.setAlpha(newAlpha);
				}
			}
		}

		protected void resetAnimations()
		{
			if(speedControls != null)
			{
				for(int i = 0, iCount = speedControls.Count; i < iCount; i++)
				{
					speedControls[i].reset();
				}
			}
		}

		/// <summary>
		/// Stores the speed even before Start; Start calls this again with the stored value once
		/// the controls exist.
		/// </summary>
		public void setSpeed(float newSpeed)
		{
			speed = newSpeed;
			if(speedControls != null)
			{
				foreach(ISpeedControl sc in speedControls)
				{
					sc.setSpeed(speed);
				}
			}
		}

		/// <summary>
		/// A CullingGroup has to be disposed explicitly, so this releases it with the item.
		/// </summary>
		void OnDestroy()
		{
			if(cullGroup != null)
			{
				cullGroup.Dispose();
				cullGroup = null;
			}
		}

		public virtual void pauseItem()
		{
			
		}

		public virtual void unpauseItem()
		{
			
		}

		/// <summary>
		/// Iterating with foreach throws if a pauseItem override enables or disables an item, since
		/// that changes ActiveItems.
		/// </summary>
		public static void pauseAll()
		{
			foreach(LevelItem li in ActiveItems)
			{
				li.pauseItem();
			}
		}

		public static void unpauseAll()
		{
			foreach(LevelItem li in ActiveItems)
			{
				li.unpauseItem();
			}
		}

		/// <summary>
		/// Registers one bounding sphere around the item's span, taking Vector3.up as the layout
		/// direction. With size 6 and cullingBuffer 1, the sphere is centered on the item with
		/// radius 1 + 3 = 4. Only the first of the four slots counts, because of
		/// SetBoundingSphereCount(1). The item starts out of range until the group reports it
		/// visible.
		/// </summary>
		public virtual void setCullingGroup(Camera cam)
		{
			cullGroup = new CullingGroup();
			cullGroup.targetCamera = cam;
			BoundingSphere[] spheres = new BoundingSphere[4] ; // 4 = maximum bounds count per item
			Vector3 posStart = getPositionStart(Vector3.up);
			Vector3 posEnd = getPositionEnd(Vector3.up);
			Vector3 diff = posEnd - posStart;
			float rad = cullingBuffer + diff.magnitude * 0.5f;
			spheres[0] = new BoundingSphere(posStart + diff*0.5f, rad);
			cullGroup.SetBoundingSpheres(spheres);
			cullGroup.SetBoundingSphereCount(1);
			cullGroup.onStateChanged = CullingStateChange;

			cullPos = posStart + diff*0.5f;
			cullRad = rad;

			setOutOfRange();
		}

		/// <summary>
		/// Reacts only to transitions, so a sphere that stays visible or invisible triggers
		/// nothing.
		/// </summary>
		protected void CullingStateChange(UnityEngine.CullingGroupEvent evt)
		{
			if(evt.hasBecomeInvisible)
			{
				setOutOfRange();
			}
			else if(evt.hasBecomeVisible)
			{
				setInRange();
			}
		}

		// the corners of the space the item takes, for clearing passed items in endless
		public virtual void getEndlessBounds(out Vector2 min, out Vector2 max)
		{
			Vector3 start = getPositionStart(Vector3.up);
			Vector3 end = getPositionEnd(Vector3.up);
			min = Vector2.Min(start, end);
			max = Vector2.Max(start, end);
		}

		/// <summary>
		/// Vertical overlap test in which the item spans y ± (size + tolerance), a full size each
		/// way. With y 20, size 6 and tolerance 1 the span is 13 to 27: camera bounds (10, 15)
		/// overlap because 15 falls inside, while (0, 12) do not. The first clause catches a camera
		/// range that covers the whole span.
		/// </summary>
		public virtual void checkVisibleBounds(ColorSwitchCamera cam, Vector2 camBounds, float tolerance)
		{
			float itemY = mTransform.position.y;
			float startY = size + tolerance;
			Vector2 compBounds = new Vector2(itemY - startY, itemY + startY);

			if( (camBounds.x <= compBounds.x && camBounds.y >= compBounds.y) ||
				(camBounds.x >= compBounds.x && camBounds.x <= compBounds.y) ||
				(camBounds.y >= compBounds.x && camBounds.y <= compBounds.y)
			)
			{
				setInRange();
			}
			else
			{
				setOutOfRange();
			}
		}

		/// <summary>
		/// Marks the item in range and forwards the call to each range control, gathering them
		/// first if Start has not yet run.
		/// </summary>
		public virtual void setInRange()
		{
			inRange = true;
			if(rangeControls == null)
				rangeControls = gameObject.GetComponentsInChildren<IRangeControl>(true);

			if(rangeControls != null)
			{
				for(int i = 0, iCount = rangeControls.Length; i < iCount; i++)
				{
					rangeControls[i].setInRange();
				}
			}
		}

		public virtual void setOutOfRange()
		{
			inRange = false;

			if(rangeControls == null)
				rangeControls = gameObject.GetComponentsInChildren<IRangeControl>(true);
				
			if(rangeControls != null)
			{
				for(int i = 0, iCount = rangeControls.Length; i < iCount; i++)
				{
					rangeControls[i].setOutOfRange();
				}
			}
		}

		/// <summary>
		/// Maps tiers 0, 1 and 2 to Easy, Medium and Hard, treating any other value as Easy; an
		/// unchanged tier returns early, otherwise the difficulty is applied with random value 0.
		/// </summary>
		public void setDifficultyTier(int difficultyTier, float randomVal)
		{
			ObstacleAnimBase.Difficulty diff;
			switch(difficultyTier)
			{
			default:
			case 0:
				diff = ObstacleAnimBase.Difficulty.Easy;
				break;
			case 1:
				diff = ObstacleAnimBase.Difficulty.Medium;
				break;
			case 2:
				diff = ObstacleAnimBase.Difficulty.Hard;
				break;
			}
				
			if(difficulty == diff)
				return;

			applyDifficulty(diff, 0);
		}

		/// <summary>
		/// Picks Easy, Medium or Hard from difficultyLevel against endlessMediumHard. For Easy,
		/// randomVal is scaled into 0..minEasyRange, so with the default of 0 an easy item always
		/// gets random 0. Nothing is reapplied when both the difficulty and the random value match
		/// the current ones.
		/// </summary>
		public void setDifficulty(int difficultyLevel, float randomVal, float minEasyRange = 0f)
		{
			ObstacleAnimBase.Difficulty diff;

			if(difficultyLevel <= endlessMediumHard.x)
			{
				diff = ObstacleAnimBase.Difficulty.Easy;
				randomVal = Mathf.Lerp(0f, minEasyRange, randomVal);
			}
			else if(difficultyLevel <= endlessMediumHard.y)
			{
				diff = ObstacleAnimBase.Difficulty.Medium;
			}
			else if(endlessMediumHard.y <= 0f)
			{
				diff = ObstacleAnimBase.Difficulty.Easy;
			}
			else
			{
				diff = ObstacleAnimBase.Difficulty.Hard;
			}

			if(difficulty == diff && Mathf.Abs(localRandom - randomVal) < Mathf.Epsilon)
				return;

			applyDifficulty(diff, randomVal);
		}

		/// <summary>
		/// Stores the pair, pushes it to every ObstacleAnimBase below the item (inactive ones
		/// included), and has each one recompute its cycle time.
		/// </summary>
		protected virtual void applyDifficulty(ObstacleAnimBase.Difficulty diff, float randomVal = 0)
		{
			difficulty = diff;
			localRandom = randomVal;

			ObstacleAnimBase[] animBase = gameObject.GetComponentsInChildren<ObstacleAnimBase>(true);

			if(animBase != null)
			{
				foreach(ObstacleAnimBase ab in animBase)
				{
					ab.setDifficulty(diff);
					ab.setRandom(randomVal);
					ab.updateCycleTime();
				}
			}
		}

		/// <summary>
		/// Only fields present in the entry override the prefab values; pos, rot and scale are also
		/// written straight to the transform, while speed is stored but not pushed to the controls
		/// here.
		/// </summary>
		public virtual void updateFromEntry(LevelLayoutLoader.ObstacleEntry entry)
		{
			if(entry == null)
				return;
			
			if(entry.size.HasValue)
				size = entry.size.Value;

			if(entry.speed.HasValue)
				speed = entry.speed.Value;

			if(entry.difficulty.HasValue)
				setDifficultyTier(entry.difficulty.Value, 0f);

			if(entry.customDiff.HasValue)
				customDifficulty = entry.customDiff.Value;

			if(entry.pos.HasValue)
			{
				startPos = entry.pos.Value;
				transform.position = startPos;
			}

			if(entry.rot.HasValue)
			{
				startAngles = entry.rot.Value;
				transform.eulerAngles = startAngles;
			}

			if(entry.scale.HasValue)
			{
				startScale = entry.scale.Value;
				// NOTE: some leveletios already use localScale for flipping direction
				transform.localScale = startScale;
			}

			if(entry.forceColor.HasValue)
				endlessForceSwitch = entry.forceColor.Value;
		}
			
		/// <summary>
		/// Distance test against a sphere of diameter size around the transform, regardless of
		/// rotation.
		/// </summary>
		public bool containsPosition(Vector3 pos)
		{
			return (transform.position - pos).magnitude < size * 0.5f;
		}

		/// <summary>
		/// Sorts the shared list, not just this item. The dirty flag skips the sort until an item
		/// is added or removed, so items that merely move keep their old order.
		/// </summary>
		public void SortItems()
		{
			if(ActiveItemsSorted)
				return; // only sort when items are dirty

			LevelItem.ActiveItems.Sort(LevelItem.CompareItemHeight);
			ActiveItemsSorted = true;
		}

		// This sorted the ActiveItems-list by height (y value) in ascending order.
		public static int CompareItemHeight(LevelItem lhs, LevelItem rhs)
		{
			if (lhs == rhs)
				return 0;

			float heightDiff = lhs.transform.position.y - rhs.transform.position.y;
			// Height differences within Mathf.Epsilon count as equal.
			if (Mathf.Abs(heightDiff) > Mathf.Epsilon) {
				if (heightDiff > 0f)
					return 1;
				if (heightDiff < 0f)
					return -1;
			}

			return 0;
		}

		/// <summary>
		/// Same test with the signs swapped, for descending height.
		/// </summary>
		public static int CompareItemHeightInverted(LevelItem lhs, LevelItem rhs)
		{
			if (lhs == rhs)
				return 0;

			float heightDiff = lhs.transform.position.y - rhs.transform.position.y;
			if (Mathf.Abs(heightDiff) > Mathf.Epsilon) {
				if (heightDiff > 0f)
					return -1;
				if (heightDiff < 0f)
					return 1;
			}

			return 0;
		}

		/// <summary>
		/// Orders by the rounded first spawn level, so 2.4 and 1.6 both become 2 and tie.
		/// </summary>
		public static int CompareItemSpawnLevel(LevelItem lhs, LevelItem rhs)
		{
			if (lhs == rhs)
				return 0;

			int spawnDiff = Mathf.RoundToInt(lhs.endlessStartEnd.x) - Mathf.RoundToInt(rhs.endlessStartEnd.x);
			if (spawnDiff != 0) {
				if (spawnDiff > 0)
					return 1;
				if (spawnDiff < 0)
					return -1;
			}

			return 0;
		}

		// for when the player collides directly with something
		public virtual void collisionEnter(Collision2D coll, GameObject obj)
		{

		}

		// for when the player crosses a switch trigger
		public virtual void triggerEnter(Collider2D coll, Collider2D obj)
		{
			
		}

		/// <summary>
		/// Copies layout and endless settings only; runtime state, cached controls and collectibles
		/// remain this item's own.
		/// </summary>
		protected virtual void copyFrom(LevelItem other)
		{
			spawnName = other.spawnName;
			catalogGroup = other.catalogGroup;
			endlessForceSwitch = other.endlessForceSwitch;
			endlessForceStar = other.endlessForceStar;
			endlessStartEnd = other.endlessStartEnd;
			endlessMediumHard = other.endlessMediumHard;
			endlessAvailable = other.endlessAvailable;
			endlessCanReverse = other.endlessCanReverse;
			endlessCanFlip = other.endlessCanFlip;
			isSafe = other.isSafe;

			size = other.size;
			speed = other.speed;
			cullingBuffer = other.cullingBuffer;

			difficulty = other.difficulty;
			customDifficulty = other.customDifficulty;

			startPos = other.startPos;
			startAngles = other.startAngles;
			startScale = other.startScale;
		}

		/// <summary>
		/// Maps the bottom edge's y into a hue. A bottom at y 40 gives 40 % 80 / 80 = 0.5, plus 0.3
		/// gives 0.8; a bottom at y 80 gives 0.3. Abs makes negative positions mirror positive
		/// ones.
		/// </summary>
		protected float getVerticalHue()
		{
			float initialPos = transform.position.y - size * 0.5f;
			float normalizedCurrentHeight = Mathf.Clamp01(Mathf.Abs(initialPos % hueDistance) / hueDistance);
			float turnabout = (0.3f + normalizedCurrentHeight) % 1f;

			return turnabout;
		}

		protected float getHorizontalHue()
		{
			float initialPos = transform.position.x - size * 0.5f;
			float normalizedCurrentHeight = Mathf.Clamp01(Mathf.Abs(initialPos % hueDistance) / hueDistance);
			float turnabout = (0.3f + normalizedCurrentHeight) % 1f;

			return turnabout;
		}

		/// <summary>
		/// Asks the layout model, or failing that the editor organizer, whether this item is laid
		/// out from its bottom; the answer is false when neither instance exists.
		/// </summary>
		protected virtual bool useBottomPivot()
		{
			ILevelItemManager mgr = null;
			if (LevelLayoutModel.Instance != null) {
                mgr = LevelLayoutModel.Instance;
            } else if (LevelEditorOrganizer.Instance != null) {
                mgr = LevelEditorOrganizer.Instance;
            }

			if (mgr != null) {
				return mgr.layoutBottomPivot(this);
			}
			return false;
		}

		void OnDrawGizmosSelected()
		{
			drawGizmoDefault(true);

			if(cullRad > 0)
			{
				Gizmos.color = Color.cyan;
				Gizmos.DrawWireSphere(cullPos, cullRad);
			}

			if(cullRad > 0)
			{
				Gizmos.color = Color.cyan;
				Gizmos.DrawWireSphere(cullPos, cullRad);
			}
		}

		void OnDrawGizmos()
		{
			drawGizmoDefault(false);
		}

		/// <summary>
		/// Tints by vertical hue and lifts the box by half of size for bottom-pivot layouts. When
		/// selected it uses alpha 0.15, otherwise 0.3. In range it draws a 5-wide box, filled only
		/// when selected; out of range it always draws a 10-wide wireframe.
		/// </summary>
		protected virtual void drawGizmoDefault(bool selected)
		{
			Gizmos.color = Color.HSVToRGB(getVerticalHue(), 0.8f, 0.8f, false);

			Gizmos.color = selected
							  ? Colors.alpha(Gizmos.color, gizmoAlphaSolid)
							  : Colors.alpha(Gizmos.color, gizmoAlphaWire);
			Vector3 pos =  transform.position;
			if(useBottomPivot())
				pos += Vector3.up * size*0.5f;

			if(inRange)
			{
				if(selected)
					Gizmos.DrawCube(pos, new Vector3(5f, size, 1f));
				else
					Gizmos.DrawWireCube(pos, new Vector3(5f, size, 1f));
			}
			else
			{
				if(selected)
					Gizmos.DrawWireCube(pos, new Vector3(10f, size, 1f));
				else
					Gizmos.DrawWireCube(pos, new Vector3(10f, size, 1f));
			}
		}
	}
}
