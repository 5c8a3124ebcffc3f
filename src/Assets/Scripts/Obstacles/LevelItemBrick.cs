/*
 * A breakable brick that counts hits, swaps to damage sprites and reports ball contacts to a game
 * delegate, which decides the outcome. Each enabled brick joins the static ActiveBricks set and
 * the managed fixed update and leaves both when disabled, so the static helpers reach only enabled
 * bricks. Level entries can set its colour, whether a powerup is forced and which powerup types it
 * may drop. Those types round-trip through a Vector4 whose components hold a type index plus one.
 * Shielded bricks ignore hits until the shield breaks, and bomb bricks shorten their colour
 * cycler's timings when broken by a ball.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using Tether;
using Colors = ColorModel.Colors;
public class LevelItemBrick : LevelItem {
	/// <summary>
	/// Filled in OnEnable and emptied in OnDisable. setAllDelegates and respawnAll walk this set,
	/// and a HashSet enumerator throws if the set changes during the walk.
	/// </summary>
	public static System.Collections.Generic.HashSet<LevelItemBrick> ActiveBricks = new System.Collections.Generic.HashSet<LevelItemBrick>();
	[Header("Brick sprite and its damage states")]
	public SpriteRenderer sprite;
	public SpriteRenderer[] sprites;
	public Sprite[] breakSprites;
	[Header("Item to show after broken")]
	public GameObject unhideWhenBroken;
	[Header("How many shots can a brick take")]
	public int hitsMax = 4;
	/// <summary>
	/// Damage taken since the last reset. addHit compares it with hitsMax and also uses it to index
	/// breakSprites.
	/// </summary>
	private int hitsTaken;
	[Header("Spawning powerups")]
	[Tooltip("Turn this on to force a powerup to spawn every time")]
	public bool forcePowerup;
	[Tooltip("Leave this empty to allow any powerup. Make a specific list to limit the options.")]
	public Collectible.Type [] limitPowerupTypes;
	[HideInInspector] public ICollideGameDelegate gameDelegate;
	
	/// <summary>
	/// Overwritten from endlessForceSwitch on enable, and by updateFromEntry only when that value
	/// is a single colour.
	/// </summary>
	private ColorModel.Preset colorType = ColorModel.Preset.Blue;
	
	public bool isBoundary;
	public bool isInternalBoundary;
	
	[Header("Shielded Brick Parameters")]
	public bool isShieldedBrick;
	
	private bool shieldBroken;
	public SpriteRenderer shieldedBrick;
	public SpriteRenderer shield;

	[Header("Bomb Brick Parameters")]
	public bool isBombBrick;
	public AnimAutoColorCycle colorCycler;
	public float explodeDelayOnBallHit = 0.5f;
	/// <summary>
	/// Captured from the cycler on enable so that resetCycler can undo the faster timings set by
	/// bombBrickBrokenByBall.
	/// </summary>
	private float cyclerDefaultBlendTime = 0.6f;
	private float cyclerDefaultSolidTime = 0.1f;

	public static void setAllDelegates(ICollideGameDelegate newDel) {
		foreach(LevelItemBrick brick in ActiveBricks) {
			brick.setupDelegate(newDel);
		}
	}

	public static void respawnAll() {
		foreach(LevelItemBrick brick in ActiveBricks) {
			brick.reset();
		}
	}

	/// <summary>
	/// The colour and transform are cached before sprites are found and tinted, and registration
	/// comes last.
	/// </summary>
	void OnEnable() {
		colorType = endlessForceSwitch;
		mTransform = transform;
		setupColliders(gameObject);
		setupSprites ();
		if (colorCycler != null) {
			cyclerDefaultBlendTime = colorCycler.blendTime;
			cyclerDefaultSolidTime = colorCycler.solidTime;
		}
		ManagedUpdateController.registerFixedUpdate(this);
		ActiveBricks.Add(this);
	}
	
	void OnDisable() {
		ManagedUpdateController.unregisterFixedUpdate(this);
		ActiveBricks.Remove(this);
	}

	private void setupColliders(GameObject obj) {
		LevelItemCollider [] cols = obj.GetComponentsInChildren<LevelItemCollider>();
		if (cols != null && cols.Length > 0) {
			foreach (LevelItemCollider col in cols) {
				col.parent = this;
			}
		}
	}

	/// <summary>
	/// Looks in the object and its children first, then in its parents, and returns null when no
	/// brick is found.
	/// </summary>
	public static LevelItemBrick getBrick(GameObject component) {
		LevelItemBrick result = null;
		result = component.GetComponentInChildren<LevelItemBrick>();
		if (result == null) {
			result = component.GetComponentInParent<LevelItemBrick>();
			if (result == null) {
				result = component.GetComponentInChildren<LevelItemBrick>();
			}
		}
		return result;
	}

	/// <summary>
	/// Restores the starting state: the hit count and first damage sprite, the base animations, the
	/// shield and the cycler timings.
	/// </summary>
	public override void reset() {
		base.reset();
		resetContacts();
		resetAnimations();
		resetShield();
		resetCycler();
	}

	public override void updateColors() {
		base.updateColors();
		updateSpriteColor();
	}

	protected override void startInstance() {
		// Passing null makes setupDelegate fall back to GameModeControllerBrick.instance when one
		// exists.
		setupDelegate (null);
		if (!isBoundary) {
			resetContacts ();
		}
	}

	/// <summary>
	/// Boundaries keep their own image. Other bricks go back to breakSprites[0], the image for zero
	/// hits. Every sprite is shown again and unhideWhenBroken is hidden.
	/// </summary>
	private void resetContacts() {
		hitsTaken = 0;
		if (!isBoundary) {
			if (breakSprites.Length > 0) {
				setAllSpriteImages(breakSprites[0]);
			}
		}
		enableAllSprites ();
	}

	private void resetCycler() {
		if (colorCycler != null) {
			colorCycler.blendTime = cyclerDefaultBlendTime;
			colorCycler.solidTime = cyclerDefaultSolidTime;
			colorCycler.reset();
		}
	}

	protected void setupSprites() {
		// The single sprite is looked up only when no sprite array is assigned. With an array,
		// sprite stays as it was assigned.
		if (sprites == null || sprites.Length < 1) {
			if (sprite == null) {
				sprite = GetComponent<SpriteRenderer>();
			}
			if (sprite == null) {
				sprite = GetComponentInChildren<SpriteRenderer>();
			}
		}
		updateSpriteColor();
	}

	private void updateSpriteColor() {
		if (!isBoundary) {
			// Only a single-colour preset tints the sprites; Random presets leave the current
			// colours in place.
			switch (endlessForceSwitch) {
			case ColorModel.Preset.Blue :
			case ColorModel.Preset.Gold :
			case ColorModel.Preset.Pink :
			case ColorModel.Preset.Purple :
				setAllSpriteColors(ColorModel.getColor(endlessForceSwitch));
				break;
			default :
				break;
			}
		}
	}

	/// <summary>
	/// A non-null argument wins. Otherwise the current delegate is kept when no
	/// GameModeControllerBrick instance exists.
	/// </summary>
	public void setupDelegate(ICollideGameDelegate newDel = null) {
		if (newDel != null) {
			this.gameDelegate = newDel;
		} else {
			if (GameModeControllerBrick.instance != null) {
				this.gameDelegate = GameModeControllerBrick.instance;
			}
		}
	}

	public override void updateFromEntry(LevelLayoutLoader.ObstacleEntry entry) {
		base.updateFromEntry(entry);
		// Moves the brick to startPos after the base has applied the entry.
		transform.position = startPos;
		switch (endlessForceSwitch) {
		case ColorModel.Preset.Blue :
		case ColorModel.Preset.Gold :
		case ColorModel.Preset.Pink :
		case ColorModel.Preset.Purple :
			colorType = endlessForceSwitch;
			updateSpriteColor();
			break;
		default :
			break;
		}
		// These entry fields are nullable, and an absent value keeps the current setting.
		if (entry != null) {
			if (entry.forcePowerup.HasValue) {
				forcePowerup = entry.forcePowerup.Value;
			}
			if (entry.powerupArray.HasValue) {
				setPowerupsFromVector (entry.powerupArray.Value);
			}
		}
	}

	/// <summary>
	/// The count comes from the highest positive component, then components 0 to count-1 are read
	/// as a type index plus one. Example: (3, 1, 0, 0) gives count 2 with types 2 and 0. If no
	/// component is positive, the list is cleared.
	/// </summary>
	private void setPowerupsFromVector(Vector4 vec) {
		int count = 0;
		if (vec.w > 0f) {
			count = 4;
		} else if (vec.z > 0f) {
			count = 3;
		} else if (vec.y > 0f) {
			count = 2;
		} else if (vec.x > 0f) {
			count = 1;
		} else {
			limitPowerupTypes = null;
		}
		if (count > 0) {
			limitPowerupTypes = new Collectible.Type[count];
			if (count > 0) {
				limitPowerupTypes[0] = (Collectible.Type) (Mathf.RoundToInt(vec.x) - 1);
			}
			if (count > 1) {
				limitPowerupTypes[1] = (Collectible.Type) (Mathf.RoundToInt(vec.y) - 1);
			}
			if (count > 2) {
				limitPowerupTypes[2] = (Collectible.Type) (Mathf.RoundToInt(vec.z) - 1);
			}
			if (count > 3) {
				limitPowerupTypes[3] = (Collectible.Type) (Mathf.RoundToInt(vec.w) - 1);
			}
		}
	}

	/// <summary>
	/// Inverse of setPowerupsFromVector: each of the first four types becomes its index plus one,
	/// and unused slots stay 0. Example: types 2 and 0 give (3, 1, 0, 0).
	/// </summary>
	public Vector4 getPowerupVector() {
		Vector4 vec = Vector4.zero;
		if (limitPowerupTypes != null) {
			if (limitPowerupTypes.Length > 0) {
				vec.x = 1 + (int) limitPowerupTypes[0];
			}
			if (limitPowerupTypes.Length > 1) {
				vec.y = 1 + (int) limitPowerupTypes[1];
			}
			if (limitPowerupTypes.Length > 2) {
				vec.z = 1 + (int) limitPowerupTypes[2];
			}
			if (limitPowerupTypes.Length > 3) {
				vec.w = 1 + (int) limitPowerupTypes[3];
			}
		}
		return vec;
	}

	public ColorModel.Preset getColorType() {
		return colorType;
	}

	public void OnCollisionEnter2D(Collision2D coll) {
		collisionEnter (coll, gameObject);
	}

	/// <summary>
	/// Only ball contacts are reported: boundaries and internal boundaries report ballHitBoundary,
	/// other bricks report ballHitBrick. gameDelegate must already be set, because it is not
	/// checked for null.
	/// </summary>
	public override void collisionEnter(Collision2D coll, GameObject obj) {
		if (coll.gameObject != null) {
			ColorBall ball = coll.gameObject.GetComponent<ColorBall>();
			if (ball != null ) {
				if (isBoundary || isInternalBoundary) {
					this.gameDelegate.ballHitBoundary(ball, this);
				} else {
					this.gameDelegate.ballHitBrick(ball, this);
				}
			}
		}
	}

	/// <summary>
	/// On the trigger path, an internal boundary reports both a boundary hit and a brick hit. A
	/// ball carrying an ObstacleDamageModel also reports brickDamaged before ballHitBrick.
	/// </summary>
	public void ballHitTrigger(ColorBall ball) {
		if (isBoundary) {
			this.gameDelegate.ballHitBoundary(ball, this);
		} else {
			if (isInternalBoundary) {
				this.gameDelegate.ballHitBoundary(ball, this);
			}
			ObstacleDamageModel dmg = ball.GetComponent<ObstacleDamageModel>();
			if (dmg != null) {
				this.gameDelegate.brickDamaged(this, dmg);
			}
			this.gameDelegate.ballHitBrick(ball, this);
		}
	}

	public override void triggerEnter(Collider2D other, Collider2D col) {
	}
	// returns whether break occured
	public bool addHit(bool forceKill, int damage = 1) {
		if (isShielded()) {
			return false;
		}
		hitsTaken += damage;
		if (isBoundary) {
			return false;
		} else if (forceKill || hitsTaken >= hitsMax) {
			return true;
		} else {
			if (hitsTaken < breakSprites.Length) {
				setAllSpriteImages(breakSprites[hitsTaken]);
			}
			return false;
		}
	}

	/// <summary>
	/// Only bomb bricks react: the cycler's times drop to 0.1 and 0.05 and the cycler restarts.
	/// </summary>
	public void bombBrickBrokenByBall() {
		if (!isBombBrick) {
			return;
		}
		if (colorCycler != null) {
			colorCycler.blendTime = 0.1f;
			colorCycler.solidTime = 0.05f;
			colorCycler.reset();
		}
	}

	/// <summary>
	/// isShielded stays false from here until resetShield runs during reset.
	/// </summary>
	public void breakShield() {
		shieldBroken = true;
		if (shield != null) {
			shield.gameObject.Deactivate();
		}
	}

	private void resetShield() {
		shieldBroken = false;
		if (shield != null) {
			shield.gameObject.Activate();
		}
	}

	public bool isShielded() {
		return (!shieldBroken && isShieldedBrick);
	}

	/// <summary>
	/// Only hides the sprites and shows unhideWhenBroken; hitsTaken is left unchanged.
	/// </summary>
	public void forceKill() {
		disableAllSprites();
	}

	public Vector3 getBrickPosition() {
		if (sprite != null) {
			return sprite.transform.position;
		} else {
			return mTransform.position;
		}
	}

	private void setAllSpriteImages(Sprite newSprite) {
		if (sprite != null) {
			sprite.sprite = newSprite;
		}
		if (sprites != null) {
			for (int i = 0; i < sprites.Length; i++) {
				sprites[i].sprite = newSprite;
			}
		}
	}

	private void setAllSpriteColors(Color newColor) {
		if (sprite != null) {
			sprite.color = newColor;
		}
		if (sprites != null) {
			for (int i = 0; i < sprites.Length; i++) {
				sprites[i].color = newColor;
			}
		}
	}

	private void enableAllSprites() {
		if (sprite != null) {
			sprite.gameObject.Activate();
		}
		if (sprites != null) {
			for (int i = 0; i < sprites.Length; i++) {
				sprites[i].gameObject.Activate();
			}
		}
		if (unhideWhenBroken != null) {
			unhideWhenBroken.Deactivate();
		}
	}

	private void disableAllSprites() {
		if (sprite != null) {
			sprite.gameObject.Deactivate();
		}
		if (sprites != null) {
			for (int i = 0; i < sprites.Length; i++) {
				sprites[i].gameObject.Deactivate();
			}
		}
		if (unhideWhenBroken != null) {
			unhideWhenBroken.Activate();
		}
	}

	/// <summary>
	/// Parents the glow to the first of these that exists: the single sprite, the first non-null
	/// array sprite, or the brick itself. The glow is then centred at zero.
	/// </summary>
	public void addPowerupGlow(Transform glow) {
		if (sprite != null) {
			glow.SetParent(sprite.transform, false);
			glow.localPosition = Vector3.zero;
			return;
		}
		if (sprites != null) {
			for (int i = 0; i < sprites.Length; i++) {
				if (sprites[i] != null) {
					glow.SetParent(sprites[i].transform, false);
					glow.localPosition = Vector3.zero;
					return;
				}
			}
		}
		glow.SetParent(mTransform, false);
		glow.localPosition = Vector3.zero;
	}

	void OnDrawGizmosSelected () {
		drawPowerupGizmos (true);
	}
	void OnDrawGizmos () {
		drawPowerupGizmos (false);
	}

	/// <summary>
	/// Only bricks with forcePowerup get an icon. The rocket icon appears when the list is exactly
	/// the rocket type; any other list gets the generic icon.
	/// </summary>
	private void drawPowerupGizmos(bool selected) {
		if (forcePowerup) {
			if (limitPowerupTypes != null && limitPowerupTypes.Length == 1 && limitPowerupTypes[0] == Collectible.Type.BrickPowerupRocket) {
				Gizmos.color = Colors.orange();
				Gizmos.DrawIcon(transform.position, "gizmo-rocket");
			} else {
				Gizmos.color = Colors.green();
				Gizmos.DrawIcon(transform.position, "gizmo-powerup");
			}
			Gizmos.DrawWireSphere(transform.position, 0.15f);
			if (useBottomPivot()) {
				drawGizmoDefault (selected);
			}
		}
	}

}
