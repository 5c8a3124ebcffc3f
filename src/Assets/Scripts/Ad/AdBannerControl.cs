/*
 * Puts banner ad display behind a small base class whose methods do nothing, plus a MoPub subclass
 * that creates, shows, hides, destroys and recreates a single banner through the MoPub Android
 * plugin. show creates the banner on first use. refresh destroys it and recreates it at the last
 * requested position. release destroys it and resets state, so the next show creates it again. The
 * subscribed load-failure callback is forwarded to displayDelegate; the other subscribed callbacks
 * only log.
 */
using UnityEngine;

namespace Tether {
  /// <summary>
  /// In the base class every call is a no-op, so code holding this type works with no ad network
  /// attached.
  /// </summary>
  public class AdBannerControl {
    public IAdDisplayDelegate displayDelegate;
    public Position defaultPosition = Position.Bottom;

    public enum Position {
      Default = 0, Bottom, Top
    };

    public AdBannerControl() {
    }

    public virtual void loadBanner(Position pos = Position.Default) {}
    public virtual void show(Position pos = Position.Default) {}
    public virtual void hide() {}
    public virtual void release() {}
    public virtual void refresh() {}
  }

  public class AdBannerControlMoPub : AdBannerControl {
    public static string[] adUnits = {
      "YOUR_MOPUB_BANNER_AD_UNIT_ID", // banner
    };
    
    string activeAdUnit = string.Empty;
    bool isLoaded;
    Position currentPosition;
    
    public AdBannerControlMoPub() {

      // Listen to all impression-related events
      MoPubManager.OnAdLoadedEvent += onBannerLoaded;
      MoPubManager.OnAdFailedEvent += onBannerFailedToLoad;
      MoPubManager.OnAdClickedEvent += onBannerClicked;
      MoPubManager.OnAdExpandedEvent += onBannerExpanded;
      MoPubManager.OnAdCollapsedEvent += onBannerCollapsed;

    }

    public override void loadBanner(Position pos = Position.Default) {
      // Always uses the single configured ad unit. Top places it top-center; Default, Bottom and
      // any unlisted value place it bottom-center.
      activeAdUnit = adUnits[0];
      currentPosition = pos;

      // create a banner at the requested position of the screen
      switch(pos) {
        case Position.Top:
          MoPubAndroid.CreateBanner(activeAdUnit, MoPubBase.AdPosition.TopCenter);
          break;

        default:
        case Position.Default:
        case Position.Bottom:
          MoPubAndroid.CreateBanner(activeAdUnit, MoPubBase.AdPosition.BottomCenter);
          break;      
      }

      // Set right after the create request rather than in onBannerLoaded, so show does not create
      // the banner again even if loading later fails.
      isLoaded = true;
    }

    public override void show(Position pos = Position.Default){
      if (!isLoaded) {
        loadBanner(pos);
      }

      MoPubAndroid.ShowBanner(activeAdUnit, true);
    }

    public override void hide() {
      MoPubAndroid.ShowBanner(activeAdUnit, false);
    }

    public override void release() {
      hide();
      MoPubAndroid.DestroyBanner(activeAdUnit);
      // With isLoaded cleared, the next show call runs loadBanner again.
      activeAdUnit = string.Empty;
      isLoaded = false;
    }

    public override void refresh() { 
      Debug.Log("requesting banner ad refresh");
      MoPubAndroid.DestroyBanner(activeAdUnit);
      // Recreates the banner at currentPosition, the position passed to the last loadBanner.
      loadBanner(currentPosition);
    }

    // MoPub

    public void onBannerLoaded(string adUnitId, float height) {
      Debug.LogFormat("onBannerLoaded {0}", height);
    }

    public void onBannerFailedToLoad(string adUnitId, string errorMsg) {
      Debug.LogFormat("onBannerFailedToLoad failed {0}", errorMsg);
      if (displayDelegate != null) {
        displayDelegate.bannerFailed();
      }
    }

    public void onBannerShown(string adUnitId) {
      Debug.LogFormat("onBannerShown {0}", adUnitId);
      if (displayDelegate != null) {
        displayDelegate.bannerShown();
      }
    }

    public void onBannerClicked(string adUnitId) {
      Debug.LogFormat("onBannerClicked {0}", adUnitId);
    }

    public void onBannerExpanded(string adUnitId) {
      Debug.LogFormat("onBannerExpanded {0}", adUnitId);
    }

    // optional callback when you dismissed an in-app browser
    // from the banner ad.
    public void onBannerCollapsed(string adUnitId) {
      Debug.LogFormat("onBannerCollapsed {0}", adUnitId);
    }

  }
}
