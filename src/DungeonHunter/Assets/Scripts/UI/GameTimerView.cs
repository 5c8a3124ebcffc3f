/*
 * Shows the in-game score, either as up to three digit sprites or as comma-separated text, and
 * spawns pooled floating "+N" effects when points are added. setScore keeps currentScore as the
 * real value. With animateScoreCollect on, an animated change only moves collectTarget, and
 * ManagedUpdate ticks displayScore toward it each frame; otherwise assignScore snaps all three
 * values at once. Score-add effects share lastEffectTime, so bursts are spread at least
 * minEffectTime apart. setScoreColor tints the score and also any effect that is spawned later or
 * is still animating.
 */
using UnityEngine;
using UnityEngine.UI;
using Tether;

public class GameTimerView : MonoBehaviour, IManagedUpdate {

	/// ---------------------------------------- GAME TIMER VIEW ----------------------------------------------------

	public TimerAudioModel audioModel;

	public Camera camera3D;
	public Camera cameraUI;

	public GameObject pauseBtn;

	protected float displayScore = 0;			// the score being displayed at the moment
	protected float currentScore = 0;					// the target value for the displayed score
	protected bool collecting = false;
	public bool animateScoreCollect = false;
	protected float collectTarget = 0;

	/// <summary>
	/// These bound the collection speed: startCollecting clamps the size of a change into this
	/// range and uses the result as units per second.
	/// </summary>
	private static float collectionRateMin = 50f; 
	private static float collectionRateMax = 2000f;

	private float collectionRate = 50f;		// how many units of score per second

	public float lastEffectTime = 0f;		// for throttling effects
	public float minEffectTime = 0.15f;		// minimum spacing between effects; effects that come
											// sooner are delayed until this much time has passed

	protected PrefabPool prefabPool = null;

	public Anim.Modes scoreScaleMode = Anim.Modes.EaseOut;

	public float scoreFloatDistMin = 100f;
	public float scoreFloatDistMax = 200f;
	public Anim.Modes scoreFloatMode = Anim.Modes.EaseOut;

	public float scoreSpriteFloatDistMin = 1f;
	public float scoreSpriteFloatDistMax = 2f;

	public GameObject scoreParent;
	public GameObject scoreTextParent;
	public GameObject scoreSpriteParent;
	public Text score;
	public Image[] scoreSprites;
	public Sprite[] digitSprites;

	public GameObject scoreAddPrefab;
	public GameObject scoreAddSpritePrefab;
	public Transform fxParent;
	public Transform spriteParent;

	public int poolSizeInfo = 2;
	public int poolSizeScoreAdd = 16;

	public bool isHidden = false;

	private Color scoreColor = Colors.white();
	private bool scoreColorActive = false;

	void Awake () {
		if (prefabPool == null) {
			prefabPool = new PrefabPool(transform);
		}
	}

	public void reset () {
		// setScore returns early when the current score is already 0, so this only snaps the
		// display when the score differs.
		setScore(0, false);

		if (GameModeModel.Instance.ShowScore(AppModel.ActiveMode)) {
			scoreParent.Activate();
		} else {
			scoreParent.Deactivate();
		}
	}

	public virtual void warmup () {
		// warmup may run before Awake, so it creates the pool itself when needed.
		if (this.prefabPool == null) {
			this.prefabPool = new PrefabPool(transform);
		}

		if (scoreAddPrefab != null) {
			prefabPool.warmup(scoreAddPrefab, poolSizeScoreAdd);
		}

		if (scoreAddSpritePrefab != null) {
			prefabPool.warmup(scoreAddSpritePrefab, poolSizeScoreAdd);
		}
	}

	public void show () {
		this.isHidden = false;

		if (this.score != null) {
			if (GameModeModel.Instance.ShowScore(AppModel.ActiveMode)) {
				scoreParent.Activate();
			} else {
				scoreParent.Deactivate();
			}
		}
	}

	public void hide () {
		this.isHidden = true;

		if (this.score != null) {
			scoreParent.Deactivate();
		}
	}

	void Start () {
		assignScore(0f);

		if (SettingsModel.Instance.screenshotMode) {
			Tools.setAlpha(pauseBtn, 1f/256f);
		}
	}

