/*
 * Runs a mode-select screen. On Start it hides the transition blocker, offsets the mode list and
 * toggles the debug-only objects, then polls Escape through the managed update loop to return
 * home. Mode buttons reset the shared AppModel selection to Easy, level 0, and load that mode's
 * game scene, through either the instance method or the static playMode. The reset actions delete
 * stored progress, achievements or both, close the dialog and redraw each child mode view.
 */
using UnityEngine;
using UnityEngine.UI;
using Tether;

public class GameModeEndlessSelectController : MonoBehaviour, IManagedUpdate {
  /// <summary>
  /// Set in Awake so other scripts can reach the live screen; whichever instance wakes last
  /// overwrites it.
  /// </summary>
  public static GameModeEndlessSelectController instance;

  void Awake() {
    instance = this;
  }

  void Start () {
    TransitionView.HideBlocker();
    prepareView();
  }

  void OnEnable() {
    ManagedUpdateController.registerUpdate(this);
  }

  void OnDisable() {
    ManagedUpdateController.unregisterUpdate(this);
  }

  public void ManagedUpdate() {
    if (Input.GetKeyDown(KeyCode.Escape)) {
      exit();
    }
  }

  public AlertDialog deleteDialog;
  public Transform gameModeParent;
  public float modeRowHeight = 200;
  public Transform[] endSpacers;

  public GameObject[] debugFeatureParents;

  void prepareView() {
    // Offsets the list by one and a half rows: with the default row height of 200, the parent sits
    // at y = 300.
    float offsetY = 1.5f * modeRowHeight;

    gameModeParent.localPosition = new Vector3(0, offsetY, 0);

    SettingsModel.Instance.enableDebugFeatures(debugFeatureParents, null);
  }

  public void requestMode(AppModel.Mode modeID) {
    MasterAudioModel.playButtonTap();
    AppModel.ActiveMode = modeID;
    AppModel.ActiveDifficulty = GameModeModel.LevelDifficulty.Easy;
    AppModel.ActiveLevel = 0;
    AppModel.ActiveDisplayLevel = 0;
    TransitionView.LoadScene(AppModel.GameSceneForMode(modeID), true, null);
  }

  public static void playMode(AppModel.Mode modeID) {
    MasterAudioModel.playButtonTap();
    AppModel.ActiveMode = modeID;
    AppModel.ActiveDifficulty = GameModeModel.LevelDifficulty.Easy;
    AppModel.ActiveLevel = 0;
    AppModel.ActiveDisplayLevel = 0;
    TransitionView.LoadScene(AppModel.GameSceneForMode(modeID), true, null);
  }

  public void exit() {
    MasterAudioModel.playButtonTap();
    TransitionView.LoadScene(AppModel.HomeScene, true, null);
  }

  public void requestResetProgress() {
    deleteDialog.gameObject.Activate();
    deleteDialog.show(true);
  }

  public void confirmResetProgress() {
    ProgressModel.Instance.deleteAllData();
    deleteDialog.hide(true);
    updateViews();
  }

  public void confirmResetAchievements() {
    AchieveStats.Instance.deleteAllData();
    deleteDialog.hide(true);
    updateViews();
  }

  public void confirmResetAll() {
    ProgressModel.Instance.deleteAllData();
    AchieveStats.Instance.deleteAllData();
    deleteDialog.hide(true);
    updateViews();
  }

  /// <summary>
  /// Re-shows every GameModeEndlessSelectView under the mode list so it reflects the data just
  /// deleted.
  /// </summary>
  private void updateViews() {
    var modeViews = gameModeParent.GetComponentsInChildren<GameModeEndlessSelectView>();
    foreach (var view in modeViews) {
      view.show(false, 0f);
    }
  }
}
