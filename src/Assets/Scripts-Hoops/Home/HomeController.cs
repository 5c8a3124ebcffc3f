using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Tether;
using UnityEngine;
using UnityEngine.UI;

public class HomeController : MonoBehaviour,
IAudioPanelDelegate,
IManagedUpdate {
    public static HomeController instance;

    public HomeAudioModel audioModel;
    public AudioPanel audioPanel;

    public float fadeDelayFG = 0.4f;
    public float fadeTime = 0.4f;
    public float fadeTimeBG = 0.3f;
    public float fadeDelay = 0.4f;

    public AlertDialog settingsDialog;
    public AlertDialog debugDialog;
    public AlertDialog creditsDialog;
    public AlertDialog achieveDialog;
    public AlertDialog leaderDialog;
    public AlertDialog iapDialog;
    public AlertDialog cloudSyncDialog;

    public GameObject achievementsButton;
    public GameObject feedbackButton;
    public GameObject challengeButton;
    public GameObject prizeButton;

    private List<SpriteRenderer> registeredSprites;
    private bool registeredThingsShown;

    public GameObject[] debugFeatureParents;
    public GameObject[] productionFeatureParents;
    public GameObject debugConsole;

    public bool showVersionText;
    public Text versionText;

    [Header("Endless prompt dialog")]
    public bool forceEndlessHighlight;
    public int minEndlessScoreToPrompt = 5;
    public int minLevelsToPromptEndless = 5;
    public AlertDialog endlessHighlightDialog;
    public GameObject endlessHighlightButtonDialog;
    public RectTransform endlessActualButton;
    public RectTransform endlessHighlightButton;
    public float promotionalPopupDelay = 1f;

    [Header("New Feature Popup")]
    public bool forceNewFeature;
    public AlertDialog[] newFeatureDialogs;

    [Header("Review Request Popup")]
    public int reviewWinsNeeded = 3;
    public int reviewStarsGranted = 100;
    public AlertDialog reviewDialogAndroid;
    public AlertDialog reviewDialogiOS;

    [Header("Dated Feature Popup")]
    public AlertDialog datedFeatureDialog;

    [Header("Hatching Ball Popup")]
    public AlertDialog hatchDialog;

    public GameObject newModeHighlight;
    public Texture2D saveIcon;

    int inhibitQuit;
    float inputBlockedUntil;

    const string endlessSeenKey = "Endless-Seen";

    void Awake() {
        HomeController.instance = this;

        registeredSprites = new List<SpriteRenderer>();

        PopupManager.Instance.reset();
    }

    void Start() {
        AchievementsModel.Instance.touch();
        ModeRewardsModel.Instance.touch();

        OrientationController.ForcePortrait(true);

        disableDebugFeatures();

        if (AppModel.ActiveEnv == AppModel.Env.Production) {
            DebugConsoleView.kill();
            debugConsole.Deactivate();
            debugConsole = null;
        }

        // Register popups, which we control from now
        registerPopups();

        TransitionView.HideBlocker();
        StartCoroutine(Tether.Anim.delay(0.1f, () => {
            repositionHighlights();
        }));

        audioPanel.init(this, true);

        Analytics.track("HomeLogin");

        // ADS TEST MODE - Admin test environment
        if (SettingsModel.Instance.adTestMode) {
            StartCoroutine(delayedAdModelStart(false));
        }
        else {
            bool newbie = SettingsModel.newbie();
            StartCoroutine(delayedAdModelStart(newbie));

            if (!SettingsModel.Instance.adTestMode) {
                // This must occur after ads model methods above
                // because the first video ad or first interstitial
                // completion may or may not result in a reward video meeting
                // its frequency.
                StartCoroutine(displayPopup());
            }
        }

        AchieveStats.Instance.doSpecialAccounting();

        updateChallengeButton();
        updatePrizeButton();
        updateAchievementButton();
    }

    void updateAchievementButton() {
        GameServicesModel.Instance.setSaveIcon(saveIcon);

        achievementsButton.Activate();

        StartCoroutine(updateAchievements());
    }

    IEnumerator updateAchievements() {
        while (!GameServicesModel.Instance.isSignedIn()) {
            yield return new WaitForSeconds(1);
        }
        yield return new WaitForSeconds(1);

        GameServicesModel.Instance.updateAchievementData();
    }

    void updateChallengeButton() {
        if (challengeButton != null) {
            var animRotate = challengeButton.GetComponent<Tether.AnimAutoBase>();
            if (animRotate != null) {
                animRotate.enabled = ChallengeModel.Instance.isAnyChallengeActive();
            }
        }
    }


    void updatePrizeButton() {
        if (prizeButton != null) {
            var animRotate = prizeButton.GetComponent<Tether.AnimAutoBase>();
            if (animRotate != null) {
                animRotate.enabled = PrizeWheelModel.Instance.canSpinWheel();
            }
        }
    }

    void repositionHighlights() {
        if (endlessActualButton != null && endlessHighlightButton != null) {
            endlessHighlightButton.sizeDelta = endlessActualButton.sizeDelta;
            endlessHighlightButton.position = endlessActualButton.position;
        }
    }

    void registerPopups() {

        registerNewFeaturePopups();

        registerEndlessPopup();

        registerReviewPopup();

        registerDatedFeaturePopup();

        registerAchievementEvaluation();

        registerHatchPopup();
    }

    IEnumerator displayPopup() {
        while(!AdModel.Ready) {
            yield return new WaitForEndOfFrame();
        }

        yield return new WaitForEndOfFrame();
        yield return new WaitForEndOfFrame();

        PopupManager.Instance.show();
    }

    public void clearInputBlock() {
        inputBlockedUntil = 0;
    }

    public void blockInput(float time) {
        inputBlockedUntil = Time.timeSinceLevelLoad + time;
    }

    bool isInputActive() {
        if (Time.timeSinceLevelLoad < inputBlockedUntil) {
            return false;
        }

        return true;
    }

    bool DialogUp(AlertDialog dlg) {
        if (dlg == null) {
            return false;
        }

        if (dlg.gameObject == null) {
            return false;
        }
        return dlg.gameObject.activeSelf;
    }

    bool AudioPanelUp() {
        if (audioPanel == null) {
            return false;
        }

        if (audioPanel.gameObject == null) {
            return false;
        }

        return audioPanel.gameObject.activeSelf;
    }

    void OnEnable() {
        ManagedUpdateController.registerUpdate(this);
    }
    void OnDisable() {
        ManagedUpdateController.unregisterUpdate(this);
    }

    public void ManagedUpdate() {
        if (DialogUp(settingsDialog) ||
            DialogUp(debugDialog) ||
            DialogUp(creditsDialog) ||
            DialogUp(achieveDialog) ||
            DialogUp(leaderDialog) ||
            newFeatureDialogs.Any(x => DialogUp(x)) ||
            DialogUp(iapDialog) ||
            DialogUp(datedFeatureDialog) ||
            AudioPanelUp()
        ) {
            inhibitQuit = 5;

            if (registeredThingsShown) {
                hideTheThings();
            }
        }
        else {
            if (!registeredThingsShown) {
                showTheThings();
            }
        }

        if (inhibitQuit > 0) {
            inhibitQuit--;
            return;
        }

        if (Input.GetKeyDown(KeyCode.Escape)) {
            Debug.Log("APP QUIT HERE");
            Application.Quit();
        }

        updateChallengeButton();
        updatePrizeButton();

        updateConsole();
    }

    void updateConsole() {
        if (debugConsole == null) {
            return;
        }

        if (SettingsModel.Instance.debugConsoleEnabled) {
            debugConsole.Activate();
        }
        else {
            debugConsole.Deactivate();
        }
    }

    void disableDebugFeatures() {
        if (SettingsModel.Instance.enableDebugFeatures(debugFeatureParents, productionFeatureParents)) {
            if (showVersionText && versionText != null) {
                versionText.text = AppModel.BuildVersion.ToString();
            }
        }
    }

    void updateDaysPlayed() {
        int newDay = Extensions.ScalarDay();
        int lastDay = AchieveStats.Instance.getInt(AchieveStatsKey.LastGameDay);
        if (lastDay < newDay) {
            AchieveStats.Instance.setValue(AchieveStatsKey.LastGameDay, newDay);

            if (newDay == lastDay + 1) {
                AchieveStats.Instance.increment(AchieveStatsKey.ConsecGameDays, 1);
            }
            else {
                AchieveStats.Instance.setValue(AchieveStatsKey.ConsecGameDays, 1);
            }
        }
    }

    AlertDialog reviewDialog {
        get {
#if UNITY_IOS
            return reviewDialogiOS;
#else
            return reviewDialogAndroid;
#endif
        }
    }

    void registerDatedFeaturePopup() {
        if (datedFeatureDialog != null) {
            datedFeatureDialog.gameObject.Deactivate();

            if (needDatedFeatureDialog()) {
                PopupManager.Instance.register("dated-feature-dialog", 595, () => showDatedFeatureDialog(), () => hideDatedFeatureDialog());
            }
        }
    }

    bool needDatedFeatureDialog() {
        AdventEvent evt = AdventModel.Instance.currentAdvent;
        if (evt == null) {
            Debug.Log("no dated feature");
            return false;
        }

        string checkpointId = evt.adventId + "-popup-shown";
        if (SettingsModel.checkCheckpoint(checkpointId)) {
            return false;
        }

        if (AdventModel.Instance.getAdventDay() != -1) {
            return true;
        }

        return false;
    }

    void showDatedFeatureDialog() {
        AdventEvent evt = AdventModel.Instance.currentAdvent;
        if (evt == null) {
            return;
        }

        string checkpointId = evt.adventId + "-popup-shown";

        StartCoroutine(Tether.Anim.delay(promotionalPopupDelay, () => {
            SettingsModel.markCheckpoint(checkpointId);

            datedFeatureDialog.gameObject.Activate();
            datedFeatureDialog.show(true);
        }));
    }

    void hideDatedFeatureDialog() {
        if (datedFeatureDialog != null) {
            datedFeatureDialog.gameObject.Deactivate();
        }
    }

    void registerReviewPopup() {
        if (reviewDialog != null) {
            reviewDialog.gameObject.Deactivate();

            if (needReviewDialog()) {
                PopupManager.Instance.register("review-dialog", 605, () => showReviewDialog(), () => hideReviewDialog());
            }
        }
    }

    bool needReviewDialog() {
        if (SettingsModel.checkCheckpoint("review-dialog-shown")) {
            return false;
        }

        if (SettingsModel.newbie()) {
            return false;
        }

        if (AppSession.Instance.getBestWinStreak() < reviewWinsNeeded) {
            return false;
        }

        return true;
    }

    void showReviewDialog() {
        StartCoroutine(Tether.Anim.delay(promotionalPopupDelay, () => {
            SettingsModel.markCheckpoint("review-dialog-shown");

            reviewDialog.gameObject.Activate();
            reviewDialog.show(true);

            Inventory.Instance.earn(Inventory.Currency.Stars, Inventory.Instance.starMultiplier(reviewStarsGranted));
        }));
    }

    void hideReviewDialog() {
        if (reviewDialog != null) {
            reviewDialog.gameObject.Deactivate();
        }
    }

    void registerHatchPopup() {
        if (hatchDialog != null) {
            hatchDialog.gameObject.Deactivate();

            if (needHatchDialog()) {
                PopupManager.Instance.register("hatch-dialog", 650, () => showHatchDialog(), () => hideHatchDialog());
            }
        }
    }

    bool needHatchDialog() {
        // Only show once
        if (SettingsModel.checkCheckpoint("hatch-dialog-shown")) {
            return false;
        }

        return Inventory.Instance.checkItemOwned("ball161");
    }

    void showHatchDialog() {
        StartCoroutine(Tether.Anim.delay(promotionalPopupDelay, () => {
            SettingsModel.markCheckpoint("hatch-dialog-shown");

            hatchDialog.gameObject.Activate();
            hatchDialog.show(true);
        }));
    }

    void hideHatchDialog() {
        if (hatchDialog != null) {
            hatchDialog.gameObject.Deactivate();
        }
    }

    string popupSeenKey(AlertDialog popup) {
        return popup.gameObject.name + "-seen";
    }

    void registerNewFeaturePopups() {
        int priority = 610;
        foreach (var popup in newFeatureDialogs) {
            if (popup == null) {
                continue;
            }

            popup.gameObject.Deactivate();

            // Only show a special popup once per release
            if (needNewFeaturePopup(popup)) {
                PopupManager.Instance.register("update-popup-" + popup.gameObject.name, priority, () => {
                    showFeaturePopup(popup);
                }, () => {
                    hideFeaturePopup(popup);
                });

                priority--;
            }
        }
    }

    bool needNewFeaturePopup(AlertDialog popup) {
        return forceNewFeature ||
            !SettingsModel.checkCheckpointVersion(popupSeenKey(popup), GameModeModel.Settings.GetUpdateNumber());
    }

    void showFeaturePopup(AlertDialog popup) {
        StartCoroutine(Tether.Anim.delay(promotionalPopupDelay, () => {
            SettingsModel.markCheckpointVersion(
                popupSeenKey(popup), GameModeModel.Settings.GetUpdateNumber());

            popup.gameObject.Activate();
            popup.show(true);
            showModeHighlight();
        }));
    }

    void hideFeaturePopup(AlertDialog popup) {
        if (popup != null) {
            popup.gameObject.Deactivate();
        }
    }

    public void showModeHighlight() {
        if (newModeHighlight != null) {
            newModeHighlight.Activate();
        }
    }

    public void hideModeHighlight() {
        if (newModeHighlight != null) {
            newModeHighlight.Deactivate();
        }
    }

    void registerAchievementEvaluation() {
        if (GameServicesModel.Instance.isAvailable() && GameServicesModel.Instance.isSignedIn() ) {
            PopupManager.Instance.register("achievement-eval", 0, () => {
                AchievementsModel.Instance.evalAchievements();
            }, () => {
            });
        }
        else {
            Debug.LogFormat("Not signed in; not registering achievement evaluation");
        }
    }

    IEnumerator delayedAdModelStart(bool newbie) {
        yield return new WaitForSeconds(0.5f);

        updateDaysPlayed();

        yield return new WaitForSeconds(2.0f);

        yield return new WaitUntil(() => AdModel.Ready);
        
        AdModel.adsNewUser = newbie;

        // Continue loading the full session
        if (!newbie) {
            if (AdModel.Instance.loadNewBanner()) {
                AdModel.Instance.loadRewardVideo();
            }
        }
    }

    public void playGame() {
        if (!isInputActive()) {
            Debug.LogFormat("Input Blocked for next: {0}", inputBlockedUntil - Time.timeSinceLevelLoad);
            return;
        }

        MasterAudioModel.playButtonTap();
        Analytics.track("HomePlay");

        AppModel.ActiveMode = AppModel.Mode.ClassicEndless;
        AppModel.ActiveDifficulty = GameModeModel.LevelDifficulty.Easy;
        AppModel.ActiveLevel = 0;
        AppModel.ActiveDisplayLevel = 0;

        TransitionView.LoadScene(AppModel.GameSceneForMode(AppModel.Mode.ClassicEndless));
    }

    public void viewAchievements() {
        if (SettingsModel.Instance.adTestMode) {
            TestAdBanner();
            return;
        }

        if (!isInputActive()) {
            Debug.LogFormat("Input Blocked for next: {0}", inputBlockedUntil - Time.timeSinceLevelLoad);
            return;
        }

        MasterAudioModel.playButtonTap();
        Analytics.track("HomeAchievements", Analytics.AnalyticsLevel.Minimal);

        TransitionView.LoadScene(AppModel.StatsScene);
    }

    public void hideAchievements() {
        MasterAudioModel.playButtonTap();
        achieveDialog.hide(true);
    }

    public void viewLeaders() {
        if (SettingsModel.Instance.adTestMode) {
            TestAdReward();
            return;
        }

        if (!isInputActive()) {
            Debug.LogFormat("Input Blocked for next: {0}", inputBlockedUntil - Time.timeSinceLevelLoad);
            return;
        }

        MasterAudioModel.playButtonTap();
        Analytics.track("HomeLeaders", Analytics.AnalyticsLevel.Minimal);
        leaderDialog.show(true);
    }

    public void hideLeaders() {
        MasterAudioModel.playButtonTap();
        leaderDialog.hide(true);
    }

    public void viewModes() {
        if (!isInputActive()) {
            Debug.LogFormat("Input Blocked for next: {0}", inputBlockedUntil - Time.timeSinceLevelLoad);
            return;
        }

        MasterAudioModel.playButtonTap();
        Analytics.track("HomeViewModes", Analytics.AnalyticsLevel.Minimal);
        TransitionView.LoadScene(AppModel.ModeSelectScene);
    }

    public void viewNewMode() {
        MasterAudioModel.playButtonTap();
        GameModeSelectController.requestJumpTo(GameModeModel.Settings.GetNewMode(), 0);
        Analytics.track("HomeViewNewMode", Analytics.AnalyticsLevel.Minimal);
        TransitionView.LoadScene(AppModel.ModeSelectScene);
    }

    public void viewEndlessModes() {
        if (!isInputActive()) {
            Debug.LogFormat("Input Blocked for next: {0}", inputBlockedUntil - Time.timeSinceLevelLoad);
            return;
        }

        MasterAudioModel.playButtonTap();
        Analytics.track("HomeEndless", Analytics.AnalyticsLevel.Minimal);
        TransitionView.LoadScene(AppModel.EndlessModeSelectScene);
    }

    public void playTestMode() {
        if (!isInputActive()) {
            Debug.LogFormat("Input Blocked for next: {0}", inputBlockedUntil - Time.timeSinceLevelLoad);
            return;
        }

        MasterAudioModel.playButtonTap();
        TransitionView.LoadScene(AppModel.PhysicsTestScene);
    }

    public void viewStore() {
        if (SettingsModel.Instance.adTestMode) {
            TestAdBanner();
            return;
        }

        if (!isInputActive()) {
            Debug.LogFormat("Input Blocked for next: {0}", inputBlockedUntil - Time.timeSinceLevelLoad);
            return;
        }

        MasterAudioModel.playButtonTap();
        Analytics.track("HomeViewStore", Analytics.AnalyticsLevel.Minimal);
        TransitionView.LoadScene(AppModel.StoreScene);
    }

    public void viewIAP() {
        if (!isInputActive()) {
            Debug.LogFormat("Input Blocked for next: {0}", inputBlockedUntil - Time.timeSinceLevelLoad);
            return;
        }

        MasterAudioModel.playButtonTap();
        Analytics.track("HomeViewIAP", Analytics.AnalyticsLevel.Minimal);

        iapDialog.show(true);
    }

    public void audioPanelShown() {
        MasterAudioModel.playButtonTap();
        Analytics.track("HomeSettings", Analytics.AnalyticsLevel.Minimal);

        if (settingsDialog != null && settingsDialog.gameObject.activeInHierarchy) {
            settingsDialog.hide(true);
        }
    }

    public void audioPanelHidden() {
        // Nothing to do right now...
    }

    public void showCredits() {
        if (!isInputActive()) {
            Debug.LogFormat("Input Blocked for next: {0}", inputBlockedUntil - Time.timeSinceLevelLoad);
            return;
        }

        if (creditsDialog != null) {
            Analytics.track("HomeCredits", Analytics.AnalyticsLevel.Minimal);

            MasterAudioModel.playButtonTap();
            creditsDialog.show(true);
        }
    }

    public void hideCredits() {
        if (creditsDialog != null) {
            MasterAudioModel.playButtonTap();
            creditsDialog.hide(true);
        }
    }

    public void sendFeedback() {
        MasterAudioModel.playButtonTap();
        StartCoroutine(Tether.Anim.delay(0.25f, () => {
            feedbackButton.Deactivate();

            Application.OpenURL(AppModel.SupportUrl());
        }));
    }

    public void rateApp() {
        if (SettingsModel.Instance.adTestMode) {
            TestAdInterstitial();
            return;
        }

        if (!isInputActive()) {
            Debug.LogFormat("Input Blocked for next: {0}", inputBlockedUntil - Time.timeSinceLevelLoad);
            return;
        }

        MasterAudioModel.playButtonTap();
        Analytics.track("HomeViewRatings", Analytics.AnalyticsLevel.Minimal);

        string url = AppModel.AppTrackingLink();
        Application.OpenURL(url);

        AchieveStats.Instance.setDirect("reviewPrompt", true);
    }

    public void viewSocial() {
        if (!isInputActive()) {
            Debug.LogFormat("Input Blocked for next: {0}", inputBlockedUntil - Time.timeSinceLevelLoad);
            return;
        }

        MasterAudioModel.playButtonTap();
        Analytics.track("HomeViewSocial", Analytics.AnalyticsLevel.Minimal);

        StartCoroutine(openInstagramPage());

        AchieveStats.Instance.setDirect("visitSocial", true);
    }

    public void viewMerch() {
        if (!isInputActive()) {
            Debug.LogFormat("Input Blocked for next: {0}", inputBlockedUntil - Time.timeSinceLevelLoad);
            return;
        }
        
        MasterAudioModel.playButtonTap();
        Analytics.track("HomeViewMerch", Analytics.AnalyticsLevel.Minimal);

        Application.OpenURL(AppModel.MerchUrl());

        Debug.Log("viewMerch");

        AchieveStats.Instance.setDirect("visitMerch", true);
    }

    bool didLeaveApp;

    IEnumerator openFacebookPage() {
        didLeaveApp = false;

        Application.OpenURL(AppModel.FacebookNativeUrl());

        yield return new WaitForSeconds(1);

        if (!didLeaveApp) {
            Application.OpenURL(AppModel.FacebookHttpUrl());
        }
    }

    IEnumerator openInstagramPage() {
        Application.OpenURL(AppModel.InstagramUrl());
        yield return null;
    }

    void OnApplicationPause() {
        didLeaveApp = true;
    }

    void registerEndlessPopup() {
        endlessHighlightDialog.gameObject.Deactivate();
        endlessHighlightButtonDialog.Deactivate();

        if (needEndlessPopup()) {
            PopupManager.Instance.register("endless-highlight", 600, () => showEndlessPopup(), () => hideEndlessPopup());
        }
    }

    bool needEndlessPopup() {
        if (forceEndlessHighlight) {
            return true;
        }

        if (!SettingsModel.checkCheckpoint(endlessSeenKey)) {
            // Not played classic, so don't show it
            if (ProgressModel.Instance.countScoresNotClassic() > minEndlessScoreToPrompt) {
                SettingsModel.markCheckpoint(endlessSeenKey);
                return false;
            }

            int topScore = Mathf.RoundToInt(ProgressModel.Instance.getTopScore(AppModel.Mode.ClassicEndless));
            int completedProgress = ProgressModel.Instance.countDoneAll();
            if (completedProgress + topScore >= minLevelsToPromptEndless) {
                return true;
            }
        }

        return false;
    }

    void showEndlessPopup() {
        StartCoroutine(Tether.Anim.delay(promotionalPopupDelay, () => {
            SettingsModel.markCheckpoint(endlessSeenKey);

            endlessHighlightDialog.gameObject.Activate();
            endlessHighlightDialog.show(true);
        }));
    }

    void hideEndlessPopup() {
        endlessHighlightDialog.hide(false);
        endlessHighlightButtonDialog.Deactivate();
    }

    public void closeEndlessHighlightStage1() {
        endlessHighlightDialog.hide(true);
        endlessHighlightButtonDialog.Activate();
    }

    public void closeEndlessHighlightStage2() {
        StartCoroutine(Tether.Anim.fadeOut(endlessHighlightButtonDialog, 0.4f, 0, Tether.Anim.Modes.EaseInOut, () => {
            endlessHighlightButtonDialog.Deactivate();
        }));
    }

    void hideTheThings() {
        registeredThingsShown = false;

        for (int i = 0; i < registeredSprites.Count; i++) {
            registeredSprites[i].color = Colors.alpha(registeredSprites[i].color, 0);
        }
    }

    void showTheThings() {
        registeredThingsShown = true;

        for (int i = 0; i < registeredSprites.Count; i++) {
            registeredSprites[i].color = Colors.alpha(registeredSprites[i].color, 1);
        }
    }

    public void registerSprite(SpriteRenderer sprite) {
        if (!registeredSprites.Contains(sprite)) {
            registeredSprites.Add(sprite);
        }
    }

    // TESTING ONLY -------------->
    // TESTING ONLY -------------->
    public void TestAdBanner() {
        Debug.LogFormat("DEBUG-TESTING - refresh ad banner");

        AdModel.adsPaid = false;
        AdModel.Instance.loadNewBanner(true);
    }

    public void TestAdReward() {
        AdModel.adsPaid = false;
        Debug.LogFormat("DEBUG-TESTING - rewarded ad");

        string placementName = "Home Test";

        AdModel.Instance.showRewardVideo(placementName,
            (string currencyString, float amount) => {
                Debug.LogFormat("Showed reward video with network reward: {0} {1} - giving {2} reward now.", amount, currencyString, placementName);
            },
            () => {
                Debug.LogFormat("Showed reward video canceled or failed");

                AdModel.Instance.loadRewardVideo();
            }
        );
    }

    public void TestAdInterstitial() {
        Debug.LogFormat("DEBUG-TESTING - interstitial video ad");

        AdModel.adsPaid = false;
        AdModel.Instance.showVideo("Home Test", (bool success) => {
            Debug.LogFormat("Super success test {0}", success);
            AdModel.Instance.loadVideo();
        });
    }



    public void viewChallenge() {
        if (!isInputActive()) {
            Debug.LogFormat("Input Blocked for next: {0}", inputBlockedUntil - Time.timeSinceLevelLoad);
            return;
        }

        MasterAudioModel.playButtonTap();
        Analytics.track("HomeViewChallenge", Analytics.AnalyticsLevel.Minimal);
        TransitionView.LoadScene(AppModel.ChallengeScene);
    }


    public void viewPrizeWheel() {
        if (!isInputActive()) {
            Debug.LogFormat("Input Blocked for next: {0}", inputBlockedUntil - Time.timeSinceLevelLoad);
            return;
        }

        MasterAudioModel.playButtonTap();
        Analytics.track("HomeViewPrizeWheel", Analytics.AnalyticsLevel.Minimal);
        TransitionView.LoadScene(AppModel.PrizeWheelScene);
    }
}
