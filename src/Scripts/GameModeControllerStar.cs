/*
 * Star-mode controller: it attaches a star background to the main camera, warms pooled prefabs,
 * plays a tap sound and hands the endless star schedule to the star composition delegate. In
 * non-endless levels it swaps spawning stars for other prefabs. A star whose level flag is already
 * set is replaced by its replaceIfCollected prefab. On secret difficulty, stars with a collect
 * count of 2 are replaced by replaceSecretLevelStars, as many as the mode's cookie count. Swapping
 * starts only after beginGame; activate, reset and beginGame zero the secret-star counter.
 */
using System.Collections.Generic;
using UnityEngine;
using Tether;

/// <summary>
/// Spawn budget per entry: refresh sets remaining to repeats, and each canSpawn spends one, e.g.
/// repeats 2 gives true, true, then false until the next refresh.
/// </summary>
[System.Serializable]
public class EndlessStarScheduleEntry
{
	public int starModulus;
	public GameObject prefab;

	public int repeats;
	private int remaining;

	private EndlessStarScheduleEntry() {}

	public void refresh()
	{
		this.remaining = this.repeats;
	}

	public bool canSpawn()
	{
		if (this.remaining < 1) {
			// we're done with this prefab (for now)
			return false;
		}
		this.remaining--;

		return true;
	}
}

public class GameModeControllerStar : GameModeController
{
	[Header("Audio")]
	public ModeAudioModelStar audioModel;
	public GameObject[] prefabsToWarmup;

	public GameObject starBackground;

	public GameObject replaceSecretLevelStars;

	/// <summary>
	/// Number of secret-difficulty stars seen by suppressSecretLevelStar; compared against the
	/// cookie count.
	/// </summary>
	private int starsChecked = 0;

	/// <summary>
	/// False after activate and true after beginGame; itemSpawning replaces nothing until then.
	/// </summary>
	private bool enableReplacement = false;

	[Header("Star Endless Tuning")]
	public EndlessStarScheduleEntry[] endlessStarSchedule;

	public override void activate(IGameControllerDelegate newDel, ColorSwitchCamera cam)
	{
		base.activate(newDel, cam);

		this.warmupPrefabs();
		this.setupBackground();

		this.starsChecked = 0;
		this.enableReplacement = false;
	}

	private void setupBackground()
	{
		if (this.starBackground == null) {
			return;
		}

		var bg = GameObject.Instantiate(this.starBackground);
		if (bg != null) {
			// attach this to the camera
			var camObj = GameObject.FindGameObjectWithTag("MainCamera");
			if (camObj != null) {
				bg.transform.SetParent(camObj.transform);
			} else {
				Debug.LogError("No main camera? D:");
			}
		} else {
			Debug.LogWarning("No star background in star mode?");
		}
	}

	public override void setupCompositionDelegate()
	{
		var compDel = new LevelCompositionDelegateStar();

		compDel.setSchedule(this.endlessStarSchedule);

		this.compositionDelegate = compDel;
	}
	
	protected override void warmupPrefabs()
	{
		base.warmupPrefabs();
		// Each listed prefab gets four pooled instances.
		for (int i = 0; i < prefabsToWarmup.Length; i++)
		{
			prefabPool.warmup(prefabsToWarmup[i], 4);
		}
	}

	public override bool tapStart(Vector2 inputPos)
	{
		// hijack the sound effect & FX from the tapStart to add a star pal sound
		if (base.tapStart(inputPos))
		{
			audioModel.Play(audioModel.tapBall);
			return true;
		}
		return false;
	}

	private bool isBigStarLevel()
	{
		// True on every fourth level index, e.g. 3, 7, 11.
		return (AppModel.ActiveLevel % 4) == 3;
	}

	private bool hasCollectedBigStar()
	{
		var model = ProgressModel.Instance;
		return model.getLevelFlag(AppModel.ActiveMode, AppModel.ActiveDifficulty, AppModel.ActiveLevel, ProgressModel.LevelStatus.Star);
	}

