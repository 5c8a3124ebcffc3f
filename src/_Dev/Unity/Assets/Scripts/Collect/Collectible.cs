/*
 * Manages one pickup in a level: it shows or hides its item, particles and sprites, and watches
 * trigger contacts from a ball, a paddle or a physical obstacle. Collection is handed to an
 * ICollectibleDelegate taken from the running game or test controller. consumeItem, despawnItem
 * and spawnItem flip the shared consumed flag, which triggerEntered checks so a pickup is not
 * collected again until it is spawned. A static set of enabled spawners lets respawnAll,
 * respawnAllType and clearAllOverrides act on every registered pickup at once. A temporary
 * override object can stand in for the normal visuals, and getCollectCount and getCollectFx prefer
 * its values.
 */
using System.Collections.Generic;
using System.Collections;
using UnityEngine;

namespace Tether
{
	public class Collectible : LevelItem, IManagedFixedUpdate
	{
		/// <summary>
		/// Holds pickups whose spawn mode fits the current game mode. OnEnable adds to it and
		/// OnDisable removes from it, and both skip the set while isOverriding is true.
		/// </summary>
		public static HashSet<Collectible> ActiveSpawners = new HashSet<Collectible>();
		public static bool isOverriding = false;

		public enum CollectMode
		{
			Ball,
			Paddle,
			BothBallAndPaddle
		}
		public enum SpawnMode
		{
			All,
			EndlessOnly,
			NotEndless
		}
		public enum Type
		{
			ColorSwitch,
			/// <summary>
			/// These aliases share ColorSwitch's value 0, so Star is 1 and each later member counts
			/// on from there. Unity stores enum fields as numbers, so inserting or reordering
			/// members changes what saved scenes and prefabs refer to.
			/// </summary>
			Switcher = ColorSwitch,
			Switch = ColorSwitch,
			Star,
			PhoenixFireball,
			LaunchNode,
			LaunchBonusTrigger,

			BrickPowerupGrow,
			BrickPowerupShrink,
			BrickPowerupFast,
			BrickPowerupSlow,
			BrickPowerupMultiball,
			BrickPowerupShooter,
			BrickPowerupSpike,
			BrickPowerupSwitch,

			BrickPowerupMagnet,
			BrickPowerupRocket,
			BrickPowerupReset,

			ReboundTriggerEnd,
			SummerSubmarine,
			SummerJellyfish,

			WorldCupPlayerNode,
			WorldCupTargetRange,

			BrickPowerupPhoenix,
			BrickPowerupBomb,

			BrickPowerupLaserVertical,
			BrickPowerupLaserHorizontal,
			BrickPowerupLaserCross,

			KeyPiece,
			Unlockable,
			OneTimeCollect,
		}

		[Header("Collectible Parameters")]
		public GameObject item;
		[Tooltip("Emission will stop on collection and resume on reset")]
		public ParticleSystem[] activeParticles;
		[Tooltip("A prefab to replace the Item value with. This will spawn when the instance starts and Destroy the existing visible item.")]
		public GameObject itemPrefabReplacement;
		/// <summary>
		/// Set once the replacement prefab has been instantiated, so a later startInstance does not
		/// replace the item again.
		/// </summary>
		bool itemPrefabSpawned = false;
		public bool autoSpawn = true;
		public bool resetItemOnSpawn = false;
		Collider2D mCol;
		public bool setColor;
		public SpriteRenderer[] sprites;
		public SpriteRenderer sprite;
		[Header("How many to award?")]
		public int collectCount = 1;
		public Type type = Type.ColorSwitch;

		[HideInInspector]
		public bool overrideType = false;
		[HideInInspector]
		public bool blockAutoSpawn = false;
		[HideInInspector]
		public Type typeOverride = Type.ColorSwitch;
		public GameObject itemOverride;
		SpriteRenderer itemOverrideSprite;


		[Header("Collection effect prefab")]
		public GameObject collectFx;