	void OnEnable () {
		// Registering only while enabled means ManagedUpdate, and with it score collection, pauses
		// whenever this object is disabled.
		ManagedUpdateController.registerUpdate(this);
	}

	void OnDisable () {
		ManagedUpdateController.unregisterUpdate(this);
	}

	public void ManagedUpdate () {
		if (this.collecting) {
			updateScoreCollection();
		}
	}

	private void assignScore (float newScore) {
		// Setting the real, displayed and target score together cancels any collection in
		// progress. stopCollecting then only clears the flag, since displayScore already equals
		// collectTarget.
		this.currentScore = newScore;
		this.displayScore = newScore;
		this.collectTarget = newScore;

		if (SettingsModel.Instance.screenshotMode) {
			// no score in screenshot mode
			scoreParent.Deactivate();
			scoreSpriteParent.Deactivate();
		} else {
			assignSpriteScore(Mathf.RoundToInt(this.displayScore));
		}

		stopCollecting();
	}

	private void assignSpriteScore (int newScore) {
		// Sprites cover only 0 to 999. Larger scores, or a layout with no digit sprites, fall back
		// to the text label.
		if (scoreSprites.Length < 1 || newScore > 999) {
			scoreTextParent.Activate();
			scoreSpriteParent.Deactivate();

			score.text = Formatter.commaSep(newScore);
		} else {
			scoreTextParent.Deactivate();
			scoreSpriteParent.Activate();

			// hundreds digit
			int remainScore = newScore;
			// The score is split into decimal digits; for example, 257 gives hundreds 2, tens 5
			// and ones 7. digitSprites is indexed by digit value.
			int hundreds = remainScore / 100;
			remainScore -= hundreds * 100;

			// tens digit
			int tens = remainScore / 10;
			remainScore -= tens * 10;

			// ones digit
			int ones = remainScore;

			// Digits are left-aligned in the slots. 257 fills all three, 42 shows 4 and 2 with the
			// third slot empty, and 7 shows only in slot 0.
			if (hundreds > 0) {
				scoreSprites[0].sprite = digitSprites[hundreds];
				scoreSprites[1].sprite = digitSprites[tens];
				scoreSprites[2].sprite = digitSprites[ones];
			} else {
				scoreSprites[2].sprite = null;

				if (tens > 0) {
					scoreSprites[0].sprite = digitSprites[tens];
					scoreSprites[1].sprite = digitSprites[ones];
				} else {
					scoreSprites[1].sprite = null;
					scoreSprites[0].sprite = digitSprites[ones];
				}
			}
		}
	}

	public void setScoreColor (Color newColor) {
		// The flag and color are kept so that effects spawned later, and ones still animating,
		// pick up the same tint.
		this.scoreColorActive = true;
		this.scoreColor = newColor;
		score.color = newColor;

		for (int k = 0; k < scoreSprites.Length; k++) {
			scoreSprites[k].color = newColor;
		}
	}

	// returns the delta between the new and old score
	public float setScore (float newScore, bool animated) {
		// A change smaller than Mathf.Epsilon counts as no change, and 0 is returned without
		// touching the display.
		if (Mathf.Abs(this.currentScore - newScore) < Mathf.Epsilon) {	// no delta, no change
			return 0f;
		}

		// calculate the delta
		float delta = newScore - this.currentScore;

		if (animated) {
			if (this.animateScoreCollect) {
				// Example: at a score of 100, an animated setScore(150) gives a delta of 50.
				// collectTarget moves to 150 and the display counts up at 50 per second.
				startCollecting(delta);

				// when not using this in an aninimated mode, we can wait to increment
				// the current score until the delta has been emitted as an effect
				this.currentScore = newScore;
			} else {
				assignScore(newScore);
			}
		} else {
			assignScore(newScore);
		}

		return delta;
	}

