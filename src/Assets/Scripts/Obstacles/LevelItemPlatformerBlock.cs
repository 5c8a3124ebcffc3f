using System.Collections.Generic;
using UnityEngine;
using Tether;

// A block of a platformer level the ball can land on; hit hard enough times it breaks (and may hand
// out the collectible it holds). Its colour is the colour of its break effect.
public class LevelItemPlatformerBlock : LevelItem {
	public static List<LevelItemPlatformerBlock> ActiveBlocks = new List<LevelItemPlatformerBlock>();
	static IInteractableBlockGameDelegate allDelegate;

	[Header("Block")]
	public int hitsToBreak = 1;
	public ColorModel.Preset colorType = ColorModel.Preset.Blue;
	public GameObject block;
	public Collectible collectOnHit;
	public float collectDelay = 0.25f;

	private IInteractableBlockGameDelegate gameDelegate;
	private int hits;

	public static void setAllDelegates(IInteractableBlockGameDelegate newDel) {
		allDelegate = newDel;
		foreach (LevelItemPlatformerBlock b in ActiveBlocks) {
			b.gameDelegate = newDel;
		}
	}

	public void setupDelegate(IInteractableBlockGameDelegate newDel) {
		gameDelegate = newDel;
	}

	protected override void enableInstance() {
		ActiveBlocks.Add(this);
		gameDelegate = allDelegate;
	}

	protected override void disableInstance() {
		ActiveBlocks.Remove(this);
	}

	public override void reset() {
		base.reset();
		hits = 0;
		if (block != null) {
			block.SetActive(true);
		}
	}

	// true once the hits reach what breaks it (forced: at once)
	public bool addHit(bool forced, int count) {
		hits += count;
		return forced || hits >= hitsToBreak;
	}

	public void forceKill() {
		if (block != null) {
			block.SetActive(false);
		}
	}

	public Vector3 getBlockPosition() {
		return block != null ? block.transform.position : transform.position;
	}

	public ColorModel.Preset getColorType() {
		return colorType;
	}

	// the block's collider (a LevelItemCollider) passes the ball's hit on
	public override void collisionEnter(Collision2D coll, GameObject obj) {
		ColorBall ball = coll.collider.GetComponent<ColorBall>();
		if (ball != null && gameDelegate != null) {
			gameDelegate.ballHitBlock(ball, this, coll);
		}
	}
}