		/// <summary>
		/// Set by consumeItem or despawnItem and cleared by spawnItem, refreshItem or OnEnable.
		/// triggerEntered ignores contacts while it is set.
		/// </summary>
		bool consumed;

		[Header("Respawn after collect")]
		public bool respawnAfterCollect = false;

		public float timeToRespawn = 20;
		/// <summary>
		/// Deadline on the level clock, written by setRespawnTimer. The code only checks that it is
		/// positive.
		/// </summary>
		float respawnTime = 0;
		Coroutine respawnRoutine;

		[Header("Can this be upgraded to a bonus star?")]
		public bool allowBonusUpgrade = true;

		[Header("Who can collect?")]
		public CollectMode collectMode;
		public bool allowPhysicalObstacleCollects = false;

		[Header("Flag the level when collected? (Locked = no)")]
		public ProgressModel.LevelStatus levelFlag = ProgressModel.LevelStatus.Locked;
		[Header("Replace with this if already flagged")]
		public GameObject replaceIfCollected;

		[Header("Spawn in endless, levels of both?")]
		public SpawnMode spawnMode = SpawnMode.All;

		[Header("For Switchers - which colors are valid?")]
		public ColorModel.Preset[] colorTypes;


		public ICollectibleDelegate gameDelegate = null;

		public static void respawnAll()
		{
			foreach (Collectible item in Collectible.ActiveSpawners)
			{
				item.spawnItem();
			}
		}

		public static void respawnAllType(Type which)
		{
			foreach (Collectible item in Collectible.ActiveSpawners)
			{
				if (item.type == which)
				{
					item.spawnItem();
				}
			}
		}

		public delegate bool CollectiblePredicate(Collectible item);
		/// <summary>
		/// A null predicate clears the override on every registered collectible.
		/// </summary>
		public static void clearAllOverrides(CollectiblePredicate predicate = null)
		{
			foreach (Collectible item in Collectible.ActiveSpawners)
			{
				if (predicate == null || predicate.Invoke(item))
				{
					item.clearOverrideItem();
				}
			}
		}

		public override void updateFromEntry(LevelLayoutLoader.ObstacleEntry entry)
		{
			// A null entry also skips the base update. When customParams is null, the respawn
			// settings keep their inspector values.
			if (entry == null) return;
			base.updateFromEntry(entry);
			if (entry.customParams == null) return;

			// The keys respawnOnCollect and respawnTime feed respawnAfterCollect and
			// timeToRespawn, with the existing field values passed in as defaults.
			respawnAfterCollect = Tools.getBool("respawnOnCollect", entry.customParams, respawnAfterCollect);
			timeToRespawn = Tools.getFloat("respawnTime", entry.customParams, timeToRespawn);
		}

		//as Monobehaviour
		void OnEnable()
		{
			mTransform = this.transform;
			// OnDisable undoes this registration, so each enable and disable pair stays balanced.
			ManagedUpdateController.registerFixedUpdate(this);
			// Child triggers and unlockables are linked again on every enable. Unlockables copy
			// collectCount as it stands at that moment.
			setupTriggers(this.gameObject);
			setupUnlockables(this.gameObject);
			setupDelegate();
			if (item != null)
			{
				item.Activate();
				consumed = false;

			}
			for (int i = 0; i < activeParticles.Length; ++i)
			{
				if (activeParticles[i] != null)
				{
					activeParticles[i].Play();
					consumed = false;
				}
			}

			// Pickups whose spawn mode excludes the current game mode stay out of ActiveSpawners,
			// so respawnAll skips them. Their item and particles are turned off.
			if (isActive())
			{
				if (!isOverriding)
				{
					ActiveSpawners.Add(this);
				}
			}
			else
			{
				if (item.activeSelf)
				{
					if (item != null)
					{
						item.Deactivate();
					}
					for (int i = 0; i < activeParticles.Length; ++i)
					{
						if (activeParticles[i] != null)
						{
							activeParticles[i].Stop();
						}
					}
				}
			}
		}

