/*
 * Central ad controller, created lazily as a singleton. It decides when interstitial and rewarded
 * videos may run and passes show requests to MoPub-backed banner and video controls. Cadence state
 * is static: trackGameStart counts games, and shouldShowVideo and canShowRewardedVideo compare
 * those counts and the time since the last ad. adShown and adRewarded reset counters; adShown,
 * adRewarded, adHidden and adFailed run and clear the one-shot callbacks stored by showVideo and
 * showRewardVideo. Ads are suppressed while the NoAds item is owned or adsNewUser is set.
 */
using System;
using UnityEngine;

namespace Tether {
  public class AdModel {
    private static AdModel _instance;

    /// <summary>
    /// Games needed before an interstitial. setGamesUntilInterstitial keeps it between 2 and
    /// maxAdCadence.
    /// </summary>
    private static int gamesUntilInterstitial = 5;
    private static int maxAdCadence = 4;
    /// <summary>
    /// Starts above gamesUntilReward (4 &gt; 3), so a rewarded video is allowed before any game is
    /// played.
    /// </summary>
    private static int gamesSinceReward = 4;
    private static int gamesUntilReward = 3;

    public static bool adsPaid;
    public static bool adsNewUser;

    public IAdDisplayDelegate displayDelegate;
    public AdBannerControl bannerControl;
    public AdVideoControl videoControl;
    public AdVideoControl rewardedVideoControl;

    public bool adVisible = false;
    /// <summary>
    /// Time.time of the last shown or rewarded ad. shouldShowVideo waits minTimeUntilAd (60 s)
    /// after it.
    /// </summary>
    float lastAdTime = 0;
    float lastRecycleTime = 0;
    /// <summary>
    /// Seconds between banner recycles. Because lastRecycleTime starts at 0, the first recycle is
    /// allowed once 120 s of game time have passed.
    /// </summary>
    float recycleTime = 120;
    float minTimeUntilAd = 60;
    static int gamesStarted;

    Action actionOnRewardedVideoFailed;
    Action<bool> actionOnVideoDone;
    Action<string, float> actionOnVideoRewarded;

    public AdModel() {
    }

    public static AdModel Instance {
      get {
        if (_instance == null) {
          _instance = new AdModel();
          _instance.init();
        }
        
        return _instance;
      }
    }

    public static bool adsSuppressed {
      get {
        return adsPaid || adsNewUser;
      }
    }

    public static bool Ready {
      get {
        return AdModelMoPub.Ready;
      }
    } 

    void init() {
      actionOnVideoDone = null;

      // Read once, at creation; payOffAds and unPayOffAds change it later.
      adsPaid = Inventory.Instance.checkItemOwned(IAPItem.NoAds.ToString());

      // contact the Ad Delegate to see if any device buys have happened since the last
      // shutdown, so we know if they already paid for ads
      AdModelMoPub.Instance.init();

      // Create the control objects
      bannerControl = new AdBannerControlMoPub();
      videoControl = new AdVideoControlMoPub(false);
      rewardedVideoControl = new AdVideoControlMoPub(true);
    }

    public void reset(IAdDisplayDelegate del) {
      displayDelegate = del;
    }

    public void onAppFocus(bool hasFocus){
    }

    public void releaseDelegate() {
      if (videoControl != null) {
        videoControl.release();
        videoControl.displayDelegate = null;
      }
      if (rewardedVideoControl != null) {
        rewardedVideoControl.release();
        rewardedVideoControl.displayDelegate = null;
      }

      if (bannerControl != null) {
        bannerControl.release();
        bannerControl.displayDelegate = null;
      }
    }

    public void releaseVideo() {
      if (videoControl != null) {
        videoControl.release();
        videoControl.displayDelegate = null;
      }
    }

    public void setVideoDelegate(IAdDisplayDelegate del) {
      videoControl.displayDelegate = del;
    }

    public void setRewardedVideoDelegate(IAdDisplayDelegate del) {
      rewardedVideoControl.displayDelegate = del;
    }

    public bool loadVideo() {
      if (videoControl != null) {
        return videoControl.loadVideo();
      } else {
        return true;  // no video control, never fail to load, I guess?
      }
    }

    // onDone param indicates whether to load a new video after this one; pass false to skip new load request (such as game over)
    public void showVideo(string placementName, Action<bool> onDone = null) {
      // When ads are suppressed, nothing is shown and onDone gets false at once. Otherwise onDone
      // is kept until adHidden passes true or adFailed passes false.
      if (!adsSuppressed) {
        actionOnVideoDone = onDone;

        if (videoControl != null) {
          videoControl.showVideo(placementName);
        }
      } else if (onDone != null) { 
        onDone(false);  // if there are no ad control, this is considered a failed show
      }
    }

    public bool loadRewardVideo() {
      if (rewardedVideoControl != null) {
        return rewardedVideoControl.loadReward(); 
      } else {
        return true;  // no video control, never fail to load, I guess?
      }
    }

    public void rewardVideoReady(Action<bool> deliverResult) {
      if (rewardedVideoControl != null) {
        rewardedVideoControl.rewardVideoReady(deliverResult);
      } else {
        deliverResult(false);
      }
    }

    public void showRewardVideo(string placementName, Action<string, float> onRewarded = null, Action onFailed = null) {
      // Both callbacks replace any pending ones. adRewarded runs onRewarded and drops onFailed.
      // adHidden or adFailed run onFailed if no reward cleared it first.
      actionOnVideoRewarded = onRewarded;
      actionOnRewardedVideoFailed = onFailed;
      if (rewardedVideoControl != null) {
        rewardedVideoControl.showReward(placementName);
      }
    }
    
