/*
 * Shows a row of goal markers for the player and a mirrored row for the AI, one per entry of
 * winColors, and marks each marker as hit or missed. show sizes the per-slot counters from
 * winColors, colors and dims every marker, and caches the particle recolor components. It
 * therefore has to run before setHit, showNonScoringHit or reset. A hit grows a marker back to
 * full size and opacity and can play a tinted particle burst at it, while a non-scoring hit only
 * plays the miss effect there. updateAnchors places both rows by projecting world goal positions
 * through the 3D camera onto the plane this UI sits on.
 */
using UnityEngine;
using Tether;

public class GameTimerViewRebound : MonoBehaviour {

	[Header("Current score status")]
	public GameObject[] scoreTargetPlayer;
	public UnityEngine.UI.Image[] scoreTargetPlayerLeft;
	public UnityEngine.UI.Image[] scoreTargetPlayerRight;

	public GameObject[] scoreTargetAI;
	public UnityEngine.UI.Image[] scoreTargetAILeft;
	public UnityEngine.UI.Image[] scoreTargetAIRight;

	private int[] scoreCountPlayer;
	private int[] scoreCountAI;

	[Header("Score highlight FX")]
	public GameObject scoreHighlightHit;
	public GameObject scoreHighlightMiss;
	private ParticleSystemRecolor[] recolorHits;
	private ParticleSystemRecolor[] recolorMiss;

	[Header("Scene-based placement parameters")]
	public GameObject scoreParentPlayer;
	public GameObject scoreParentAI;
	public Vector3 worldPosPlayer;		// world pos of the player's "goal"
	public Vector3 worldPosAI;		// world pos of the AI "goal"
	public Camera camUI;
	public Camera cam3D;

	[Header("Procedural scaling based on hit/miss state")]
	public float ballScaleHit = 1.0f;
	public float ballScaleMiss = 0.5f;
	public float ballAlphaMiss = 0.5f;

	/// <summary>
	/// Casts a ray from the UI camera through the screen point and intersects it with a plane
	/// through this object whose normal points along -z. With no UI camera, or no intersection, it
	/// returns the world origin.
	/// </summary>
	private Vector3 getUIPosForScreen (Vector3 screenPos) {
		if (this.camUI != null) {
			// map the camera pos to the canvas billboard we're rendering this to
			var billboardRay = this.camUI.ScreenPointToRay(screenPos);
			var billboard = new Plane(Vector3.back, this.transform.position);
            
			float c = 0f;
			if (billboard.Raycast(billboardRay, out c)) {
				return billboardRay.GetPoint(c);
			}
		}

		return Vector3.zero;
	}

	public void setAnchors () {
		if (this.camUI == null) {
			// Cameras not assigned in the inspector are looked up by tag; either one may stay null
			// if nothing is found.
			var go = GameObject.FindGameObjectWithTag("UI Camera");
			if (go != null) {
				this.camUI = go.GetComponent<Camera>();
			}
		}

		if (this.cam3D == null) {
			var go = GameObject.FindGameObjectWithTag("MainCamera");
			if (go != null) {
				this.cam3D = go.GetComponent<Camera>();
			}
		}
	}

	public void updateAnchors () {
		setAnchors();

		// The projection needs both cameras, so placement is skipped until both exist.
		if (this.camUI == null || this.cam3D == null) return;
		
		// spawn the score parent objects in their appropriate anchor points

		this.scoreParentPlayer.transform.position = getUIPosForScreen(this.cam3D.WorldToScreenPoint(this.worldPosPlayer));
		this.scoreParentAI.transform.position = getUIPosForScreen(this.cam3D.WorldToScreenPoint(this.worldPosAI));
	}

	private int getAISlot (int which) {
		// AI slots run in reverse, mirroring the player row: with three colors, slot 0 maps to
		// index 2, slot 1 to 1 and slot 2 to 0.
		return (this.scoreCountAI.Length - (which + 1));
	}