	public void spawnScoreDeltaEffect (float delta, Vector3 fromPos) {
		int roundScore = Mathf.RoundToInt(delta);
		if (roundScore == 0) {
			return;
		} 

		// Only these rounded amounts use the sprite effect; every other amount is drawn as a text
		// effect.
		switch (roundScore) {
				case 1:
				case 2:
				case 3:
				case 4:
				case 5:
				case 10:
				case 20:
				case 25:
				case 40:
				case 50:
				case 75:
				case 100:
				case 200:
					spawnSpriteDeltaEffect(roundScore, fromPos);
					break;

				default:
					string delString = "+" + Mathf.RoundToInt(delta).ToString();
					spawnDeltaEffect(delString, fromPos);
					break;
		}
	}

	protected void spawnSpriteDeltaEffect (int score, Vector3 startPos) {
		DeviceMonitor.highFPS();

		GameObject go = prefabPool.getInstance(scoreAddSpritePrefab);
		ScoreAddSpriteView scoreView = go.GetComponent<ScoreAddSpriteView>();

		// If the prefab has no ScoreAddSpriteView, or show refuses the value, the instance is
		// deactivated and the amount goes to the text path instead.
		if (scoreView != null && scoreView.show(score)) {
			var xform = go.transform;
			// Positions below are set as local positions, so startPos is taken in spriteParent's
			// space.
			xform.SetParent(spriteParent, false);

			Vector3 endPos = startPos;
			endPos += (Vector3.up * Mathf.Lerp(scoreSpriteFloatDistMin, scoreSpriteFloatDistMax, UnityEngine.Random.value));
			
			float animDuration = 1f;
			float alphaFade = 0.1f;
			float alphaMax = (1f - alphaFade);

			float spawnDelay = 0f;
			// Throttle example with minEffectTime 0.15 and the last effect at 10.00: a call at
			// 10.05 waits 0.10 and moves lastEffectTime to 10.15. Another call at 10.06 then waits
			// 0.24, so a burst is spaced 0.15 apart.
			float diff = Time.timeSinceLevelLoad - this.lastEffectTime;
			this.lastEffectTime = Time.timeSinceLevelLoad;

			if (minEffectTime > diff) {
				spawnDelay = minEffectTime - diff;
				this.lastEffectTime += spawnDelay;
			}

			StartCoroutine(Anim.interp(animDuration, spawnDelay, Anim.Modes.Linear, 
				delegate (float pct) {
					xform.localScale = (Vector3.one * Anim.getPct(pct, 1f, this.scoreScaleMode));
					xform.localPosition = Vector3.Lerp(startPos, endPos, Anim.getPct(pct, 1f, this.scoreFloatMode));

					if (this.scoreColorActive) {
						scoreView.setColor(this.scoreColor);
					}

					// Alpha ramps up over the first 10% of the animation and down over the last
					// 10%; at pct 0.95 it is 1 - 0.05 / 0.1 = 0.5.
					if (pct < alphaFade) {
						scoreView.setAlpha(Mathf.Clamp01(pct / alphaFade));
					} else if (pct > alphaMax) {
						float fadePct = 1f - ((pct - alphaMax) / alphaFade);
						scoreView.setAlpha(fadePct);
					} else {
						scoreView.setAlpha(1f);
					}
				},
				delegate (float pct) {
					scoreView.setAlpha(0f);
				},
				delegate () {
					go.Deactivate();
				}
			));
		} else {
			// no view, no chance to display the score as sprites, so show it as text instead
			go.Deactivate();
			spawnDeltaEffect("+" + Formatter.commaSep(score), startPos);
		}
	}