		void OnDisable()
		{
			if (!isOverriding)
			{
				ActiveSpawners.Remove(this);
			}
			ManagedUpdateController.unregisterFixedUpdate(this);
		}

		protected override void startInstance()
		{
			mCol = GetComponent<Collider2D>();
			// The new instance copies the old item's parent, local position, local scale and
			// active state. The old item is then destroyed, and item refers to the new instance.
			if(!itemPrefabSpawned && itemPrefabReplacement != null)
			{
				itemPrefabSpawned = true;
				bool active = item.activeSelf;
				GameObject newObj = GameObject.Instantiate(this.itemPrefabReplacement);
				Transform newXform = newObj.transform;
				newXform.SetParent(item.transform.parent, false);
				newXform.localPosition = item.transform.localPosition;
				newXform.localScale = item.transform.localScale;
				GameObject.Destroy(item);
				item = newObj;
				item.SetActive(active);
			}
			setupSprites();
			setupDelegate();
			if (autoSpawn)
			{
				spawnItem();
			}
			else
			{
				item.Deactivate();
			}
		}
		
		/// <summary>
		/// A null xform starts the walk at this object's transform. Each level recurses into its
		/// children before setting its own Collider2D, so the whole hierarchy ends up with the same
		/// state.
		/// </summary>
		public void enableColliders(bool state, Transform xform = null)
		{
			if (xform == null)
			{
				enableColliders(state, transform);
			}
			else
			{
				for (int i = 0; i < xform.childCount; ++i)
				{
					enableColliders(state, xform.GetChild(i));
				}
				Collider2D col = xform.GetComponent<Collider2D>();
				if (col != null)
				{
					col.enabled = state;
				}
			}
		}
		
		/// <summary>
		/// Same walk as enableColliders, but it toggles SpriteRenderers only.
		/// </summary>
		public void enableRenderers(bool state, UnityEngine.Transform xform = null)
		{
			if (xform == null)
			{
				enableRenderers(state, transform);
			}
			else
			{
				for (int i = 0; i < xform.childCount; ++i)
				{
					enableRenderers(state, xform.GetChild(i));
				}
				SpriteRenderer col = xform.GetComponent<SpriteRenderer>();
				if (col != null)
				{
					col.enabled = state;
				}
			}
		}
		
		protected void setupSprites()
		{
			if (sprite == null)
			{
				sprite = GetComponent<SpriteRenderer>();
			}
			if (setColor)
			{
				if (sprite != null)
				{
					sprite.color = Colors.white();
				}
			}
		}

		/// <summary>
		/// Changes only the alpha, on the override sprite, the main sprite and each non-null entry
		/// of sprites.
		/// </summary>
		public void setItemAlpha(float alpha)
		{
			if (itemOverrideSprite != null)
			{
				itemOverrideSprite.color = Colors.alpha(itemOverrideSprite.color, alpha);
			}
			if (sprite != null)
			{
				sprite.color = Colors.alpha(sprite.color, alpha);
			}
			if (sprites != null)
			{
				foreach (SpriteRenderer spr in sprites)
				{
					if (spr != null)
					{
						spr.color = Colors.alpha(spr.color, alpha);
					}
				}
			}
		}

		/// <summary>
		/// Recolors the same renderers as setItemAlpha. It passes the new color together with each
		/// renderer's current alpha to Colors.alpha.
		/// </summary>
		public void setItemColor(Color newColor)
		{
			if (itemOverrideSprite != null)
			{
				itemOverrideSprite.color = Colors.alpha(newColor, itemOverrideSprite.color.a);
			}
			if (sprite != null)
			{
				sprite.color = Colors.alpha(newColor, sprite.color.a);
			}
			if (sprites != null)
			{
				foreach (SpriteRenderer spr in sprites)
				{
					if (spr != null)
					{
						spr.color = Colors.alpha(newColor, spr.color.a);
					}
				}
			}
		}