	public void show (ColorModel.Preset[] winColors) {
		this.scoreCountPlayer = new int[winColors.Length];
		this.scoreCountAI = new int[winColors.Length];

		for (int k = 0; k < winColors.Length; k++) {
			this.scoreCountPlayer[k] = 0;
			this.scoreCountAI[k] = 0;
		}
		
		for (int k = 0; k < winColors.Length; k++) {	
			Color colorLeft, colorRight;

			// Off and Random have no single color, so the marker shows blue on its left half and
			// gold on its right. Any other preset colors both halves the same.
			if (winColors[k] == ColorModel.Preset.Off ||
				winColors[k] == ColorModel.Preset.Random) {
				colorLeft = ColorModel.getColor(ColorModel.Preset.Blue);
				colorRight = ColorModel.getColor(ColorModel.Preset.Gold);
			} else {
				colorLeft = ColorModel.getColor(winColors[k]);
				colorRight = colorLeft;
			}

			// Markers beyond the scene's arrays are skipped, so winColors may have more entries
			// than a row has markers.
			if (k < this.scoreTargetPlayer.Length) {
				this.scoreTargetPlayer[k].Activate();

				this.scoreTargetPlayerLeft[k].color = colorLeft;
				this.scoreTargetPlayerRight[k].color = colorRight;
				
				// set up the each state
				this.setMiss(this.scoreTargetPlayer[k], this.scoreTargetPlayerLeft[k], this.scoreTargetPlayerRight[k]);
			}

			int aislot = this.getAISlot(k);
			if (aislot < this.scoreTargetAI.Length) {
				this.scoreTargetAI[aislot].Activate();

				this.scoreTargetAILeft[aislot].color = colorLeft;
				this.scoreTargetAIRight[aislot].color = colorRight;
				
				// set up the each state
				this.setMiss(this.scoreTargetAI[aislot], this.scoreTargetAILeft[aislot], this.scoreTargetAIRight[aislot]);
			}
		}

		// Markers past the last color are hidden.
		for (int k = winColors.Length; k < this.scoreTargetPlayer.Length; k++) {
			if (k < this.scoreTargetAI.Length) {
				this.scoreTargetAI[k].Deactivate();
			}

			this.scoreTargetPlayer[k].Deactivate();
		}

		// Both highlight effects start hidden. Their recolor components are cached here for setHit
		// and showNonScoringHit.
		if (this.scoreHighlightHit != null) {
			this.scoreHighlightHit.Deactivate();
			this.recolorHits = this.scoreHighlightHit.GetComponentsInChildren<ParticleSystemRecolor>();
		}

		if (this.scoreHighlightMiss != null) {
			this.scoreHighlightMiss.Deactivate();
			this.recolorMiss = this.scoreHighlightMiss.GetComponentsInChildren<ParticleSystemRecolor>();
		}
	}

	private void setHit (GameObject parent, UnityEngine.UI.Image imgL, UnityEngine.UI.Image imgR, bool animated, Color newColor) {
		if (animated) {
			if (this.scoreHighlightHit != null) {
				if (this.recolorHits != null) {
					for (int k = 0; k < this.recolorHits.Length; k++) {
						if (this.recolorHits[k] != null) {
							this.recolorHits[k].setNewColor(newColor);
						}
					}
				}

				this.scoreHighlightHit.transform.position = parent.transform.position;
				this.scoreHighlightHit.Activate();
			}

			// An animated hit springs the marker from zero up to ballScaleHit over about two
			// thirds of a second.
			float duration = 0.666f;
			Anim.Modes mode = Anim.Modes.Spring;
			StartCoroutine(Anim.scale(parent.transform, 0f, this.ballScaleHit, duration, 0f, mode));
			
		} else {
			parent.transform.localScale = Vector3.one * this.ballScaleHit;
		}

		// Whether animated or not, both halves return to full opacity, undoing the dimming from
		// setMiss.
		imgL.color = imgL.color.alpha(1f);
		imgR.color = imgR.color.alpha(1f);
	}

