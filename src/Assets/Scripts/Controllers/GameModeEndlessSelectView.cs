using UnityEngine;
using UnityEngine.UI;
using Tether;

// An endless mode's row: its name and its best score, shown again when the progress changes.
public class GameModeEndlessSelectView : MonoBehaviour {
  public AppModel.Mode mode;
  public Text title;
  public Text bestScore;

  void OnEnable() {
    show(false, 0f);
  }

  public void show(bool animated, float delay) {
    title.text = AppModel.ModeName(mode);
    bestScore.text = Formatter.commaSep(Mathf.RoundToInt(ProgressModel.Instance.getTopScore(mode)));
    if (animated) {
      StartCoroutine(Anim.fadeIn(gameObject, 0.3f, delay, Anim.Modes.EaseInOut));
    }
  }
}