		/// <summary>
		/// The game controller wins over the test controller. If neither exists, gameDelegate keeps
		/// whatever it already held.
		/// </summary>
		protected void setupDelegate()
		{
			if (GameControllerColorSwitch.instance != null)
			{
				gameDelegate = GameControllerColorSwitch.instance;
			}
			else if (TestControllerColorSwitch.instance != null)
			{
				gameDelegate = TestControllerColorSwitch.instance;
			}
		}

		protected void setupTriggers(GameObject parent)
		{
			// GetComponentsInChildren also returns components on parent itself, and by default it
			// skips inactive children.
			CollectibleTrigger[] comps = parent.GetComponentsInChildren<CollectibleTrigger>();
			if (comps != null && comps.Length > 0)
			{
				foreach (CollectibleTrigger item in comps)
				{
					item.parent = this;
				}
			}
		}

		protected void setupUnlockables(GameObject parent)
		{
			UnlockableCollectible[] comps = parent.GetComponentsInChildren<UnlockableCollectible>();
			if (comps != null && comps.Length > 0)
			{
				foreach (UnlockableCollectible item in comps)
				{
					item.parent = this;
					item.originalCollectCount = collectCount;
				}
			}
		}

		public virtual bool isActive()
		{
			// Example: SpawnMode.EndlessOnly while AppModel.ActiveMode is not endless returns
			// false. SpawnMode.All always returns true.
			if ((this.spawnMode == SpawnMode.EndlessOnly && !GameModeModel.isEndless(AppModel.ActiveMode)) || (this.spawnMode == SpawnMode.NotEndless && GameModeModel.isEndless(AppModel.ActiveMode)))
			{
				return false;
			}
			return true;
		}

		public bool isAvailable(){ return !consumed; }

		public Vector3 getCollectPosition(){
			if(item != null){
				return item.transform.position;
			}
			return mTransform.position;
		}

		public int getCollectCount()
		{
			// When the override object carries its own Collectible, that object's collectCount is
			// returned instead of this one's.
			if (itemOverride != null) {
				Collectible finalOverride = itemOverride.GetComponent<Collectible>();
				if (finalOverride != null) {
					return finalOverride.collectCount;
				}
			}
			return collectCount;
		}
		
		public GameObject getCollectFx()
		{
			if(itemOverride != null){
				Collectible finalOverride = itemOverride.GetComponent<Collectible>(); 
				if(finalOverride != null && finalOverride.collectFx != null) {
					return finalOverride.collectFx;
				}
			}
			return collectFx;
		}

		/// <summary>
		/// Hides the item like consumeItem does, but without fading sprites or scheduling a
		/// respawn.
		/// </summary>
		public void despawnItem()
		{
			consumed = true;
			overrideType = false;
			if (item != null)
			{
				item.Deactivate();
			}
			for (int i = 0; i < activeParticles.Length; ++i)
			{
				if (activeParticles[i] != null)
				{
					activeParticles[i].Stop();
				}
			}
			clearOverrideItem();
		}
		
		public virtual void consumeItem()
		{
			consumed = true;
			overrideType = false;
			if (item != null)
			{
				item.Deactivate();
			}
			for (int i = 0; i < activeParticles.Length; ++i)
			{
				if (activeParticles[i] != null)
				{
					activeParticles[i].Stop();
				}
			}
			if (sprites != null)
			{
				foreach (SpriteRenderer spry in sprites)
				{
					if (spry != null)
					{
						// Fades each extra sprite to alpha 0 over 1 second. spawnItem and
						// refreshItem set the alpha back to 1.
						StartCoroutine(Anim.fadeOut(spry, 1f, 0f, Anim.Modes.EaseInOut, null));
					}
				}
			}
			clearOverrideItem();
			if (this.respawnAfterCollect)
			{
				// The coroutine handle is kept so cancelRespawn can stop it if the item is spawned
				// or refreshed first.
				respawnRoutine = StartCoroutine(setRespawnTimer());
			}
		}

