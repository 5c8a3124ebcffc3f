// Stand-in for the MoPub ad network SDK (MoPubManager's events, MoPubAndroid's calls): no network here,
// so nothing is shown; each request loads at once, and a rewarded video reports that it was watched to the end.
using System;
using System.Collections.Generic;

public class MoPubBase
{
	public enum AdPosition { TopCenter, BottomCenter }
}

public static class MoPubManager
{
	public static event Action<string, float> OnAdLoadedEvent;
	public static event Action<string, string> OnAdFailedEvent;
	public static event Action<string> OnAdClickedEvent;
	public static event Action<string> OnAdExpandedEvent;
	public static event Action<string> OnAdCollapsedEvent;

	public static event Action<string> OnInterstitialLoadedEvent;
	public static event Action<string, string> OnInterstitialFailedEvent;
	public static event Action<string> OnInterstitialShownEvent;
	public static event Action<string> OnInterstitialDismissedEvent;

	public static event Action<string> OnRewardedVideoLoadedEvent;
	public static event Action<string, string> OnRewardedVideoFailedEvent;
	public static event Action<string> OnRewardedVideoShownEvent;
	public static event Action<string, string, float> OnRewardedVideoReceivedRewardEvent;
	public static event Action<string> OnRewardedVideoClosedEvent;

	internal static void AdLoaded(string unit) => OnAdLoadedEvent?.Invoke(unit, 0);
	internal static void InterstitialLoaded(string unit) => OnInterstitialLoadedEvent?.Invoke(unit);
	internal static void InterstitialShown(string unit) { OnInterstitialShownEvent?.Invoke(unit); OnInterstitialDismissedEvent?.Invoke(unit); }
	internal static void RewardedLoaded(string unit) => OnRewardedVideoLoadedEvent?.Invoke(unit);
	internal static void RewardedWatched(string unit)
	{
		// Shown, rewarded and closed at once, with an empty label and amount 1; the real SDK plays
		// the video and reports its configured reward.
		OnRewardedVideoShownEvent?.Invoke(unit);
		OnRewardedVideoReceivedRewardEvent?.Invoke(unit, "", 1);
		OnRewardedVideoClosedEvent?.Invoke(unit);
	}
}

public static class MoPubAndroid
{
	static readonly HashSet<string> loaded = new HashSet<string>();

	public static bool IsSdkInitialized { get; private set; }
	public static void InitializeSdk(string anyAdUnitId) => IsSdkInitialized = true;
	/// <summary>
	/// Always false here, so no consent dialog opens; the real SDK answers from the player's
	/// consent state.
	/// </summary>
	public static bool ShouldShowConsentDialog => false;
	public static void ShowConsentDialog() { }

	public static void CreateBanner(string adUnitId, MoPubBase.AdPosition position) => MoPubManager.AdLoaded(adUnitId);
	public static void ShowBanner(string adUnitId, bool shouldShow) { }
	public static void DestroyBanner(string adUnitId) { }

	public static void RequestInterstitialAd(string adUnitId) { loaded.Add(adUnitId); MoPubManager.InterstitialLoaded(adUnitId); }
	public static void ShowInterstitialAd(string adUnitId) { if (loaded.Remove(adUnitId)) MoPubManager.InterstitialShown(adUnitId); }

	public static void RequestRewardedVideo(string adUnitId) { loaded.Add(adUnitId); MoPubManager.RewardedLoaded(adUnitId); }
	public static bool HasRewardedVideo(string adUnitId) => loaded.Contains(adUnitId);
	public static void ShowRewardedVideo(string adUnitId) { if (loaded.Remove(adUnitId)) MoPubManager.RewardedWatched(adUnitId); }
}
