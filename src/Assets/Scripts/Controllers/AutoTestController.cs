/*
 * Runs an unattended pass over every level of one game mode and reports which levels logged
 * errors. A single persistent instance listens to Unity's log callback. When the autoTest setting
 * is on, enterMode starts a coroutine that plays each Easy, Medium, Hard and Secret level in turn,
 * with an indicator shown between them. Errors are tagged with the level current at the time they
 * are logged, grouped into an on-screen report, and the home scene loads once that report is gone.
 */
using System.Collections.Generic;
using System;
using System.Linq;
using System.Collections;

using Tether;

using UnityEngine;
using UnityEngine.UI;

public class TestEventEntry {
	public LogType severity;
	public string message;
	public string stackTrace;
	public AppModel.Mode modeId;
	public GameModeModel.LevelDifficulty difficulty;
	public int level;

	public TestEventEntry(LogType logType, string logMessage, string logStack, AppModel.Mode currentMode, GameModeModel.LevelDifficulty currentDifficulty, int currentLevel) {
		severity = logType;
		message = logMessage;
		stackTrace = logStack;
		modeId = currentMode;
		difficulty = currentDifficulty;
		level = currentLevel;
	}

	public string groupKey() {
		// Levels are stored zero-based, so Easy level index 2 becomes "Easy-3".
		return string.Format ("{0}-{1}", difficulty, level+1); //just make it human readable...
	}

}

public class AutoTestController : MonoBehaviour {
	//singleton setup
	public static AutoTestController Instance { get; private set; }

	private List<TestEventEntry> testResults;
	private AppModel.Mode currentMode;
	private GameModeModel.LevelDifficulty currentDifficulty;
	private int currentLevel;
	private GameObject testIndicator;

	//how long do we wait before the indicator shows after a level completes?
	private const float PRE_INDICATOR_TIME = 0.5f;
	//how long do we wait after the indicator has shown before proceeding to the next?
	private const float POST_INDICATOR_TIME = 4.5f;

	public AutoTestController() {
	}
	//get this all set up
	void Awake() {
		if (Instance == null) {
			init();
			Instance = this;
		} else {
			// Only this component is destroyed, not its GameObject; because init never ran for the
			// duplicate, it never added a log handler.
			Destroy (this);
		}
	}

	void Start() {
	}

	private void init() {
		//populate listeners, etc ...
		DontDestroyOnLoad(this.gameObject);
		Application.logMessageReceived += HandleLog;
	}


	void OnDestroy() {
		Application.logMessageReceived -= HandleLog;

		if (Instance == this) {
			Instance = null;
		}
	}

	public void enterMode(AppModel.Mode modeId) {
		if (SettingsModel.Instance.autoTest == false) {
			return;
		}
		Debug.LogFormat ("Auto Test {0} Mode", modeId.ToString ());
		StartCoroutine (executeAutoTest(modeId));
	}

	private void showTestIndicator() {
		if (testIndicator == null) {
			var canvas = GameObject.Find ("Smart Canvas");
			// Creates the indicator only when none exists, and a destroyed one compares equal to
			// null, so repeated calls do not stack copies; the parent is found by the name Smart
			// Canvas.
			testIndicator = Instantiate (Resources.Load ("autotest-indicator"), canvas.transform) as GameObject;
		}
	}

	private void showTestReport() {
		if (testIndicator == null) {
			var canvas = GameObject.Find ("Smart Canvas");
			// Shares the testIndicator field with the indicator, which is why produceDeviceReport
			// hides the indicator before calling this.
			testIndicator = Instantiate (Resources.Load ("autotest-report"), canvas.transform) as GameObject;
		}
	}

	private void hideTestIndicator() {
		if (testIndicator != null) {
			Destroy (testIndicator);
			testIndicator = null;
		}
	}