		/// <summary>
		/// Unlike spawnItem, this stops the particles rather than playing them, and it does not
		/// notify gameDelegate.
		/// </summary>
		public virtual void refreshItem()
		{
			consumed = false;
			if (item != null)
			{
				item.Activate();
			}
			for (int i = 0; i < activeParticles.Length; ++i)
			{
				if (activeParticles[i] != null)
				{
					activeParticles[i].Stop();
				}
			}
			
			if (sprites != null)
			{
				foreach (SpriteRenderer spry in sprites)
				{
					if (spry != null)
					{
						spry.color = Colors.alpha(spry.color, 1);
					}
				}
			}

			clearOverrideItem();
			cancelRespawn();
		}
		
		public virtual void spawnItem(bool animated = false)
		{
			// The override, the consumed flag and any pending respawn are reset first, so a
			// running respawn timer cannot fire after a manual spawn.
			clearOverrideItem();
			consumed = false;
			cancelRespawn();

			for (int i = 0; i < activeParticles.Length; ++i)
			{
				if (activeParticles[i] != null)
				{
					activeParticles[i].Play();
				}
			}

			// With no item, only the particles restart.
			if (item == null)
			{
				return;
			}
			
			if (sprites != null)
			{
				foreach (SpriteRenderer spry in sprites)
				{
					if (spry != null)
					{
						spry.color = Colors.alpha(spry.color, 1);
					}
				}
			}

			// Pickups outside the current mode still notify gameDelegate, then keep their item
			// hidden. consumed is already false at this point.
			if(!this.isActive())
			{
				if(this.gameDelegate != null)
				{
					this.gameDelegate.itemSpawning(this);
				}
				if (item.activeSelf)
				{
					item.Deactivate();
				}
				return;
			}
			// An item that is already visible is left as it is, with no reset and no animation.
			if (!item.activeSelf)
			{
				item.Activate();
				if (resetItemOnSpawn)
				{
					Transform itemxform = item.transform;
					// Moves the item back under this object with identity local position, rotation
					// and scale, undoing any movement made elsewhere.
					itemxform.SetParent(transform);
					itemxform.localPosition = Vector3.zero;
					itemxform.localEulerAngles = Vector3.zero;
					itemxform.localScale = Vector3.one;
				}
				if (animated)
				{
					float time = 0.7f;
					Anim.Modes mode = Anim.Modes.Spring;
					// Scales from 0 to 1 over 0.7 seconds with a spring curve.
					StartCoroutine(Anim.scale(item.transform, 0, 1, time, 0, mode, null));
				}
			}
			if(this.gameDelegate != null)
			{
				this.gameDelegate.itemSpawning(this);
			}
		}
		
		public void clearOverrideItem()
		{
			if (itemOverride != null)
			{
				itemOverride.Deactivate();
				// The detached override is hidden and moved to the scene root, and this pickup's
				// own sprites are shown again.
				itemOverride.transform.SetParent(null);
				itemOverride = null;
				itemOverrideSprite = null;
				if (sprites != null)
				{
					foreach (SpriteRenderer spry in sprites)
					{
						if (spry != null)
						{
							spry.enabled = true;
						}
					}
				}
				if (sprite != null)
				{
					sprite.enabled = true;
				}
			}
			// Runs even when no override was set.
			overrideType = false;
		}
		