	protected void animateDeltaEffectFloatUp (GameObject go, Graphic got, float delay, Vector3 fromPos) {
		Vector3 start = fromPos;
		Vector3 end = start;
		
		// Each effect floats a random distance between scoreFloatDistMin and scoreFloatDistMax, so
		// effects spawned together end at different heights.
		end += (Vector3.up * Mathf.Lerp(scoreFloatDistMin, scoreFloatDistMax, UnityEngine.Random.value));

		float animDuration = 1f;
		float alphaFade = 0.1f;
		float alphaMax = (1f - alphaFade);
		Transform xform = go.transform;

		StartCoroutine(Anim.interp(animDuration, delay, Anim.Modes.Linear, 
			delegate (float pct) {
				xform.localScale = (Vector3.one * Anim.getPct(pct, 1f, this.scoreScaleMode));
				xform.localPosition = Vector3.Lerp(start, end, Anim.getPct(pct, 1f, this.scoreFloatMode));

				float alpha = 1f;
				
				if (pct < alphaFade) {
					alpha = Mathf.Clamp01(pct / alphaFade);
				} else if (pct > alphaMax) {
					float fadePct = 1f - ((pct - alphaMax) / alphaFade);

					alpha = fadePct;
				}

				// The color is rebuilt every frame, so a setScoreColor call during the float also
				// recolors this effect.
				if (this.scoreColorActive) {
					got.color = scoreColor.alpha(alpha);
				} else {
					got.color = Colors.white(alpha);
				}
			},
			delegate (float pct) {
				if (this.scoreColorActive) {
					got.color = scoreColor.alpha(0f);
				} else {
					got.color = Colors.white(0f);
				}
			},
			delegate () {
				go.SetActive(false);
			}
		));
	}

	protected void spawnDeltaEffect (string content, Vector3 fromPos) {
		DeviceMonitor.highFPS();

		GameObject go = prefabPool.getInstance(scoreAddPrefab);
		Transform xform = go.transform;

		// The pooled instance is moved under fxParent, and its local scale and position are reset
		// before the float animation drives them.
		xform.SetParent(this.fxParent);
		xform.localScale = Vector3.one;
		xform.localPosition = Vector3.zero;

		Text text = go.GetComponent<Text>();
		if (text != null) {
			text.text = content;
		}

		float spawnDelay = 0f;
		float diff = Time.timeSinceLevelLoad - this.lastEffectTime;
		this.lastEffectTime = Time.timeSinceLevelLoad;

		if (minEffectTime > diff) {
			spawnDelay = minEffectTime - diff;
			this.lastEffectTime += spawnDelay;
		}


		animateDeltaEffectFloatUp(go, text, spawnDelay, fromPos);
	}

	protected void startCollecting (float delta) {
		float absDelta = Mathf.Abs(delta);
		float rateStep = 0f;

		// rateStep maps |delta| linearly into the 50 to 2000 range, so the rate equals |delta|
		// clamped to that range. A change of 1025 counts at 1025 per second and takes about one
		// second. A change of 10 takes 0.2 s at the 50 minimum, and 4000 takes 2 s at the 2000
		// cap.
		if (absDelta < GameTimerView.collectionRateMin) {
			rateStep = 0f;
		} else if (absDelta > GameTimerView.collectionRateMax) {
			rateStep = 1f;
		} else {
			rateStep = (absDelta - GameTimerView.collectionRateMin) / (GameTimerView.collectionRateMax - GameTimerView.collectionRateMin);
		}

		this.collectionRate = Mathf.Lerp(GameTimerView.collectionRateMin, GameTimerView.collectionRateMax, rateStep);

		// Adding to the old target lets changes that arrive mid-collection stack, while the
		// display keeps counting from where it is.
		this.collectTarget = this.collectTarget + delta;
		this.collecting = true;
	}

	private void stopCollecting () {
		this.displayScore = this.collectTarget;
		this.collecting = false;
	}

	protected void updateScoreCollection () {
		float collectIncrement = this.collectionRate * Time.deltaTime;
		float collectDiff = this.collectTarget - this.displayScore;

		// In either direction, passing the target ends collection and stopCollecting snaps
		// displayScore onto it. Example: target 150, display 149.5, rate 50 and a 0.016 s frame
		// step the display to 150.3, which snaps to 150.
		if (collectDiff < 0) {
			this.displayScore -= collectIncrement;
			if (this.displayScore < this.collectTarget) {
				stopCollecting();
			}
		} else if (collectDiff > 0) {
			this.displayScore += collectIncrement;
			if (this.displayScore > this.collectTarget) {
				stopCollecting();
			}
		} else {
			stopCollecting();
		}

		// Screenshot mode keeps the score hidden, so the rounded display value is only drawn
		// outside that mode.
		if (!SettingsModel.Instance.screenshotMode) {
			assignSpriteScore(Mathf.RoundToInt(this.displayScore));
		}
	}
}
