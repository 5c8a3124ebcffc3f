/*
 * A bottom-pivot item that controls its child switch collectibles and gravity triggers as a group.
 * References are gathered once, on start or on the first disableSwitchers call, and each child
 * gets this item as its itemParent. Disabling despawns the switch collectibles, stops them from
 * auto-spawning and turns the triggers off; enabling reverses this. disableSwitcherNear disables
 * only the switches within a given distance. Range checks use a circle around the pivot.
 */
using UnityEngine;
using System;
using Tether;
using Colors = ColorModel.Colors;
public class LevelItemGravity : LevelItem {
	[NonSerialized] public Tether.Collectible[] collectibles;
	[NonSerialized] public TriggerSwitchGravity[] gravityTriggers;

	/// <summary>
	/// Makes initReferences collect and parent children only once, so children added after that are
	/// not picked up.
	/// </summary>
	private bool refsReady = false;

	protected override void startInstance() {
		initReferences();
	}

	private void initReferences() {
		if (refsReady) {
			return;
		}
		refsReady = true;
		collectibles = GetComponentsInChildren<Collectible>();
		gravityTriggers = GetComponentsInChildren<TriggerSwitchGravity>();
		for (int i = 0; i < collectibles.Length; i++) {
			collectibles[i].itemParent = this;
		}
		for (int i = 0; i < gravityTriggers.Length; i++) {
			gravityTriggers[i].itemParent = this;
		}
	}

	public void disableSwitchers() {
		initReferences();
		if (collectibles != null) {
			for (int i = 0; i < collectibles.Length; i++) {
				if (collectibles[i].type == Collectible.Type.Switch) {
					collectibles[i].despawnItem();
					collectibles[i].autoSpawn = false;
				}
			}
		}
		if (gravityTriggers != null) {
			for (int i = 0; i < gravityTriggers.Length; i++) {
				gravityTriggers[i].enabled = false;
			}
		}
	}

	/// <summary>
	/// Unlike disableSwitchers, this method does not gather references, so it does nothing before
	/// start or before a disable call.
	/// </summary>
	public void enableSwitchers() {
		if (collectibles != null) {
			for (int i = 0; i < collectibles.Length; i++) {
				if (collectibles[i].type == Collectible.Type.Switch) {
					collectibles[i].autoSpawn = true;
					collectibles[i].spawnItem();
				}
			}
		}
		if (gravityTriggers != null) {
			for (int i = 0; i < gravityTriggers.Length; i++) {
				gravityTriggers[i].enabled = true;
			}
		}
	}

	public void disableSwitcherNear(Vector3 pos, float dist) {
		if (collectibles != null) {
			// Squared distances are compared to avoid a square root; a dist of 2 gives a limit of
			// 4.
			float tempDist = dist * dist;
			for (int i = 0; i < collectibles.Length; i++) {
				if (collectibles[i].type == Collectible.Type.Switch) {
					if ((collectibles[i].mTransform.position - pos).sqrMagnitude <= tempDist) {
						collectibles[i].despawnItem();
						collectibles[i].autoSpawn = false;
					}
				}
			}
		}
	}


	// Used in editor for bounds, starting layout position, end layout position
	public override Vector3 getPositionEnd(Vector3 layoutDir) {
		// The extent runs from the pivot to size units along the item's up axis.
		return mTransform.position + (mTransform.up * size);
	}
	
	// In layouter to help fit pieces together
	public override Vector3 getPositionStart(Vector3 layoutDir) {
		return mTransform.position;
	}
	
	// During layouter build, don't do collider expansion. This is just for position adjustments and bg texturing.
	public override Vector3 setPosition(Vector3 startPos, Vector3 layoutDir) {
		mTransform.position = startPos;
		return mTransform.position;
	}

	/// <summary>
	/// The item is in range when the camera lies within the camera's visible radius plus size plus
	/// tolerance of the pivot. Example: a radius of 5, a size of 6 and a tolerance of 1 allow a
	/// distance of up to 12.
	/// </summary>
	public override void checkVisibleBounds(ColorSwitchCamera cam, Vector2 camBounds, float tolerance) {
		float sizeCam = cam.getVisibleRadius() + size + tolerance;
		Vector3 camPos = cam.transform.position - mTransform.position;
		// Depth is dropped so that the camera's z offset does not count toward the distance.
		camPos.z = 0.0f;
		if (camPos.magnitude <= sizeCam) {
			setInRange();
		} else {
			setOutOfRange();
		}
	}

	void OnDrawGizmosSelected () {
		Gizmos.color = UnityEngine.Color.HSVToRGB(getVerticalHue(), 1f, 1f);
		Gizmos.color = Colors.alpha(Gizmos.color, gizmoAlphaSolid);
		
		Matrix4x4 temp = Gizmos.matrix;
		Gizmos.matrix = transform.localToWorldMatrix;
		// Relevant to bottom pivot scenario
		Gizmos.DrawCube(Vector3.up * size * 0.5f, new Vector3(8f, size, 1f));
		Gizmos.matrix = temp;
		
		if (cullRad > 0f) {
			Gizmos.color = UnityEngine.Color.cyan;
			Gizmos.DrawWireSphere (cullPos, cullRad);
		}
	}
	
	void OnDrawGizmos () {
		Gizmos.color = UnityEngine.Color.HSVToRGB(getVerticalHue(), 0.8f, 0.8f);
		Gizmos.color = Colors.alpha(Gizmos.color, gizmoAlphaWire);
		
		Matrix4x4 temp = Gizmos.matrix;
		Gizmos.matrix = transform.localToWorldMatrix;
		// Relevant to bottom pivot scenario
		Gizmos.DrawWireCube(Vector3.up * size * 0.5f, new Vector3(8f, size, 1f));
		Gizmos.matrix = temp;
	}

}