		public bool setOverrideItem(GameObject newItem, bool forced = false, float overrideItemAlpha = 1)
		{
			// Without forced, an existing override wins. The new object is deactivated and false
			// is returned, so the caller still holds a hidden object.
			if (itemOverride != null)
			{
				if (forced)
				{
					clearOverrideItem();
				}
				else
				{
					newItem.Deactivate();
					return false;
				}
			}
			newItem.Activate();
			
			itemOverride = newItem;
			if (sprites != null)
			{
				foreach (SpriteRenderer spry in sprites)
				{
					if (spry != null)
					{
						spry.enabled = false;
					}
				}
			}
			if (sprite != null)
			{
				sprite.enabled = false;
			}
			// Needs item to be set: the override takes the item's parent and local position, with
			// its rotation zeroed.
			newItem.transform.SetParent(item.transform.parent, false);
			newItem.transform.localPosition = item.transform.localPosition;
			newItem.transform.localEulerAngles = Vector3.zero;


			// Looks on the object itself first, then in its children, and applies
			// overrideItemAlpha to the first SpriteRenderer it finds.
			itemOverrideSprite = newItem.GetComponent<SpriteRenderer>();
			if (itemOverrideSprite == null)
			{
				itemOverrideSprite = newItem.GetComponentInChildren<SpriteRenderer>();
			}
			if (itemOverrideSprite != null)
			{
				itemOverrideSprite.color = Colors.alpha(itemOverrideSprite.color, overrideItemAlpha);
			}
			return true;
		}
		
		/// <summary>
		/// Only records the type. clearOverrideItem, despawnItem and consumeItem reset
		/// overrideType.
		/// </summary>
		public void setOverrideType(Type newType)
		{
			overrideType = true;
			typeOverride = newType;
		}
		
		private void cancelRespawn()
		{
			if (respawnRoutine != null)
			{
				StopCoroutine(respawnRoutine);
				respawnRoutine = null;
			}
		}
		
		private IEnumerator setRespawnTimer(){
			// Example: timeToRespawn 20 at 5 seconds into the level gives respawnTime 25.
			respawnTime = timeToRespawn + TimeModel.Instance.timeSinceLoad(TimeModel.Channel.Level);
			// WaitForSeconds uses scaled time, so a timeScale of 0 holds the respawn back.
			yield return new WaitForSeconds(timeToRespawn);
			// Respawns with animation only if the item is still consumed when the wait ends.
			if (respawnTime > 0 && !isAvailable())
			{
				spawnItem(true);
			}
			yield break;
		}
		
		//as MonoBehaviour
		public void OnTriggerEnter2D(Collider2D other)
		{
			// Uses the collider cached in startInstance. Child CollectibleTrigger components pass
			// their own collider instead.
			triggerEntered(other, mCol);
		}
		
		public virtual void triggerEntered(Collider2D other, Collider2D triggerObj)
		{
			// Contacts are checked in this order: ball, then paddle (on the collider or a parent),
			// then physical obstacle. The first match collects and returns, and nothing is
			// collected while gameDelegate is null.
			if (consumed) return;
			if (collectMode == CollectMode.Ball || collectMode == CollectMode.BothBallAndPaddle)
			{
				ColorBall ball = other.gameObject.GetComponent<ColorBall>();
				if (ball != null && gameDelegate != null)
				{
					gameDelegate.collectItem(this, ball, null);
					return;
				}
			}
			
			if (collectMode == CollectMode.Paddle || collectMode == CollectMode.BothBallAndPaddle)
			{
				ColorPaddle paddle = other.gameObject.GetComponent<ColorPaddle>();
				if (paddle != null && gameDelegate != null)
				{
					gameDelegate.collectItem(this, null, paddle);
					return;
				}
				// Covers paddle parts whose collider sits on a child of the ColorPaddle.
				paddle = other.gameObject.GetComponentInParent<ColorPaddle>();
				if (paddle != null && gameDelegate != null)
				{
					gameDelegate.collectItem(this, null, paddle);
					return;
				}
			}

			if (allowPhysicalObstacleCollects)
			{
				PhysicalObstacle physo = other.GetComponent<PhysicalObstacle>();
				if(physo != null && gameDelegate != null)
				{
					gameDelegate.collectItem(this, null, null);
					return;
				}
			}
		}
		
		public void autoCollect()
		{
			// Collects with no ball or paddle. gameDelegate must be set, since a null one throws
			// here.
			gameDelegate.collectItem(this, null, null);
		}
	}
}
