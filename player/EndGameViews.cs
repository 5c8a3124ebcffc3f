// The game scene's end-of-game views, as the game canvas holds them: the continue offer, the summary
// (level and endless parts, replay, next, home, the reward-video buttons), the level's outro and its
// dialog, the achievement-earned banner and the mode-reward panel; and the HUD timer's audio.
using Tether;
using UnityEngine;
using UnityEngine.UI;

public static partial class Scenes
{
	/// <summary>
	/// Fills the views of game under ui; game.timerView must already be set, since its audio model
	/// is attached beneath it first.
	/// </summary>
	static void BuildEndGame(Transform ui, GameControllerColorSwitch game)
	{
		game.timerView.audioModel = SceneKit.Add<TimerAudioModel>(SceneKit.Make("Timer Audio", game.timerView.transform), a =>
		{
			a.timeWarnMinutes = Sound(a, "warn-minutes"); a.timeWarnMinute1 = Sound(a, "warn-minute");
			a.timeWarn30s = Sound(a, "warn-30s"); a.timeWarn10s = Sound(a, "warn-10s");
		});

		// Each view below is made, configured in its callback and assigned to the matching field
		// of game; the buttons made inside a callback capture that same view.
		game.continueView = SceneKit.Add<GameContinueViewColorSwitch>(SceneKit.Make("Continue", ui, false), c =>
		{
			c.countdownTime = 5f;
			c.radialFill = SceneKit.Image("Countdown Fill", c.transform);
			c.countdownText = SceneKit.Label("Countdown", c.transform);
			c.instantCostText = SceneKit.Label("ContinueCost", c.transform);
			// Video continue, instant continue and cancel each call their own method on this view.
			SceneKit.Button("ContinueVideo", c.transform, () => c.continueGame());
			SceneKit.Button("ContinueStars", c.transform, () => c.instantContinueGame());
			SceneKit.Button("NoThanks", c.transform, () => c.cancel());
		});

		game.summaryView = SceneKit.Add<GameSummaryViewColorSwitch>(SceneKit.Make("Summary", ui, false), s =>
		{
			var t = s.transform;
			s.audioModel = SceneKit.Add<SummaryAudioModel>(SceneKit.Make("Summary Audio", t), a =>
			{
				a.scoreRow = Sound(a, "score-row"); a.bonusRow = Sound(a, "bonus-row"); a.separatorRow = Sound(a, "separator-row");
				a.finalScoreRow = Sound(a, "final-score-row"); a.highScoreRow = Sound(a, "high-score-row"); a.highScoreRowNewHigh = Sound(a, "new-high-score");
			});
			// The background gets a CanvasGroup of its own, apart from the level and endless
			// parts.
			s.background = SceneKit.Make("Background", t);
			s.background.AddComponent<CanvasGroup>();
			s.modeParent = SceneKit.Make("Level", t);
			var m = s.modeParent.transform;
			s.modeNameBanner = SceneKit.Image("Banner", m);
			s.didWinLabel = SceneKit.Label("Result", m);
			s.levelLabel = SceneKit.Label("LevelNumber", m);
			s.modeLabel = SceneKit.Label("ModeName", m);
			// Result colors for a win, a loss and a skip.
			s.colorWin = Colors.switchBlue(); s.colorLose = Colors.switchPink(); s.colorSkip = Colors.switchPurple();
			s.retryBtn = SceneKit.Button("Retry", m, () => s.restartGame()).gameObject;
			s.nextBtn = SceneKit.Button("NextLevel", m, () => s.newGame()).gameObject;
			s.skipBtn = SceneKit.Button("SkipLevel", m, () => s.watchSkipVideo()).gameObject;
			// The skip and reward buttons each get an AnimAutoScale, kept in skipScaler and
			// rewardScaler.
			s.skipScaler = s.skipBtn.AddComponent<AnimAutoScale>();
			s.endlessParent = SceneKit.Make("Endless", t);
			var e = s.endlessParent.transform;
			s.scoreLabel = SceneKit.Label("Score", e);
			s.highScoreLabel = SceneKit.Label("Best", e);
			// Replay in the endless part and Retry in the level part both call restartGame.
			SceneKit.Button("Replay", e, () => s.restartGame());
			s.starLabel = SceneKit.Label("StarTotal", t);
			s.rewardBtn = SceneKit.Button("EarnStars", t, () => s.watchRewardVideo()).gameObject;
			s.rewardScaler = s.rewardBtn.AddComponent<AnimAutoScale>();
			// The flying star is a template image, switched off as soon as it is made.
			s.starSpriteBase = SceneKit.Image("FlyingStar", t).gameObject;
			s.starSpriteBase.SetActive(false);
			SceneKit.Button("Home", t, () => s.exitGame(false));
		});

		// The outro object itself is made without false, while its display part below is made with
		// it and carries the CanvasGroup.
		game.outroView = SceneKit.Add<GameModeOutroView>(SceneKit.Make("Outro", ui), o =>
		{
			o.displayParent = SceneKit.Make("Display", o.transform, false);
			o.displayParent.AddComponent<CanvasGroup>();
			var d = o.displayParent.transform;
			o.doneLabel = SceneKit.Label("LevelDone", d, "LEVEL COMPLETE").gameObject;
			o.nextLabel = SceneKit.Label("NextPage", d, "NEXT").gameObject;
			o.lastLabel = SceneKit.Label("LastPage", d, "ALL DONE").gameObject;
			o.animStar = SceneKit.Image("OutroStar", d).transform;
			// The animated star starts inactive, as the summary's flying star does.
			o.animStar.gameObject.SetActive(false);
			o.coverParent = SceneKit.Make("Cover", d).transform;
		});

		game.outroDialog = SceneKit.Add<GameModeOutroDialog>(SceneKit.Make("OutroDialog", ui, false), o =>
		{
			o.gameObject.AddComponent<CanvasGroup>();
			o.dialogTransform = o.transform;
			o.goalSummary = SceneKit.Label("Goal", o.transform);
			o.balanceParent = SceneKit.Make("Balance", o.transform).transform;
			o.starBalance = SceneKit.Label("StarBalance", o.balanceParent);
			o.animStar = SceneKit.Image("DialogStar", o.transform).transform;
			// The trail renderer sits on the dialog's animated star, so it follows that star.
			o.starTrail = o.animStar.gameObject.AddComponent<TrailRenderer>();
			SceneKit.Button("CloseOutro", o.transform, () => o.hide(true));
		});

		game.achievementView = SceneKit.Add<AchievementEarnedView>(SceneKit.Make("AchievementEarned", ui, false), a =>
		{
			a.icon = SceneKit.Image("AchievementIcon", a.transform);
			a.title = SceneKit.Label("AchievementTitle", a.transform);
			a.body = SceneKit.Label("AchievementBody", a.transform);
		});

		// The mode-reward panel is built by BuildModeRewards under the same ui.
		game.modeRewards = BuildModeRewards(ui);
	}
}
