/*
 * Builds and scrolls the level grid for one mode. show records the mode and endless row, drops the
 * old rows when the mode changes, and calls refresh, which rebuilds the grid from ProgressModel.
 * Rows of four slots, difficulty headers and spacers come from a PrefabPool, and
 * disableActiveLevels returns them to it before each rebuild. Each build fills levelRowMap and
 * activeHeaders, which the scroll helpers read to place levelParent, so scrolls wait for layout to
 * settle. Secret levels are collected during the build and faded in one by one, and unlocking
 * levels by ad or purchase triggers another rebuild.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using System.Linq;
using Tether;

public class GameModeLevelSelectController : MonoBehaviour, IManagedUpdate {
  public GameUnlockViewColorSwitch gameUnlockView;
  public Graphic titleBG;
  public Text title;
  public Text levelDone;
  public Text levelMax;
  public Transform levelParent;
  public GameObject levelRowPrefab;
  public GameObject levelSpacerPrefab;
  public GameObject groupHeaderPrefab;
  public GameObject secretRevealFxPrefab;
  /// <summary>
  /// Holds the row, spacer and header instances; unused ones are parked under prefabParent.
  /// </summary>
  private PrefabPool prefabPool;
  public Transform prefabParent;
  /// <summary>
  /// Rows and spacers currently under levelParent, kept so they can be handed back to the pool.
  /// </summary>
  private List<GameObject> activeLevelRows;
  private List<LevelSelectLevelView> secretLevels;
  /// <summary>
  /// Header object for each difficulty, indexed by the enum value, or null where that group has no
  /// header. It is sized to headerBtns, so any difficulty that gets a header must have a value
  /// below that length.
  /// </summary>
  private GameObject[] activeHeaders;
  public Transform[] bottomSpacers;
  public GameObject endlessRow;
  public AlertDialog iapDialog;
  public GameObject iapButton;
  // controller state
  public AppModel.Mode currentMode;
  private bool hiding;
  public UnityEngine.UI.GridLayoutGroup gridLayout;
  /// <summary>
  /// Treats every level as open. It is read in Awake from the UnlockLevels purchase and set again
  /// by watchForUnlockAll.
  /// </summary>
  public static bool unlockAll;
  public static GameModeLevelSelectController instance = null;

  public Color[] bannerColors;

  public GameObject[] headerBtns;

  /// <summary>
  /// Maps a level's overall index to the row holding it, for getLevelPosition.
  /// </summary>
  private Dictionary<int, Transform> levelRowMap;

  public GameObject challengeBadge;

  public static bool jumpToEnd;
  public static int jumpToLevel;

  public float defaultRowHeight = 140;
  public float scrollToBuffer = -50;
  public float scrollAnimTime = 0.5f;
  public Anim.Modes scrollAnimMode = Anim.Modes.EaseOut;
  public bool showEndlessFirst = true;


  void Awake() {
    unlockAll = Inventory.Instance.checkItemOwned(IAPItem.UnlockLevels.ToString());
    instance = this;

    prefabPool = new PrefabPool(prefabParent);
    // Pre-creates instances so the first build spawns fewer new objects.
    prefabPool.warmup(levelRowPrefab, 15);
    prefabPool.warmup(levelSpacerPrefab, 10);
    prefabPool.warmup(groupHeaderPrefab, 1);

    activeLevelRows = new List<GameObject>();
    levelRowMap = new Dictionary<int, Transform>();

    activeHeaders = new GameObject[headerBtns.Count()];
    for (int i = 0; i < headerBtns.Count(); i++) {
      activeHeaders[i] = null;
    }
    secretLevels = new List<LevelSelectLevelView>();
  }

  void OnEnable() {
    ManagedUpdateController.registerUpdate(this);
  }

  void OnDisable() {
    ManagedUpdateController.unregisterUpdate(this);
    // Returns the rows to the pool and clears hiding, so the next hide call is not ignored.
    disableActiveLevels();
    hiding = false;
  }

  public void ManagedUpdate() {
    if (Input.GetKeyDown(KeyCode.Escape)) {
      hide();
    }
  }

  void disableActiveLevels() {
    foreach (var rowObj in activeLevelRows) {
      // Moves the object back under prefabParent before deactivating it, so levelParent holds only
      // the current build.
      rowObj.transform.SetParent(prefabParent, false);
      rowObj.Deactivate();
    }
    activeLevelRows.Clear();
    levelRowMap.Clear();
    for (int i = 0; i < activeHeaders.Count(); i++) {
      if (activeHeaders[i] != null) {
        activeHeaders[i].transform.SetParent(prefabParent, false);
        activeHeaders[i].Deactivate();
      }
    }
    foreach (var headerBtn in headerBtns)
      headerBtn.Deactivate();
    if (endlessRow != null)
      endlessRow.Deactivate();
  }

  public void show(AppModel.Mode modeID, string titleText, Color colorBG, GameObject newEndlessRow, bool playButtonTap = true) {
    StartCoroutine(Anim.fadeIn(gameObject, 0.3f, 0, Anim.Modes.EaseInOut));
    // A daily challenge in this mode skips the jump to the top, because showWithGroups scrolls to
    // the challenge level instead.
    bool shouldScrollToStart = true;
    if (ChallengeModel.Instance.isDailyChallengeActive()) {
      var challenge = ChallengeModel.Instance.getCurrentDailyChallenge();
      if (challenge.challengeMode == modeID) {
        shouldScrollToStart = false;
      }
    }
    if (shouldScrollToStart) {
      scrollToStart(playButtonTap);
    }

    if (unlockAll) {
      iapButton.Deactivate();
    }

    // Must be set before refresh, because showHeaderButtons and showWithGroups test it.
    endlessRow = newEndlessRow;

    // set props
    titleBG.color = colorBG;
    title.text = titleText;

    var modeData = ProgressModel.Instance.findMode(modeID);
    // For an unknown mode, it logs and stops before any rebuild or change to currentMode.
    if (modeData == null) {
      Debug.LogFormat("ERROR: Unable to find mode {0}", modeID);
      return;
    }

    // Switching modes drops the old rows at once; refreshDisplay clears them again in any case.
    if (modeID != currentMode) {
      disableActiveLevels();
    }

    currentMode = modeID;

    if (jumpToEnd || jumpToLevel > 0) {
      jumpToEnd = false;
    }

    if (GameModeModel.Instance.ShouldRevealSecret(currentMode)) {
      StartCoroutine(secretLevelBusiness());
    }

    Analytics.track("ModeSelect", "Mode", modeID.ToString(), "Completed", modeData.countDone(), "Position", modeData.countOpen());

    refresh();
  }

  IEnumerator scrollToEndNextFrame(int level = 0) {
    yield return null;    // wait at least one frame for layouts to update

    float targetPos = getHeaderPosition(GameModeModel.LevelDifficulty.BeyondLast);
    levelParent.localPosition = Vector3.up * targetPos;
  }

  private IEnumerator secretLevelBusiness() {
    // Waits two frame ends so the grid built by refresh has been laid out before positions are
    // read and alphas are changed.
    yield return new WaitForEndOfFrame();
    yield return new WaitForEndOfFrame();

    // Hides first and then fades in, so the reveal starts from invisible even though
    // showWithGroups set each slot's alpha to 1.
    hideSecretLevels();

    revealSecretLevels();

    scrollToHeader(GameModeModel.LevelDifficulty.Secret);


    GameModeModel.Instance.MarkRevealedSecret(currentMode);
  }

  private void hideSecretLevels() {
    foreach (LevelSelectLevelView level in secretLevels) {
      level.gameObject.setAlpha(0);
    }
  }

  /// <summary>
  /// After the delay, it spawns the optional effect at the level at half scale, parents it to the
  /// level and plays a medium impact, then fades the level in.
  /// </summary>
  private IEnumerator revealOne(float delay, GameObject level) {
    yield return new WaitForSeconds(delay);

    if (secretRevealFxPrefab != null) {
      GameObject fx = prefabPool.getInstance(secretRevealFxPrefab);
      if (fx != null) {
        Transform fxTrans = fx.transform;
        fxTrans.position = level.transform.position;
        fxTrans.localScale = new Vector3(0.5f, 0.5f, 0.5f);
        fxTrans.SetParent(level.transform);
        AudioModel.TriggerImpact(AudioModel.Impact.Medium);
      }
    }

    StartCoroutine(Anim.fadeIn(level.gameObject, 0.6f, 0.3f, Anim.Modes.EaseInOut));
  }

  private void revealSecretLevels() {
    // Staggers the fades: the first secret level starts at 0.5 s, the next at 0.7 s, then 0.9 s,
    // and so on.
    float delay = 0.5f;
    foreach (LevelSelectLevelView level in secretLevels) {
      StartCoroutine(revealOne(delay, level.gameObject));
      delay += 0.2f;
    }
  }

  public void refresh(float delayTime = 0.0f) {
    if (AdModel.Instance.loadRewardVideo()) {
      AdModel.Instance.loadNewBanner(false);
    }
    if (delayTime > 0) {
      StartCoroutine(Anim.delay(delayTime, () => { refreshDisplay(); }));
    } else {
      refreshDisplay();
    }
  }

  /// <summary>
  /// Always clears the grid first, so a refresh never stacks a second copy of the rows.
  /// </summary>
  void refreshDisplay() {
    disableActiveLevels();

    var mode = ProgressModel.Instance.findMode(currentMode);
    int numGroups = GameModeModel.Instance.countGroups(currentMode);
    showWithGroups(mode, numGroups);
  }

  void spawnGroupHeader(GameModeModel.LevelDifficulty which) {
    string label = which.ToString().ToUpper();
    GameObject headerObj = prefabPool.getInstance(groupHeaderPrefab);
    headerObj.transform.SetParent(levelParent, false);
    // Colors wrap around: with 3 banner colors, difficulty value 4 uses color 1.
    Color bannerColor = bannerColors[(int)which % bannerColors.Length];
    // A later header of the same difficulty replaces this entry.
    activeHeaders[(int)which] = headerObj;
    GameLevelGroupView header = headerObj.GetComponent<GameLevelGroupView>();
    if (header != null) {
      header.show(label, bannerColor);
    }
  }

  LevelSelectLevelRow spawnLevelGroupRow() {
    GameObject rowObj = prefabPool.getInstance(levelRowPrefab);
    activeLevelRows.Add(rowObj);

    rowObj.transform.SetParent(levelParent, false);
    LevelSelectLevelRow row = rowObj.GetComponent<LevelSelectLevelRow>();
    // A pooled row may still hold slots from an earlier build, so it is cleared before reuse.
    row.clear();
    return row;
  }

  void spawnSpacer() {
    if (levelSpacerPrefab != null) {
      GameObject spacerObj = prefabPool.getInstance(levelSpacerPrefab);
      // Tracked with the rows so disableActiveLevels returns it to the pool too.
      activeLevelRows.Add(spacerObj);
      spacerObj.transform.SetParent(levelParent, false);
    }
  }

  void showHeaderButtons() {
    GameObject btn;
    foreach (var which in GameModeModel.ChallengeDifficulties) {
      // Buttons are indexed by difficulty value, so headerBtns needs an entry for each challenge
      // difficulty and for Endless.
      btn = headerBtns[(int)which];
      if (GameModeModel.Instance.getLevelsForGroup(currentMode, which) > 0)
        btn.Activate();
      else
        btn.Deactivate();
    }
    btn = headerBtns[(int)GameModeModel.LevelDifficulty.Endless];
    if (endlessRow != null)
      btn.Activate();
    else
      btn.Deactivate();
  }

  void showWithGroups(ProgressModel.ModeData mode, int numGroups) {
    LevelSelectLevelRow row = null;
    showHeaderButtons();

    // Secret levels count only once they are unlocked. This number bounds the loop and is shown as
    // the total.
    int levelsUnlockedCount = GameModeModel.Instance.countLevels(mode.id, GameModeModel.Instance.AreSecretsUnlocked(mode.id));
    int levelsCompletedCount = 0;

    GameModeModel.LevelDifficulty groupDifficulty = GameModeModel.LevelDifficulty.None; // to aggregate groups with the same difficulty label
    GameModeModel.LevelDifficulty rowDifficulty = GameModeModel.LevelDifficulty.None;
    int levelsInDifficultyCount = 0;
    int spaceSlotsLeft = 0;
    int numRows = 0;

    if (showEndlessFirst && endlessRow != null) {
      spawnGroupHeader(GameModeModel.LevelDifficulty.Endless);
      endlessRow.Activate();
      endlessRow.transform.SetParent(levelParent, false);
      endlessRow.transform.SetAsLastSibling();
    }

    // A new list for each build, so only this build's secret slots are revealed.
    secretLevels = new List<LevelSelectLevelView>();

    // iterate levels in source mode
    for (int i = 0; i < levelsUnlockedCount; i++) {
      // check if the level we're looking at is in a new difficulty group
      GameModeModel.LevelDifficulty difficulty = GameModeModel.Instance.getDifficultyForLevel(currentMode, i);

      // A change of difficulty from the previous level starts a new group: the current row is
      // closed, the in-group index restarts at 0, and a header is spawned when the mode has
      // groups. A difficulty that comes back later starts another group, with its index again at
      // 0.
      if (groupDifficulty != difficulty) {
        groupDifficulty = difficulty;

        spaceSlotsLeft = 0;  // to fill out rest of row
        rowDifficulty = difficulty;
        levelsInDifficultyCount = 0;
        if (numGroups > 0) {
          spawnGroupHeader(difficulty);
        }

        numRows = 0;
      }

      // if we need a new row
      if (spaceSlotsLeft <= 0) {
        // Spacers go only between rows of the same group, never before a group's first row.
        if (numRows > 0) {
          spawnSpacer();
        }
        numRows++;
        // Each row holds four slots, so the fifth level of a group (index 4) opens row 2 in slot
        // 0.
        spaceSlotsLeft = 4; // get fresh count
        row = spawnLevelGroupRow();          // generate a new row
      }

      // Open and done state are looked up by difficulty and index within the group, not by the
      // overall index i.
      bool isAvailable = mode.getOpen(rowDifficulty, levelsInDifficultyCount) || unlockAll;
      bool isComplete = mode.getDone(rowDifficulty, levelsInDifficultyCount);
      if (isComplete) levelsCompletedCount++;

      // The first level of a group never has a prior level; for the others, this checks whether
      // the previous level in the group is open.
      bool hasPrior = levelsInDifficultyCount > 0 ? mode.getOpen(rowDifficulty, levelsInDifficultyCount - 1) : false;

      // set slot
      if (row != null) {
        // The slot index is 4 minus the slots left: 0 for the first level in a row, 3 for the
        // last.
        LevelSelectLevelView slot = row.activateSlot(4 - spaceSlotsLeft);
        if (difficulty == GameModeModel.LevelDifficulty.Secret && slot != null) {
          secretLevels.Add(slot);
        }
        // Alpha is reset because a pooled slot may have been left hidden by an earlier secret
        // reveal.
        slot.gameObject.setAlpha(1.0f);

        spaceSlotsLeft--;
        slot.setLevel(rowDifficulty, levelsInDifficultyCount, i, !isAvailable, !isAvailable && hasPrior, isComplete);

        levelRowMap[i] = row.transform;
      }

      levelsInDifficultyCount++;
    }

    if (!showEndlessFirst && endlessRow != null) {
      spawnGroupHeader(GameModeModel.LevelDifficulty.Endless);
      endlessRow.Activate();
      endlessRow.transform.SetParent(levelParent, false);
      endlessRow.transform.SetAsLastSibling();
    }

    // finish up
    levelDone.text = Formatter.commaSep(levelsCompletedCount);
    levelMax.text = Formatter.commaSep(levelsUnlockedCount);

    // Keeps the purchase button and the bottom spacers after every spawned row.
    iapButton.transform.SetAsLastSibling();

    foreach (var spacer in bottomSpacers) {
      spacer.SetAsLastSibling();
    }

    // if there's an active challenge, use it for scroll purposes
    if (ChallengeModel.Instance.isDailyChallengeActive()) {
      var challenge = ChallengeModel.Instance.getCurrentDailyChallenge();
      if (challenge.challengeMode == currentMode) {
        scrollToLevel(challenge.challengeDisplayLevel);
      }
    }
  }

  public void hide() {
    // Ignores repeat requests while the fade-out runs.
    if (hiding) {
      return;
    }
    MasterAudioModel.playButtonTap();
    if (gameUnlockView.isActiveAndEnabled) {
      gameUnlockView.cancel();
    }
    hiding = true;
    // After the fade, it reactivates the main mode-select screen and deactivates this one, which
    // runs OnDisable and clears hiding.
    StartCoroutine(Anim.fadeOut(gameObject, 0.3f, 0, Anim.Modes.EaseInOut,
      () => {
        GameModeSelectController.instance.gameObject.Activate();
        gameObject.Deactivate();
      }));
  }

  public void playLevel(GameModeModel.LevelDifficulty diff, int level) {
    MasterAudioModel.playButtonTap();
    AppModel.ActiveMode = currentMode;
    AppModel.ActiveDifficulty = diff;
    AppModel.ActiveLevel = level;
    AppModel.ActiveDisplayLevel = GameModeModel.Instance.getDisplayLevel(AppModel.ActiveMode, diff, level);
    TransitionView.LoadScene(AppModel.GameSceneForMode(currentMode), true, null);
  }

  public void scrollToStart(bool playButtonTap) {
    if (playButtonTap) {
      MasterAudioModel.playButtonTap();
    }
    // Places the list at half the viewport height, the same offset scrollToEnd uses.
    float targetPos = ((RectTransform)levelParent.parent).rect.height * 0.5f;
    levelParent.localPosition = Vector3.up * targetPos;
  }

  public void scrollToEnd() {
    float targetPos = ((RectTransform)levelParent.parent).rect.height * 0.5f;
    levelParent.localPosition = Vector3.up * targetPos;
  }

  /// <summary>
  /// Walks down from the requested difficulty to the nearest index that has a header, clamping
  /// out-of-range values to the last index and stopping at 0. The header's y becomes a list offset
  /// that brings it near the top, capped by bottom so the list does not scroll past its end. For
  /// example, with a 1000-high viewport, header y of -800, buffer of -50 and a 3000-high list: top
  /// = 500 + 800 - 50 = 1250, bottom = 3000 - 500 - 50 = 2450, so the result is 1250.
  /// </summary>
  float getHeaderPosition(GameModeModel.LevelDifficulty diff) {
    int which = (int)diff;

    for (int i = 0; i < activeHeaders.Length; i++) {
      if (which >= activeHeaders.Length) {
        which = activeHeaders.Length - 1;
      }
      if (activeHeaders[which] == null) {
        which--;
      }
      else {
        break;
      }
      if (which <= 0) {
        break;
      }
    }

    float pos = 0f;
    if (activeHeaders[which] != null) {
      pos = activeHeaders[which].transform.localPosition.y;
    }
    float windowHeight = ((RectTransform)levelParent.parent).rect.height * 0.5f;
    float top = windowHeight - pos + scrollToBuffer;
    float scrollRange = ((RectTransform)levelParent).rect.height;
    float bottom = scrollRange - windowHeight + scrollToBuffer;

    return Mathf.Min(top, bottom);
  }

  /// <summary>
  /// Uses the same conversion as getHeaderPosition, but from the level's row; a level missing from
  /// levelRowMap uses y 0.
  /// </summary>
  float getLevelPosition(int level) {
    float pos = 0f;
    if (levelRowMap.ContainsKey(level)) {
      pos = levelRowMap[level].localPosition.y;
    }
    float windowHeight = ((RectTransform)levelParent.parent).rect.height * 0.5f;
    float top = windowHeight - pos + scrollToBuffer;
    float scrollRange = ((RectTransform)levelParent).rect.height;
    float bottom = scrollRange - windowHeight + scrollToBuffer;

    // include half the height of the level being scrolled to
    return Mathf.Min(top, bottom) - 64.0f;
  }

  public void scrollToHeader(GameModeModel.LevelDifficulty diff) {
    MasterAudioModel.playButtonTap();

    float targetPos = getHeaderPosition(diff);

    StartCoroutine(Anim.localMove(levelParent, levelParent.localPosition, Vector3.up * targetPos, scrollAnimTime, 0, scrollAnimMode));
  }

  public void scrollToLevel(int level) {
    MasterAudioModel.playButtonTap();
    StartCoroutine(delayedScrollToLevel(level));
  }

  IEnumerator delayedScrollToLevel(int level) {
    // Two frame ends let a rebuild lay out before the row positions are read.
    yield return new WaitForEndOfFrame();
    yield return new WaitForEndOfFrame();

    float targetPos = getLevelPosition(level);

    StartCoroutine(Anim.localMove(levelParent, levelParent.localPosition, Vector3.up * targetPos, scrollAnimTime, 0, scrollAnimMode));
  }

  public void scrollToHeader(int diff) {
    scrollToHeader((GameModeModel.LevelDifficulty)(diff));
  }

  public void tryUnlockLevel(GameModeModel.LevelDifficulty diff, int level) {
    MasterAudioModel.playButtonTap();
    // show unlock panel
    if (AdModel.canShowAds()) {
      gameUnlockView.show(() => {
        TransitionView.ShowRewardVideo("UnlockLevel", () => {
          var mode = ProgressModel.Instance.findMode(currentMode);
          mode.setOpen(diff, level);
          ProgressModel.Instance.requestSave();
          ProgressModel.Instance.save(false);
          AchieveStats.Instance.increment(AchieveStatsKey.UnlockLevelByAd, 1);

          refresh();
        });
      });
    } else {
      // Without ads, it spawns the ad-fail-fill resource under the parent SmartCanvas.
      SmartCanvas smartCanvas = GetComponentInParent<SmartCanvas>();
      Instantiate(Resources.Load("ad-fail-fill"), smartCanvas.transform);
    }
  }

  public void viewIAP() {
    MasterAudioModel.playButtonTap();
    Analytics.track("LevelViewIAP", Analytics.AnalyticsLevel.Minimal);
    iapDialog.show(true);
    StartCoroutine(watchForUnlockAll());
  }

  /// <summary>
  /// Checks ownership at every frame end until the purchase appears, then rebuilds with every level
  /// open; the loop has no other exit.
  /// </summary>
  private IEnumerator watchForUnlockAll() {
    WaitForEndOfFrame frame = new WaitForEndOfFrame();
    while (!unlockAll) {
      unlockAll = Inventory.Instance.checkItemOwned(IAPItem.UnlockLevels.ToString());

      yield return frame;
    }

    refreshDisplay();
  }
}
