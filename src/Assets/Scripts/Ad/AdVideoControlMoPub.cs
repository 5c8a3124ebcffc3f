/*
 * Each instance serves one ad unit, rewarded or interstitial, chosen in the constructor, and
 * subscribes to the matching MoPub events. A load request sets loading and clears failed, and the
 * loaded or failed events for its own unit settle those flags. A show is refused through AdModel's
 * adFailed while an interstitial load is pending or has failed, or while no rewarded video is
 * ready. Shown, rewarded and closed events for its unit are passed on to AdModel.
 */
using System;
using UnityEngine;

namespace Tether {
  // Interstitial or rewarded videos from MoPub; what they do is passed on to AdModel.
  public class AdVideoControlMoPub : AdVideoControl {
    public static string interstitialAdUnit = "YOUR_MOPUB_INTERSTITIAL_AD_UNIT_ID";
    public static string rewardedAdUnit = "YOUR_MOPUB_REWARDED_AD_UNIT_ID";

    bool rewarded;
    string adUnit;
    bool loading;
    bool failed;

    public AdVideoControlMoPub(bool rewarded) {
      this.rewarded = rewarded;
      adUnit = rewarded ? rewardedAdUnit : interstitialAdUnit;

      // Interstitials have no reward event, so only the rewarded branch subscribes onRewarded, and
      // the interstitial's dismissed event stands in for closed.
      if (rewarded) {
        MoPubManager.OnRewardedVideoLoadedEvent += onLoaded;
        MoPubManager.OnRewardedVideoFailedEvent += onFailed;
        MoPubManager.OnRewardedVideoShownEvent += onShown;
        MoPubManager.OnRewardedVideoReceivedRewardEvent += onRewarded;
        MoPubManager.OnRewardedVideoClosedEvent += onClosed;
      } else {
        MoPubManager.OnInterstitialLoadedEvent += onLoaded;
        MoPubManager.OnInterstitialFailedEvent += onFailed;
        MoPubManager.OnInterstitialShownEvent += onShown;
        MoPubManager.OnInterstitialDismissedEvent += onClosed;
      }
    }

    public override bool loadVideo() {
      loading = true;
      failed = false;
      MoPubAndroid.RequestInterstitialAd(adUnit);
      return true;
    }

    public override void showVideo(string placementName) {
      // For example, after loadVideo with no loaded event yet, loading is still true, so the show
      // is reported to AdModel as failed and MoPub is never asked.
      if (loading || failed) {
        AdModel.Instance.adFailed();
        return;
      }
      Debug.LogFormat("showing video {0}", placementName);
      MoPubAndroid.ShowInterstitialAd(adUnit);
    }

    public override bool loadReward() {
      loading = true;
      failed = false;
      MoPubAndroid.RequestRewardedVideo(adUnit);
      return true;
    }

    public override void rewardVideoReady(Action<bool> deliverResult) {
      deliverResult(MoPubAndroid.HasRewardedVideo(adUnit));
    }

    public override void showReward(string placementName) {
      // Readiness is asked of the SDK here, not of the loading flag.
      if (!MoPubAndroid.HasRewardedVideo(adUnit)) {
        AdModel.Instance.adFailed();
        return;
      }
      Debug.LogFormat("showing rewarded video {0}", placementName);
      MoPubAndroid.ShowRewardedVideo(adUnit);
    }

    public override bool checkVideoLoading() { return loading; }
    public override bool checkVideoFailed() { return failed; }

    void onLoaded(string unit) {
      // MoPub events are raised for every unit, so each handler checks the unit; two instances
      // with the same unit would both react.
      if (unit == adUnit) {
        loading = false;
      }
    }

    void onFailed(string unit, string error) {
      if (unit == adUnit) {
        Debug.LogFormat("video failed to load {0}", error);
        loading = false;
        failed = true;
      }
    }

    void onShown(string unit) {
      if (unit == adUnit) {
        AdModel.Instance.adShown();
      }
    }

    void onRewarded(string unit, string label, float amount) {
      if (unit == adUnit) {
        AdModel.Instance.adRewarded(label, amount);
      }
    }

    void onClosed(string unit) {
      if (unit == adUnit) {
        AdModel.Instance.adHidden();
      }
    }
  }
}
