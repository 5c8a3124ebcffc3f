/*
 * Runs a prize wheel scene. It shows the current wheel's entries on slot views and picks a winning
 * slot by a weighted random draw, or a mercy slot. It then animates the wheel through an
 * acceleration phase and an eased deceleration that ends on that slot, and hands the won entry to
 * a delivery path for its type. Star prizes fly in as pooled star objects whose landing callbacks
 * count the balance label up, and the stars are credited to the inventory only after the last one
 * lands. While the model forbids spinning, the per-frame update shows a countdown and disableWheel
 * offers an extra spin paid by rewarded video or stars, which re-enters spin with extra set. The
 * fields rotationCurrent, rotationTarget and spinning are shared by spin, the spin coroutine and
 * the ticker.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Tether;
using UnityEngine;
using UnityEngine.Analytics;
using UnityEngine.UI;

public class PrizeWheelController : MonoBehaviour, IPrizeWheelControllerDelegate, IManagedUpdate {
  /// <summary>
  /// When true and the extra spin costs more than zero, extraSpin pays with a rewarded video
  /// instead of stars.
  /// </summary>
  public bool extraSpinForAd = true;

  public Text starBalance;
  public Text captionText;
  public GameObject clockSection;
  public Text hourText, minuteText, secondText;

  Tether.PrefabPool prefabPool;
  public PrizeSlotView[] slots;
  public Color starOddColor;
  public Color starEvenColor;
  public Color jackpotColor;
  public Color randomItemColor;
  public Color exclusiveItemColor;
  public Color merchColor;
  public Color regularTextColor;
  public Color jackpotTextColor;
  public Sprite exclusiveIcon;
  public Sprite ballIcon;
  public Transform wheelParent;
  public Transform tickerParent;
  public GameObject extraSpinParent;
  public GameObject wheelMask;
  public Text extraSpinText;
  public Text extraSpinCost;
  public GameObject starCost;
  public GameObject adCost;
  public StoreConfirmDialog purchaseFailDialog;

  public GameObject rewardStar;
  public Transform rewardFlyOrigin;
  public Transform rewardFlyDestination;
  public DeliveredPrizeView deliveredPrize;
  public Button backButton;
  public Button wheelButton;

  /// <summary>
  /// Spin tuning in degrees and seconds. With the defaults, speed after the acceleration phase is 0
  /// + 500 * 0.9 = 450 degrees per second, so the 1200 cap is not reached.
  /// </summary>
  public float spinStart = 0f;
  public float spinAccel = 500f;
  public float spinAccelTime = 0.9f;
  public float spinMax = 1200f;
  /// <summary>
  /// rotationCurrent is the wheel's z angle in degrees and is wrapped below 360 while accelerating;
  /// rotationTarget is the resting angle chosen in spin.
  /// </summary>
  float rotationCurrent;
  float rotationTarget;
  float rotationSpeed;
  /// <summary>
  /// tickCurrent is the ticker's current swing angle; tickLatch records that it was bent, so the
  /// tap sound plays once when it is released.
  /// </summary>
  float tickCurrent;
  bool tickLatch;
  bool spinning;
  /// <summary>
  /// One flying star is shown per starRewardDivisor stars won, at most starMaxVisual of them,
  /// spread over starRewardDuration seconds.
  /// </summary>
  public int starRewardDivisor = 2;
  public float starRewardDuration = 0.9f;
  public int starMaxVisual = 50;

  /// <summary>
  /// Ticker geometry: a peg passes every 45 degrees, the ticker is pushed while within
  /// tickActiveAngle of a peg, and its deflection reaches tickSwingAngle at the far edge of that
  /// window.
  /// </summary>
  public float tickActiveAngle = 11;
  public float tickSwingAngle = 50;
  public float tickPosition = 22.5f;

  /// <summary>
  /// When the extra spin costs zero, a "DEBUG SPIN" offer is shown instead of hiding the extra spin
  /// option.
  /// </summary>
  bool allowDebugSpinInSandbox = true;

  // visualized formatting of slot prize data
  CustomBallModel.BallItem prizeBall;


  void Awake() {
    // The pool for flying reward stars is made under this object's parent and warmed with 10
    // instances.
    prefabPool = new Tether.PrefabPool(transform.parent);
    prefabPool.warmup(rewardStar, 10);
  }


  void Start() {
    // Hides the transition blocker, fills the views, hides both dialogs and masks or unmasks the
    // wheel from the model. It also starts loading a rewarded video so that an ad-paid extra spin
    // can be offered later.
    Tether.TransitionView.HideBlocker();
    updateViews();
    deliveredPrize.hide();
    purchaseFailDialog.hide(false);

    if (PrizeWheelModel.Instance.canSpinWheel()) {
      enableWheel();
    }
    else {
      disableWheel();
    }

    AdModel.Instance.loadRewardVideo();
  }


  void OnEnable() {
    ManagedUpdateController.registerUpdate(this);
  }


  void OnDisable() {
    ManagedUpdateController.unregisterUpdate(this);
  }


  /// <summary>
  /// Called every frame once OnEnable registers it. Escape exits only when there is no back button
  /// or it is interactable, so it is blocked during a spin. While a spin is allowed, the header is
  /// rewritten and the wheel unmasked every frame, so the wheel opens by itself when the countdown
  /// runs out.
  /// </summary>
  public void ManagedUpdate() {
    if (Input.GetKeyDown(KeyCode.Escape) && (backButton == null || backButton.interactable)) {
      exit();
    }

    if (PrizeWheelModel.Instance.canSpinWheel()) {
      updateHeader();
    }
    else {
      updateCountdownClock();
    }
  }


  void updateHeader() {
    if (captionText != null) {
      captionText.text = String.Format("Come back every {0} hours to win prizes!", PrizeWheelModel.Instance.resetHours);
    }
    clockSection.Deactivate();
    enableWheel();
  }


  void updateCountdownClock() {
    clockSection.Activate();
    TimeSpan timeToGo = PrizeWheelModel.Instance.getTimeToGo();
    captionText.text = String.Format("More prizes ready in");
    // TimeSpan.Hours is the hours component (0–23), not the total. Minutes and seconds are padded
    // to two digits, e.g. 1:05:09.
    hourText.text = String.Format("{0}", timeToGo.Hours);
    minuteText.text = String.Format("{0:00}", timeToGo.Minutes);
    secondText.text = String.Format("{0:00}", timeToGo.Seconds);
  }


  void updateBalance() {
    if (starBalance != null) {
      starBalance.text = Formatter.commaSep(Inventory.Instance.getCurrency(Inventory.Currency.Stars));
    }
  }


  /// <summary>
  /// Places the slots around the wheel, stepping each one back by 360 / slots.Length degrees; with
  /// 8 slots that is 0, -45, -90 and so on. Slots beyond the model's entry count are left as they
  /// are, and a count mismatch only logs a warning.
  /// </summary>
  void updateViews() {
    updateBalance();
    prizeBall = null;
    PrizeWheelSetup setup = PrizeWheelModel.Instance.getCurrentWheel();
    if (setup.entries.Length != slots.Length) {
      Debug.LogWarning("prize model doesn't have the same number of slots as prize controller!");
    }
    float theta = 0;
    float thetaSlot = 360f / slots.Length;
    for (int i = 0; i < slots.Length; ++i) {
      if (i < setup.entries.Length) {
        slots[i].show(this, setup.entries[i], theta);
      }
      theta -= thetaSlot;
    }
  }


  public void exit() {
    MasterAudioModel.playButtonTap();
    Tether.TransitionView.LoadScene(AppModel.HomeScene);
  }


  Dictionary<string, object> generateAnalyticsParams() {
    Dictionary<string, object> eventParams = new Dictionary<string, object>();
    return eventParams;
  }


  /// <summary>
  /// An entry worth more than 100 stars takes the jackpot colour whatever its type; unlisted types
  /// fall back to the merch colour.
  /// </summary>
  public Color getBGColor(PrizeWheelEntry entry) {
    if (entry.starCount > 100) {
      return jackpotColor;
    }
    switch (entry.slotType) {
    case PrizeSlotType.StarOdd:
      return starOddColor;
    case PrizeSlotType.StarEven:
      return starEvenColor;
    case PrizeSlotType.RandomItem:
      return randomItemColor;
    case PrizeSlotType.ExclusiveItem:
      return exclusiveItemColor;
    case PrizeSlotType.Merchandise:
      return merchColor;
    default:
      return merchColor;
    }
  }


  public Color getFGColor(PrizeWheelEntry entry) {
    if (entry.starCount > 100) {
      return jackpotTextColor;
    }
    return regularTextColor;
  }


  /// <summary>
  /// After a RandomItem delivery this returns the chosen prize ball's sprite; otherwise it returns
  /// the default ball icon.
  /// </summary>
  public Sprite getBallIcon() {
    if (prizeBall != null) {
      return prizeBall.sprite;
    }
    return ballIcon;
  }


  public Sprite getSlotIcon(PrizeWheelEntry entry) {
    if (entry.slotType == PrizeSlotType.ExclusiveItem) {
      return exclusiveIcon;
    }
    return ballIcon;
  }


  /// <summary>
  /// Returns the mercy slot when the model grants mercy and mercyBall is not negative. Otherwise it
  /// rolls a value between 0 and the total weight and walks the entries, subtracting each weight
  /// until one exceeds what remains. With weights 1, 3, 2 and a roll of 2.5: slot 0 fails (1 ≤ 2.5,
  /// leaving 1.5), and slot 1 wins because 3 &gt; 1.5. If no entry's weight exceeds the remainder,
  /// the last slot is returned after a warning.
  /// </summary>
  int pickWinningSlot() {
    PrizeWheelSetup setup = PrizeWheelModel.Instance.getCurrentWheel();
    if (PrizeWheelModel.Instance.haveMercy() && setup.mercyBall >= 0) {
      return setup.mercyBall;
    }
    float totalWeight = 0;
    foreach (PrizeWheelEntry entry in setup.entries) {
      totalWeight += entry.weight;
    }
    float dice = RandomModel.Range(0, totalWeight);
    for (int i = 0; i < setup.entries.Length; ++i) {
      if (setup.entries[i].weight > dice) {
        return i;
      }
      dice -= setup.entries[i].weight;
    }
    Debug.LogWarningFormat("weight remaining {0}, that's not ideal -- returning last slot", dice);
    return setup.entries.Length - 1;
  }


  /// <summary>
  /// Passing extra skips the model's canSpinWheel check, so paid spins work after the free one is
  /// used. The spinning flag makes repeat taps do nothing until deliverPrize clears it.
  /// </summary>
  public void spin(bool extra = false) {
    prizeBall = null;
    bool canSpin = PrizeWheelModel.Instance.canSpinWheel();
    if (canSpin || extra) {
      if (!spinning) {
        spinning = true;
        int winningSlotIndex = pickWinningSlot();
        PrizeWheelSetup setup = PrizeWheelModel.Instance.getCurrentWheel();
        rotationCurrent = wheelParent.localEulerAngles.z % 360;
        wheelParent.localEulerAngles = new Vector3(0f, 0f, rotationCurrent);
        float thetaSlot = 360f / setup.entries.Length;
        // The random fraction from 0.1 to 0.9 keeps the resting angle inside the slot and off its
        // borders.
        float headingSlot = winningSlotIndex + RandomModel.Range(0.1f, 0.9f);
        // With 8 entries (45 degrees each), slot 2 and a fraction of 0.5 give 2.5 * 45 - 22.5 = 90
        // degrees. The fixed 22.5 equals half a slot only at 8 entries.
        rotationTarget = headingSlot * thetaSlot - 22.5f;
        StartCoroutine(spinSequence(setup.entries[winningSlotIndex]));
      }
    }
  }


  /// <summary>
  /// tickAngle is the wheel's position inside the current 45-degree peg window, shifted by half the
  /// active angle and by tickPosition. Inside (0, tickActiveAngle) the ticker bends in proportion;
  /// with the defaults, 5.5 gives -5.5 * 50 / 11 = -25. Outside the window, or when forceDrop is
  /// set, a bent ticker plays the tap sound and then halves its angle each frame back toward 0.
  /// </summary>
  void updateTicker(bool forceDrop = false) {
    float tickAngle = (rotationCurrent + tickActiveAngle * 0.5f + tickPosition) % 45;

    if (!forceDrop && tickAngle > 0 && tickAngle < tickActiveAngle) {
      tickCurrent = tickAngle * -(tickSwingAngle / tickActiveAngle);
      tickLatch = true;
    }
    else {
      if (tickLatch) {
        MasterAudioModel.playButtonTap();
      }
      tickLatch = false;
      tickCurrent *= 0.5f;
    }
    tickerParent.localEulerAngles = new Vector3(0f, 0f, tickCurrent);
  }


  void disableBack() {
    if (backButton != null) {
      backButton.interactable = false;
    }
  }


  void enableBack() {
    if (backButton != null) {
      backButton.interactable = true;
    }
  }


  /// <summary>
  /// Locks the back and wheel buttons; deliverPrize and the delivery paths unlock them. First the
  /// wheel accelerates for spinAccelTime. Then it coasts the forward distance to the target plus
  /// four full turns in 2 * distance / speed seconds, the time a steady deceleration from the
  /// current speed to zero would take. Example: 1500 degrees at 450 degrees per second gives about
  /// 6.67 seconds.
  /// </summary>
  IEnumerator spinSequence(PrizeWheelEntry prize) {
    disableBack();
    if (wheelButton != null) {
      wheelButton.interactable = false;
    }
    WaitForEndOfFrame waitFrame = new WaitForEndOfFrame();
    rotationSpeed = spinStart;

    float accelTime = Time.timeSinceLevelLoad + spinAccelTime;
    while (Time.timeSinceLevelLoad < accelTime) {
      wheelParent.localEulerAngles = new Vector3(0f, 0f, rotationCurrent);
      rotationSpeed += spinAccel * Time.deltaTime;
      if (rotationSpeed > spinMax) {
        rotationSpeed = spinMax;
      }
      rotationCurrent += rotationSpeed * Time.deltaTime;
      if (rotationCurrent > 360) {
        rotationCurrent -= 360;
      }
      updateTicker();
      yield return waitFrame;
    }

    // close in on target
    float spinToGo = (rotationTarget + 360 - rotationCurrent) % 360;
    // The four extra turns make the coast long. The end point d1 stays congruent to rotationTarget
    // modulo 360 whenever the remaining distance is not negative.
    spinToGo += 360 * 4;

    float d0 = rotationCurrent;
    float d1 = rotationCurrent + spinToGo;
    // Lerp(d1, d0, t²), with t running from 1 to 0, starts at speed 2 * distance / timeToGo, which
    // equals rotationSpeed, and ends at zero speed. The wheel therefore slows with no jump from
    // the acceleration phase.
    float timeToGo = spinToGo * 2 / rotationSpeed;
    float decelStartTime = Time.timeSinceLevelLoad;
    float decelEndTime = decelStartTime + timeToGo;
    while (Time.timeSinceLevelLoad < decelEndTime) {
      float t = 1 - (Time.timeSinceLevelLoad - decelStartTime) / timeToGo;
      float d = t * t;
      rotationCurrent = Mathf.Lerp(d1, d0, d);
      wheelParent.localEulerAngles = new Vector3(0f, 0f, rotationCurrent);
      updateTicker();
      yield return waitFrame;
    }
		// sneak the last bit in
    rotationCurrent = rotationTarget;
    // The timed loop stops on a frame boundary, possibly short of the end. Snapping to
    // rotationTarget lands exactly in the chosen slot without a visible jump, since it sits a
    // whole number of turns from d1.
    wheelParent.localEulerAngles = new Vector3(0f, 0f, rotationCurrent);
    updateTicker();
    yield return waitFrame;

		// then drop the ticker
    for (int i = 0; i < 10; ++i) {
      updateTicker(true);
      yield return waitFrame;
    }

    deliverPrize(prize);
  }


  /// <summary>
  /// Records the spin in stats and in the model, then clears spinning and re-enables the wheel
  /// button. The back button stays locked until the chosen delivery path enables it. nonStarPrize
  /// stays true for every type except the two star slot types.
  /// </summary>
  void deliverPrize(PrizeWheelEntry prize) {
    Tether.AchieveStats.Instance.increment(Tether.AchieveStatsKey.SpinPrizeWheel, 1);
    PrizeWheelModel.Instance.setSpun(true);
    PrizeWheelModel.Instance.gotBall(prize.isBall());
    spinning = false;
    if (wheelButton != null) {
      wheelButton.interactable = true;
    }

    bool nonStarPrize = true;
    switch (prize.slotType) {
    case PrizeSlotType.StarOdd:
    case PrizeSlotType.StarEven:
      nonStarPrize = false;
      deliverStarPrize(prize);
      break;

    case PrizeSlotType.RandomItem:
      deliverRandomItem(prize);
      break;

    case PrizeSlotType.Merchandise:
      deliverMerch(prize);
      break;

    case PrizeSlotType.ExclusiveItem:
      deliverExclusive(prize);
      break;

    default:
      break;
    }

    if (nonStarPrize) {
      Tether.AchieveStats.Instance.increment(Tether.AchieveStatsKey.WinNonStarPrize, 1);
    }
  }

  /// <summary>
  /// Saves inventory, stats and progress, each only if its instance exists; progress is also pushed
  /// to the cloud.
  /// </summary>
  void saveData() {
    if (Tether.Inventory.Instance != null) {
      Tether.Inventory.Instance.save(false);
    }
    if (Tether.AchieveStats.Instance != null) {
      Tether.AchieveStats.Instance.save(false);
    }
    if (Tether.ProgressModel.Instance != null) {
      Tether.ProgressModel.Instance.save(false);
      Tether.ProgressModel.Instance.saveToCloud();
    }
  }


  /// <summary>
  /// Masks the wheel and sets up the extra spin offer from the model's cost: -1 hides it, 0 shows
  /// the debug spin when allowed, and a positive cost shows either the ad option or the star
  /// option. The ad option appears only when the ready callback reports true. Otherwise the offer
  /// is hidden and a load starts, unless one is already loading.
  /// </summary>
  void disableWheel() {
    wheelMask.Activate();
    int cost = PrizeWheelModel.Instance.extraSpinCost();
    if (cost == -1) {
      extraSpinParent.Deactivate();
      return;
    }
    if (cost == 0) {
      if (allowDebugSpinInSandbox) {
        extraSpinParent.Activate();
        extraSpinText.text = "DEBUG SPIN";
        extraSpinCost.text = cost.ToString();
        starCost.Activate();
        adCost.Deactivate();
        return;
      }
      else {
        extraSpinParent.Deactivate();
        return;
      }
    }

    if (extraSpinForAd) {
      AdModel.Instance.rewardVideoReady((bool rdy) => {
        if (rdy) {
          extraSpinParent.Activate();
          starCost.Deactivate();
          adCost.Activate();
        }
        else {
          extraSpinParent.Deactivate();
          if (!AdModel.Instance.isRewardedVideoLoading()) {
            AdModel.Instance.loadRewardVideo();
          }
        }
      });
    }
    else {
      starCost.Activate();
      adCost.Deactivate();
    }
    extraSpinText.text = "EXTRA SPIN";
    extraSpinCost.text = cost.ToString();
  }


  void enableWheel() {
    wheelMask.Deactivate();
  }


  void deliverStarPrize(PrizeWheelEntry prize) {
    StartCoroutine(deliverStars(Inventory.Instance.starMultiplier(prize.starCount)));
  }


  /// <summary>
  /// Example: 30 stars with divisor 2 give 15 flying stars, 0.9 / 15 = 0.06 s apart, each adding 30
  /// / 15 = 2 to the label. Integer division can undershoot: 25 stars give 12 stars of 2, so the
  /// label reaches +24 until updateBalance shows the real total.
  /// </summary>
  IEnumerator deliverStars(int numStars) {
    int visualStars = numStars / starRewardDivisor;
    if (visualStars > starMaxVisual) {
      visualStars = starMaxVisual;
    }
    WaitForSeconds spacing = new WaitForSeconds(starRewardDuration / visualStars);
    int increment = numStars / visualStars;
    yield return null;
    // let a frame or two pass for the ui to settle
    yield return null;
    int incremental = Inventory.Instance.getCurrency(Inventory.Currency.Stars);
    bool lastStarLanded = false;
    for (int i = 0; i < visualStars; ++i) {
      incremental += increment;
      GameObject star = prefabPool.getInstance(rewardStar);
      AnimRewardStar starAnim = star.GetComponent<AnimRewardStar>();
      bool last = i == visualStars - 1;
      // Each star's callback needs its own running total. incremental is declared outside the
      // loop, so a closure over it would see whatever value it holds when the star lands.
      int boundValue = incremental;
      starAnim.fly(true, rewardFlyOrigin, rewardFlyDestination, () => {
        if (last) {
          lastStarLanded = true;  // make sure all of them animate in
        }
        starBalance.text = Formatter.commaSep(boundValue);
      });
      yield return spacing;
    }
    // Holds until the last launched star's callback has run, so the full amount is credited only
    // after the animation.
    yield return new WaitUntil(() => { return lastStarLanded; });
    yield return null;  // one more

    enableBack();

    // reward the full value AFTER the animation just in case
    Inventory.Instance.earn(Inventory.Currency.Stars, numStars);

    // save immediately
    saveData();
    // The spun flag is already set, so this re-masks the wheel and re-offers an extra spin.
    disableWheel();

    // Replaces the animated label with the inventory's real balance.
    updateBalance();
  }


  /// <summary>
  /// If no balls are available, the model's replacement entry goes back through deliverPrize.
  /// Otherwise a random ball is stored in prizeBall, which getBallIcon and claimBall read later.
  /// </summary>
  void deliverRandomItem(PrizeWheelEntry prize) {
    CustomBallModel.BallItem[] available = PrizeWheelModel.Instance.getAvailableBalls();
    if (available.Length == 0) {
      // force stars when out of balls
      deliverPrize(PrizeWheelModel.Instance.getBallReplacement());
      return;
    }

    prizeBall = Extensions.Choice(available);
    deliveredPrize.show(this, prize);

    enableBack();
  }


  void deliverMerch(PrizeWheelEntry prize) {
    deliveredPrize.show(this, prize);
    enableBack();
  }


  void deliverExclusive(PrizeWheelEntry prize) {
    deliveredPrize.show(this, prize);
    enableBack();
  }


  public void reset() {
    PrizeWheelModel.Instance.setSpun(false);
  }


  /// <summary>
  /// Hides the offer while a payment is in progress; every failure path shows it again. A zero cost
  /// always takes the star path, which is how the debug spin runs.
  /// </summary>
  public void extraSpin() {
    MasterAudioModel.playButtonTap();
    extraSpinParent.Deactivate();
    if (extraSpinForAd && PrizeWheelModel.Instance.extraSpinCost() > 0) {
      watchAdForExtraSpin();
    }
    else {
      spendStarsForExtraSpin();
    }
  }


  /// <summary>
  /// The extra spin starts only when buyItem returns true.
  /// </summary>
  void spendStarsForExtraSpin() {
    int cost = PrizeWheelModel.Instance.extraSpinCost();
    if (Inventory.Instance.getCurrency(Inventory.Currency.Stars) < cost) {
      purchaseFailDialog.showFailedPrizeWheel(StoreConfirmDialog.FailReason.StarFail);
      extraSpinParent.Activate();
    }
    else {
      Inventory.InventoryItem item = new Inventory.InventoryItem();
      item.itemID = "prizeWheelExtraSpin";
      item.cost = cost;
      if (Inventory.Instance.buyItem(item, Inventory.Currency.Stars, "convenience", false)) {
        triggerExtraSpin();
      }
    }
  }


  /// <summary>
  /// After a 0.3 s delay it checks for a ready video. On success it starts loading the next video
  /// and triggers the spin. A failed or unready video shows the NoAdReady dialog and re-offers the
  /// spin.
  /// </summary>
  void watchAdForExtraSpin() {
    StartCoroutine(Anim.delay(0.3f, () => {
      AdModel.Instance.rewardVideoReady((bool isReady) => {
        if (isReady) {
          TransitionView.ShowRewardVideo("ExtraSpin",
            () => {
              // success func
              AdModel.Instance.loadRewardVideo();
              triggerExtraSpin();
          }, ()=> {
            purchaseFailDialog.showFailedPrizeWheel(StoreConfirmDialog.FailReason.NoAdReady);
            extraSpinParent.Activate();
          });
        }
        else {
          purchaseFailDialog.showFailedPrizeWheel(StoreConfirmDialog.FailReason.NoAdReady);
          extraSpinParent.Activate();
          if (!AdModel.Instance.isRewardedVideoLoading()) {
            AdModel.Instance.loadRewardVideo();
          }
        }
      });
    }));
  }

  // just force a spin
  void triggerExtraSpin() {
    // After 0.5 s the wheel is unmasked and spin(true) runs despite the spent free spin. The model
    // records the extra spin, and the label updates to show the stars spent.
    StartCoroutine(Anim.delay(0.5f, () => {
      enableWheel();
      spin(true);
      PrizeWheelModel.Instance.markExtraSpin();
      updateBalance();
    }));
  }


  void idle() {

  }


  /// <summary>
  /// preClaimPrize grants the RandomItem ball and handles ExclusiveItem. claimPrize handles
  /// Merchandise and then refreshes the extra spin offer through disableWheel.
  /// </summary>
  public void preClaimPrize(PrizeWheelEntry prizeEntry) {
    switch (prizeEntry.slotType) {
    case PrizeSlotType.StarOdd:
    case PrizeSlotType.StarEven:
      break;

    case PrizeSlotType.RandomItem:
      claimBall(prizeEntry);
      break;

    case PrizeSlotType.Merchandise:
      break;

    case PrizeSlotType.ExclusiveItem:
      claimExclusive(prizeEntry);
      break;
    }
  }


  public void claimPrize(PrizeWheelEntry prizeEntry) {
    switch (prizeEntry.slotType) {
    case PrizeSlotType.StarOdd:
    case PrizeSlotType.StarEven:
      break;

    case PrizeSlotType.RandomItem:
      break;

    case PrizeSlotType.Merchandise:
      claimMerchandise(prizeEntry);
      break;

    case PrizeSlotType.ExclusiveItem:
      break;
    }
    disableWheel();
  }


  /// <summary>
  /// Uses prizeBall set by deliverRandomItem and grants the model's item looked up by that ball's
  /// itemID.
  /// </summary>
  void claimBall(PrizeWheelEntry prizeEntry) {
    Debug.LogFormat("Granting ball {0}", prizeBall.itemID);
    Inventory.Instance.grantItem(CustomBallModel.Instance.getItem(prizeBall.itemID));
  }


  void claimExclusive(PrizeWheelEntry prizeEntry) {
    Debug.LogWarningFormat("NOT YET IMPLEMENTED Granting exclusive item {0}", prizeEntry.itemId);
  }


  /// <summary>
  /// Opens the merch URL built from the entry's itemId, which is logged as a coupon code.
  /// </summary>
  void claimMerchandise(PrizeWheelEntry prizeEntry) {
    Debug.LogFormat("Merchandise coupon code {0}", prizeEntry.itemId);
    Application.OpenURL(AppModel.MerchUrl(prizeEntry.itemId));
  }

}