	private void setMiss (GameObject parent, UnityEngine.UI.Image imgL, UnityEngine.UI.Image imgR) {
		// A miss is the resting look: the marker is scaled to ballScaleMiss and its halves are
		// dimmed to ballAlphaMiss, keeping their RGB.
		parent.transform.localScale = Vector3.one * this.ballScaleMiss;
		imgL.color = imgL.color.alpha(this.ballAlphaMiss);
		imgR.color = imgR.color.alpha(this.ballAlphaMiss);
	}

	public void setHit (int slot, bool goalPlayer, bool animated, Color newColor) {
		if (goalPlayer) {
			// The counter is set to 1, not incremented, so repeated hits on a slot leave it at 1.
			// Slots at or past the count are ignored.
			if (slot < this.scoreCountPlayer.Length) {
				this.scoreCountPlayer[slot] = 1;
				this.setHit(this.scoreTargetPlayer[slot], this.scoreTargetPlayerLeft[slot], this.scoreTargetPlayerRight[slot], animated, newColor);
			}
		} else {
			if (slot < this.scoreCountAI.Length) {
				int aislot = this.getAISlot(slot);
				this.scoreCountAI[aislot] = 1;
				this.setHit(this.scoreTargetAI[aislot], this.scoreTargetAILeft[aislot], this.scoreTargetAIRight[aislot], animated, newColor);
			}
		}
	}

	public void showNonScoringHit (int slot, bool goalPlayer, Color newColor) {
		// Without a miss effect nothing happens, and the slot is not marked either.
		if (this.scoreHighlightMiss == null) return;

		if (this.recolorMiss != null) {
			for (int k = 0; k < this.recolorMiss.Length; k++) {
				if (this.recolorMiss[k] != null) {
					this.recolorMiss[k].setNewColor(newColor);
				}
			}
		}

		Transform parent = null;

		if (goalPlayer) {
			if (slot < this.scoreCountPlayer.Length) {
				this.scoreCountPlayer[slot] = 1;
				parent = this.scoreTargetPlayer[slot].transform;
			}
		} else {
			if (slot < this.scoreCountAI.Length) {
				int aislot = this.getAISlot(slot);
				this.scoreCountAI[aislot] = 1;
				parent = this.scoreTargetAI[aislot].transform;
			}
		}

		// Only the miss effect moves to the marker; the marker keeps its size and opacity.
		if (parent != null) {
			this.scoreHighlightMiss.transform.position = parent.position;
			this.scoreHighlightMiss.Activate();
		}
	}

	public void reset (ColorModel.Preset[] winColors) { 
		// Reactivates the view after hide and restores every listed marker to its miss state
		// without reallocating the counters. winColors must therefore be no longer than the array
		// given to show.
		this.gameObject.Activate();

		for (int k = 0; k < winColors.Length; k++) {
			this.scoreCountPlayer[k] = 0;

			Color colorLeft, colorRight;

			if (winColors[k] == ColorModel.Preset.Off ||
				winColors[k] == ColorModel.Preset.Random) {
				colorLeft = ColorModel.getColor(ColorModel.Preset.Blue);
				colorRight = ColorModel.getColor(ColorModel.Preset.Gold);
			} else {
				colorLeft = ColorModel.getColor(winColors[k]);
				colorRight = colorLeft;
			}

			if (k < this.scoreTargetPlayer.Length) {
				this.scoreTargetPlayer[k].Activate();

				this.scoreTargetPlayerLeft[k].color = colorLeft;
				this.scoreTargetPlayerRight[k].color = colorRight;
				
				// set up the each state
				this.setMiss(this.scoreTargetPlayer[k], this.scoreTargetPlayerLeft[k], this.scoreTargetPlayerRight[k]);
			}

			int aislot = this.getAISlot(k);
			if (aislot < this.scoreTargetAI.Length) {
				this.scoreCountAI[k] = 0;	
				this.scoreTargetAI[aislot].Activate();
				this.scoreTargetAILeft[aislot].color = colorLeft;
				this.scoreTargetAIRight[aislot].color = colorRight;

				// set up the each state
				this.setMiss(this.scoreTargetAI[aislot], this.scoreTargetAILeft[aislot], this.scoreTargetAIRight[aislot]);
			}
		}
	}

	public void hide () {
		this.gameObject.Deactivate();
	}
}