	private IEnumerator executeAutoTest(AppModel.Mode modeId) {
		yield return new WaitForSeconds (PRE_INDICATOR_TIME);

		//flag so application knows we're testing
		Application.runInBackground = true;

		//set up result list; will store messages from here on
		testResults = new List<TestEventEntry> ();

		//start with the specified mode
		currentMode = modeId;

		//in the future might do a mode order ... maybe not?
		GameModeSettings.ModeRules rules = GameModeModel.Settings.getRules (modeId);

		//EASY
		for (var i = 0; i < rules.easyLevels; i++) {
			testLevel (GameModeModel.LevelDifficulty.Easy, i);
			// Each level gets about 5 seconds of scaled time (0.5 + 4.5) before the next one
			// starts, so 10 easy levels take about 50 seconds.
			yield return new WaitForSeconds (PRE_INDICATOR_TIME);
			showTestIndicator ();
			yield return new WaitForSeconds (POST_INDICATOR_TIME);
		}

		//MEDIUM
		for (var i = 0; i < rules.mediumLevels; i++) {
			testLevel (GameModeModel.LevelDifficulty.Medium, i);
			yield return new WaitForSeconds (PRE_INDICATOR_TIME);
			showTestIndicator ();
			yield return new WaitForSeconds (POST_INDICATOR_TIME);
		}

		//HARD
		for (var i = 0; i < rules.hardLevels; i++) {
			testLevel (GameModeModel.LevelDifficulty.Hard, i);
			yield return new WaitForSeconds (PRE_INDICATOR_TIME);
			showTestIndicator ();
			yield return new WaitForSeconds (POST_INDICATOR_TIME);
		}

		//SECRET
		for (var i = 0; i < rules.secretLevels; i++) {
			testLevel (GameModeModel.LevelDifficulty.Secret, i);
			yield return new WaitForSeconds (PRE_INDICATOR_TIME);
			showTestIndicator ();
			yield return new WaitForSeconds (POST_INDICATOR_TIME);
		}

		//end test
		Application.runInBackground = false;
		produceDeviceReport ();
	}

	private void recordEvent(LogType logType, string logMessage, string logStack, AppModel.Mode currentMode, GameModeModel.LevelDifficulty currentDifficulty, int currentLevel) {
		// Logs that arrive before a run starts are dropped, because the list is created only
		// inside executeAutoTest.
		if (testResults == null) {
			return;
		}

		TestEventEntry tee = new TestEventEntry (logType, logMessage, logStack, currentMode, currentDifficulty, currentLevel);
		testResults.Add (tee);
	} 

	private void testLevel(GameModeModel.LevelDifficulty diff, int level) {
		Debug.LogFormat ("Auto Test {0} {1}", diff.ToString (), level + 1);
		currentDifficulty = diff;
		currentLevel = level;
		GameModeLevelSelectController.instance.playLevel (diff, level);
	}

	private void HandleLog(string logString, string stackTrace, LogType logType) {
		// Warnings, plain logs and asserts are ignored. An error logged during a level's waiting
		// time still counts toward the level set by the latest testLevel call.
		if (logType == LogType.Exception || logType == LogType.Error) {
			recordEvent(logType, logString, stackTrace, currentMode, currentDifficulty, currentLevel);
		}
	}

	private void produceDeviceReport() {
		hideTestIndicator (); //does nothing if already destroyed 

		// Groups by difficulty and level in order of first appearance; with no entries the success
		// text stays.
		var groupedFailures = testResults.GroupBy(tee => tee.groupKey()).ToArray();
		string reportText = "No problems were encountered in this mode.";
		if (groupedFailures.Count() > 0) {
			reportText = "The following " + currentMode.ToString () + " levels had problems:\n";
			foreach (var gr in groupedFailures) {
				Dictionary<LogType, int> typeCounts = new Dictionary<LogType, int> ();
				reportText += "\t" + gr.Key + "\n";

				//count per type
				foreach (var failureEntry in gr) {
					// Tallies each severity per group, so two errors and one exception under
					// Hard-4 print as "2 Error(s)" and "1 Exception(s)".
					if (typeCounts.ContainsKey (failureEntry.severity) == false) {
						typeCounts [failureEntry.severity] = 0;
					} 
					typeCounts [failureEntry.severity]++;
				}

				foreach (var countPair in typeCounts) {
					reportText += string.Format("\t\t{0} {1}(s)\n", countPair.Value, countPair.Key);
				}
			}
		}

		showTestReport ();
		var myText = testIndicator.GetComponentInChildren<Text> ();
		if (myText != null) {
			myText.text = reportText;
		}

		StartCoroutine (returnToMainWhenDone ());
	}

	private IEnumerator returnToMainWhenDone() {
		// Waits until the report object is destroyed, which Unity's overloaded equality treats as
		// null, then loads the home scene.
		yield return new WaitUntil (() => testIndicator == null);
		TransitionView.LoadScene (AppModel.HomeScene, true);
	}
}
