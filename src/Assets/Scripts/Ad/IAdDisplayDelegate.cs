namespace Tether {
  // Told what the ads on screen do: a video shown, rewarded, closed or failed; a banner shown or failed.
  public interface IAdDisplayDelegate {
    void adShown();
    void adRewarded(string currency, float amount);
    void adHidden();
    void adFailed();
    void bannerShown();
    void bannerFailed();
  }
}
