using System;

namespace Tether {
  // A full-screen video ad (interstitial or rewarded) from an ad network; this base shows none.
  public class AdVideoControl {
    public IAdDisplayDelegate displayDelegate;

    public virtual bool loadVideo() { return true; }
    public virtual void showVideo(string placementName) {}
    public virtual bool loadReward() { return true; }
    public virtual void rewardVideoReady(Action<bool> deliverResult) { deliverResult(false); }
    public virtual void showReward(string placementName) {}
    public virtual bool checkVideoLoading() { return false; }
    public virtual bool checkVideoFailed() { return false; }
    public virtual void release() {}
  }
}
