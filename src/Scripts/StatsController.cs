/*
 * Fills a statistics screen once, in Start, after asking game services to sign in when they are
 * available and not signed in. Meters show achievements, completed levels and owned balls, and
 * text entries show totals from the stats and progress models. When game services are unavailable,
 * the achievements meter's parent is hidden. The level and ball meters are then scaled by 1.2 and
 * the container grows to match. Values are not refreshed after Start.
 */
using Tether;
using System.Linq;
using UnityEngine;
using UnityEngine.SocialPlatforms;
using UnityEngine.UI;

public class StatsController : MonoBehaviour {
  public StatsWheelView challengesView;
  public StatsWheelView ballsView;
  public RectTransform wheelsParent;
  public StatsEntryView challengesPlayed;
  public StatsEntryView totalStarsEarned;
  public StatsEntryView totalStarsSpent;
  public StatsEntryView totalPlayTime;
  public StatsEntryView totalPointScore;
  public StatsWheelView achievementsView;
  public AlertDialog fakeAchievementsPanel;
  public AlertDialog notSignedIn;
  public Text notSignedInText;

  void Start() {
    // The sign-in attempt is not awaited; updateViews runs immediately after it.
    if (GameServicesModel.Instance.isAvailable() && !GameServicesModel.Instance.isSignedIn()) {
      GameServicesModel.Instance.trySignIn();
    }
    updateViews();
  }


  private void Update() {
	}


  void updateViews() {

    setupAchievementsView();

    setupChallengesView();

    setupBallsView();

    setupTriviaViews();

    setupWheelParent();
	}


  /// <summary>
  /// Used both as the meter scale and as the factor on the container height: 208 * 1.2 = 249.6 when
  /// achievements are hidden.
  /// </summary>
  float getMeterScale() {
    if (GameServicesModel.Instance.isAvailable()) {
      return 1.0f;
    }
    return 1.2f;
	}


  void setupWheelParent() {
    Vector2 size = wheelsParent.sizeDelta;
    size.y = 208 * getMeterScale();
    wheelsParent.sizeDelta = size;
  }


  void setupChallengesView() {
    int numCompleted = Tether.ProgressModel.Instance.countDoneAll();
    int numAllLevels = Tether.ProgressModel.Instance.countLevelsAll();
    challengesView.show("LEVELS", numCompleted, numAllLevels);
    // scale the thing if there are no achievements shown
    float s = getMeterScale();
    challengesView.transform.localScale = new Vector3(s, s, 1);
  }


  void setupBallsView() {
    int numBallsOwned = CustomBallModel.Instance.getNumBalls();
    int numAllBalls = CustomBallModel.Instance.getNumBalls(false);
    ballsView.show("BALLS", numBallsOwned, numAllBalls);
    // scale the thing if there are no achievements shown
    float s = getMeterScale();
    ballsView.transform.localScale = new Vector3(s, s, 1);
  }


  /// <summary>
  /// Each entry is skipped when it is not assigned.
  /// </summary>
  void setupTriviaViews() {
    if (challengesPlayed != null) {
      challengesPlayed.show("LEVELS PLAYED", Formatter.commaSep(AchieveStats.Instance.getGamesPlayed()));
    }
    if (totalStarsEarned != null) {
      totalStarsEarned.show("STARS EARNED", Formatter.commaSep(AchieveStats.Instance.getStarsEarned()));
    }
    if (totalStarsSpent!= null) {
      totalStarsSpent.show("STARS SPENT", Formatter.commaSep(AchieveStats.Instance.getStarsSpent()));
    }
    // Only the largest whole unit is shown, truncated. 7300 s gives 121 minutes and then "2
    // hours", 90 s gives "1 minute", and 45 s gives "45 seconds".
    if (totalPlayTime != null) {
      string timeFormatted = "---";
      int rawTime = (int)AchieveStats.Instance.getTimePlayed();
      if (rawTime >= 60) {
        int minutes = rawTime/60;
        if (minutes >= 60) {
          int hours = minutes/60;
          if (hours == 1) {
            timeFormatted = "1 hour";
          }
          else {
            timeFormatted = Formatter.commaSep(hours) + " hours";
          }
        }
        else if (minutes == 1) {
          timeFormatted = "1 minute";
        }
        else {
          timeFormatted = Formatter.commaSep(minutes) + " minutes";
        }
      }
      else {
        timeFormatted = Formatter.commaSep(rawTime) + " seconds";
      }
      totalPlayTime.show("PLAY TIME", timeFormatted);
    }
    if (totalPointScore != null) {
      totalPointScore.show("ENDLESS POINTS", Formatter.commaSep(ProgressModel.Instance.countScoreEndlessAll(false)));
    }
  }


  public void exit() {
    MasterAudioModel.playButtonTap();
    TransitionView.LoadScene(AppModel.HomeScene);
  }


  void OnApplicationPause(bool status) {
    if (status) {
      Debug.Log("StatsController.OnApplicationPause paused");
	  } else {
      Debug.Log("StatsController.OnApplicationPause paused");
	  }
	}


  void setupAchievementsView() {
    if (GameServicesModel.Instance.isAvailable()) {
      achievementsView.transform.parent.gameObject.Activate();
    }
    else {
      achievementsView.transform.parent.gameObject.Deactivate();
      return;
    }

    Debug.Log("StatsController.setupAchievementsView()");
    var allAchievements = AchievementsModel.Instance.getAll();
    var allDone = allAchievements.Where(a => AchieveProgress.Instance.isComplete(a.id));
    int numDone = allDone.Count();
    int numTotal = allAchievements.Count();
    // With no achievements defined, the meter shows 0 of 100 instead of 0 of 0.
    if (numTotal == 0) {
      achievementsView.show("ACHIEVEMENTS", 0, 100);
    }
    else {
      achievementsView.show("ACHIEVEMENTS", numDone, numTotal);
    }
  }

  public void showNotSignedIn() {
    string msg = "You need to be signed in to Google Play Games to see your achievements. (Last attempt: {0})";
    notSignedInText.text = string.Format(msg, GameServicesModel.Instance.getLastAuthenticateResult());
    notSignedIn.show();
  }

  /// <summary>
  /// Sign-in is checked at tap time. Otherwise the dialog shows the last authentication result.
  /// </summary>
  public void showAchievements() {
    MasterAudioModel.playButtonTap();
    if (GameServicesModel.Instance.isSignedIn()) {
      Social.ShowAchievementsUI();
    }
    else {
      showNotSignedIn();
    }
  }
}