    public void setBannerDelegate(IAdDisplayDelegate del) {
      bannerControl.displayDelegate = del;
    }

    public void showBanner() {
      if (!adsSuppressed && bannerControl != null && !SettingsModel.Instance.screenshotMode) {
        bannerControl.show();
      }
    }

    public void hideBanner() {
      if (bannerControl != null) {
        bannerControl.hide();
      }
    }

    public void releaseBanner() {
      if (bannerControl != null) {
        bannerControl.release();
        bannerControl.displayDelegate = null;
      }
    }

    public bool shouldRecycleBanner() {
      if (adsSuppressed) {
        return false;
      } else {
        return Time.time - lastRecycleTime >= recycleTime;
      }
    }

    public bool loadNewBanner(bool forced = false) {
      // Returns false when it refreshed the banner and true when it left it alone. forced skips
      // both the 120 s check and the suppression check.
      if (forced || shouldRecycleBanner()) {
        _refreshBanner();
        lastRecycleTime = Time.time;
        return false;
      }

      return true;
    }

    public void _refreshBanner() {
      if (bannerControl != null) {
        bannerControl.refresh();
      } else {
        Debug.LogFormat("Error: no banner control configured");
      }
    }

    public static void setGamesUntilInterstitial(int newGames) {
      gamesUntilInterstitial = newGames;

      // Clamped to 2..4: a request for 1 becomes 2, and a request for 7 becomes 4.
      if (gamesUntilInterstitial < 2) {
        gamesUntilInterstitial = 2;
      }

      if (gamesUntilInterstitial > maxAdCadence) {
        gamesUntilInterstitial = maxAdCadence;
      }
    }

    public static bool trackGameStart() {
      // Counts a game toward both cadences and reports whether the interstitial threshold is met.
      // With the default threshold of 5 and no ad shown yet, the fifth start returns true.
      gamesStarted++;
      gamesSinceReward++;
      return gamesStarted >= gamesUntilInterstitial;
    }

    public static bool canShowAds() {
      return Application.internetReachability != NetworkReachability.NotReachable;
    }

    public bool isInterstitialVideoLoading() {
      return videoControl.checkVideoLoading();
    }

    public bool isRewardedVideoLoading() {
      return rewardedVideoControl.checkVideoLoading();
    }

    public bool didInterstitialVideoFail() {
      return videoControl.checkVideoFailed();
    }

    public bool didRewardedVideoFail() {
      return rewardedVideoControl.checkVideoFailed();
    }

    public void payOffAds() {
      // Also hides any showing banner. adsSuppressed then blocks showBanner and interstitials, but
      // canShowRewardedVideo does not check it.
      adsPaid = true;
      hideBanner();
    }

    public void unPayOffAds() {
      adsPaid = false;
    }    

    public bool shouldShowVideo() {
      // All four conditions must hold: ads not suppressed, network reachable, enough games
      // started, and at least 60 s since lastAdTime.
      return (!adsSuppressed) && (canShowAds()) && (gamesStarted >= gamesUntilInterstitial) && (Time.time - lastAdTime >= minTimeUntilAd);
    }

    public bool canShowRewardedVideo() {
      return canShowAds() && (gamesSinceReward > gamesUntilReward);
    }

    public void adShown() {
      gamesStarted = 0;
      lastAdTime = Time.time;
      adVisible = true;

      if (displayDelegate != null) {
        displayDelegate.adShown();
      }
    }

    public void adRewarded(string currency, float amount) {
      gamesSinceReward = 0;     // yes, on a rewarded (rewarded or otherwise) ad, reset both ad counters
      gamesStarted = 0;
      lastAdTime = Time.time;
      adVisible = false;

      Debug.LogFormat("Callback-ad rewarded");

      DeviceMonitor.restoreTargetFPS();

      if (actionOnVideoRewarded != null) {
        actionOnVideoRewarded(currency, amount);
        actionOnVideoRewarded = null;
      }

      // clear a pending failure closure (not needed but do it to be safe)
      actionOnRewardedVideoFailed = null;

      if (displayDelegate != null) {
        displayDelegate.adRewarded(currency, amount);
      }
    }

    public void adHidden() {
      // End of an ad: the show callback gets true. A rewarded failure callback that is still
      // pending means adRewarded did not run, so it runs now.
      adVisible = false;

      Debug.LogFormat("Callback-ad hidden");
      DeviceMonitor.restoreTargetFPS();

      if (actionOnVideoDone != null) {
        actionOnVideoDone(true);
        actionOnVideoDone = null;
      }

      // if the failed action was pending, run it because this is the end of the ad pathway
      if (actionOnRewardedVideoFailed != null) {
        actionOnRewardedVideoFailed();
        actionOnRewardedVideoFailed = null;
      }

      if (displayDelegate != null) {
        displayDelegate.adHidden();
      }
    }

    public void adFailed() {
      // Neither this method nor adHidden resets gamesStarted or lastAdTime; only adShown and
      // adRewarded do.
      adVisible = false;

      Debug.LogFormat("Callback-ad failed");
      DeviceMonitor.restoreTargetFPS();

      if (actionOnVideoDone != null) {
        actionOnVideoDone(false);
        actionOnVideoDone = null;
      }

      // on failure, bail out immediately
      if (actionOnRewardedVideoFailed != null) {
        actionOnRewardedVideoFailed();
        actionOnRewardedVideoFailed = null;
      }

      if (displayDelegate != null) {
        displayDelegate.adFailed();
      }
    }

    public bool shouldDoGdprCheck() {
      return AdModelMoPub.Instance.shouldDoGdprCheck();
    }

    public void showGdprCheck(Action showEditorDialog) {
      AdModelMoPub.Instance.showGdprCheck(showEditorDialog);
    }
  }
}