	public override void updateModeTitles()
	{
		base.updateModeTitles();

		// Both the stars-active and stars-collected children are hidden on the start and end
		// titles; null titles are skipped and missing children are logged.
		var titles = new ModeTitleView[] { this.modeTitleStart, this.modeTitleEnd };
		var allStarsActive = new List<GameObject>();
		var allStarsCollected = new List<GameObject>();
		foreach (var title in titles)
		{
			if (title == null) continue;

			var star = title.transform.Find("Canvas/stars-active");
			if (star != null) {
				allStarsActive.Add(star.gameObject);
			} else {
				Debug.LogWarning("Can't find stars-active under modeTitleStart");
			}

			var collected = title.transform.Find("Canvas/stars-collected");
			if (collected != null) {
				allStarsCollected.Add(collected.gameObject);
			} else {
				Debug.LogWarning("Can't find stars-collected under modeTitleStart");
			}
		}

		bool showActive = false;
		bool showCollected = false;
		foreach (var obj in allStarsActive)
		{
			obj.SetActive(showActive);
		}
		foreach (var obj in allStarsCollected)
		{
			obj.SetActive(showCollected);
		}
	}

	public override void reset()
	{
		base.reset();
		// Zeroes the counter but leaves enableReplacement as it was.
		this.starsChecked = 0;
	}

	public override void beginGame()
	{
		base.beginGame();
		this.starsChecked = 0;
		this.enableReplacement = true;
	}

	public override bool collectItem(GameSessionColorSwitch game, Collectible item, ColorBall withBall, ColorPaddle withPaddle)
	{
		// On secret difficulty, collecting a star with collectCount 2 adds one to the mode's
		// cookie count; the method always returns true.
		if (AppModel.ActiveDifficulty == GameModeModel.LevelDifficulty.Secret && item.type == Collectible.Type.Star && item.collectCount == 2)
		{
			int count = ProgressModel.Instance.getCookieCount(AppModel.ActiveMode);
			ProgressModel.Instance.setCookieCount(AppModel.ActiveMode, count + 1);
		}
		return true;
	}

	private GameObject replaceThis(Collectible item)
	{
		// Returns the replacement only for a non-Locked flag already set on the current level, and
		// only when a replacement prefab exists.
		if (item.levelFlag != ProgressModel.LevelStatus.Locked
			&& ProgressModel.Instance.getLevelFlag(AppModel.ActiveMode, AppModel.ActiveDifficulty, AppModel.ActiveLevel, item.levelFlag)
			&& item.replaceIfCollected != null)
		{
			return item.replaceIfCollected;
		}
		return null;
	}

	private bool suppressSecretLevelStar(Collectible item)
	{
		// Counts each matching star; the first N return true, where N is the cookie count, e.g.
		// with a count of 2 the third such star spawns normally.
		if (AppModel.ActiveDifficulty == GameModeModel.LevelDifficulty.Secret && item.type == Collectible.Type.Star && item.collectCount == 2)
		{
			this.starsChecked++;
			int count = ProgressModel.Instance.getCookieCount(AppModel.ActiveMode);
			if (this.starsChecked <= count) {
				return true;
			}
		}
		return false;
	}

	public override void itemSpawning(GameSessionColorSwitch game, Collectible item)
	{
		if (item.type != Collectible.Type.Star) {
			return;
		}
		if (GameModeModel.isEndless(AppModel.ActiveMode)) {
			return;
		}

		GameObject replacement = null;
		if (this.enableReplacement)
		{
			replacement = this.replaceThis(item);
			// Because && short-circuits, the secret counter advances only when no collected-star
			// replacement applied.
			if (replacement == null && this.suppressSecretLevelStar(item)) {
				replacement = this.replaceSecretLevelStars;
			}
		}

		if (replacement != null)
		{
			Collectible.isOverriding = true;
			// An item with a TriggerEndGoal keeps its colliders, with collectCount set to 0; any
			// other item loses them. Renderers are hidden either way, and the pooled override is
			// shown in their place.
			if (item.GetComponentInChildren<TriggerEndGoal>() == null) {
				item.enableColliders(false, null);
			} else {
				item.enableColliders(true, null);
				item.collectCount = 0;
			}
			item.enableRenderers(false, null);

			var overrideObj = prefabPool.getInstance(replacement);
			item.setOverrideItem(overrideObj, true, 0.25f);
			overrideObj.GetComponent<Collectible>().enableRenderers(true, null);
			Collectible.isOverriding = false;
		}
		else
		{
			// An unset count of 0 becomes 2, the value that the secret-difficulty checks look for.
			if (item.collectCount == 0) {
				item.collectCount = 2;
			}
			item.enableColliders(true, null);
			item.enableRenderers(true, null);
		}
	}
}
