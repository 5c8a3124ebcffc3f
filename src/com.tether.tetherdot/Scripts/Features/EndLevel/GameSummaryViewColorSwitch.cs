using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using System;
using Tether;


/// <summary>
/// End-of-level summary with a star count-up, ad buttons and navigation. Button handlers act only
/// while interactable is true, and most of them clear it so a second tap does nothing.
/// </summary>
public class GameSummaryViewColorSwitch : MonoBehaviour {
    public IGameControllerDelegate    gameDelegate = null;
    public SummaryAudioModel          audioModel;
    public GameObject                 background;
    public GameObject                 modeParent;
    public Image                      modeNameBanner;
    public Text                       didWinLabel;
    public Text                       levelLabel;
    public Text                       modeLabel;
    public Color                      colorWin;
    public Color                      colorLose;
    public Color                      colorSkip;
    public GameObject                 endlessParent;
    public Text                       scoreLabel;
    public Text                       highScoreLabel;
    public Text                       starLabel;
    public GameObject                 retryBtn;
    public GameObject                 nextBtn;
    public GameObject                 rewardBtn;
    public GameObject                 skipBtn;
    public GameObject                 starSpriteBase;
    public AnimAutoScale              rewardScaler;
    public AnimAutoScale              skipScaler;
    
    public bool                       interactable = false;
    
    public float                      starCountUpDelay = 0.5f;
    // Star count-up animations take this much time per star earned, or starCountUpTimeMax, whichever is smaller.
    public float                      starCountUpPerStar = 0.1f;
    public float                      starCountUpTimeMax = 1.50f;
    
    public float                      rewardAnimTime = 1f;
    public Anim.Modes                 rewardAnimMode = Anim.Modes.Spring;
    
    private static bool               loadBannerNotReward = false;
    
    private void setLevelLabels(int starsWon, bool didWin)
    {
        modeParent.Activate();
        endlessParent.Deactivate();
        
        var starSum = Inventory.Instance.getCurrency(Inventory.Currency.Stars);
        
        // The inventory already includes this level's stars, so the count before the level is the
        // total minus starsWon.
        var starsPrev = starSum - starsWon;
        
        animateStarLabel(starsPrev, starSum);
        
        // Shows the old count right away, since the count-up only starts after starCountUpDelay.
        starLabel.text = starsPrev.commaSep();

        // One-based level number, padded to three characters.
        levelLabel.text = (AppModel.ActiveDisplayLevel+1).padLeft(3);
        modeLabel.text = AppModel.ModeName(AppModel.ActiveMode);

        if(didWin){
            retryBtn.Deactivate();
            nextBtn.Activate();
            modeNameBanner.color = colorWin;
            didWinLabel.text = "COMPLETED";
        }
        else {
            retryBtn.Activate();
            nextBtn.Deactivate();
            modeNameBanner.color = colorLose;
            didWinLabel.text = "FAILED";
        }
        
        SettingsModel.checkCheckpoint(AppModel.ActiveMode, true);
        
        setupVideoButton(didWin);
    }
    
    private void setupVideoButton(bool didWin){
        // If we ever show the summary screen in a situation without level
        // completed, we can just revert to not showing the ad button at that
        // point. That's better than showing the ad button potentially prematurely,
        // since there's no way to hide it again - plus it'll disappear long before
        // the player actually reads the whole summary screen.
        rewardBtn.Deactivate();
        skipBtn.Deactivate();
        // The button appears only once the rewarded video reports ready. A win, or a loss that
        // can't be skipped, offers stars; a skippable loss offers the skip.
        if(AdModel.Instance.canShowRewardedVideo()){
            AdModel.Instance.rewardVideoReady(rdy => {
                if(rdy){
                    if(didWin || !levelIsSkippable()){
                        showVideoButton(rewardBtn, rewardScaler, true);
                    }
                    else {
                        showVideoButton(skipBtn, skipScaler, true);
                    }
                }
                else {
                    AdModel.Instance.isRewardedVideoLoading();
                }
            });
        }
    }
    
    /// <summary>
    /// A loss is skippable unless the unlock-all item is owned, this is the last level of its
    /// group, or the next level is already open.
    /// </summary>
    private bool levelIsSkippable(){
        if(Inventory.Instance.checkItemOwned(IAPItem.UnlockLevels.ToString()))
            return false;
        
        var maxInMode = GameModeModel.Instance.getLevelsForGroup(AppModel.ActiveMode, AppModel.ActiveDifficulty);
        // There is no next level to open after the last one.
        if (AppModel.ActiveLevel == maxInMode - 1)
            return false;
        
        if (ProgressModel.Instance.getLevelOpen(AppModel.ActiveMode, AppModel.ActiveDifficulty, AppModel.ActiveLevel + 1))
            return false;

        return true;
    }
    
    private void animateStarLabel(int start, int end)
    {
        var startf = start;
        var endf = end;
        // Count-up time is 0.1 s per star, capped at 1.5 s with the defaults: 5 stars take 0.5 s
        // and 30 stars take 1.5 s.
        var time = Mathf.Min(starCountUpTimeMax, (endf - startf) * starCountUpPerStar);
        
        StartCoroutine(
            Anim.interp(
                time,
                starCountUpDelay, Anim.Modes.Linear,
                pct => {
                    float thisf = Mathf.Lerp(startf, endf, pct);
                    starLabel.text = Mathf.RoundToInt(thisf).commaSep();
                },
                onDone: () => {
                    // Just in case - sometimes it ends exactly on one off when time 
                    // isn't an even multiple of float rounding errors, so let's not
                    // risk leaving it at an incorrect value.
                    starLabel.text = end.commaSep();
                }
            )
        );
    }
    
    public void showLevel(IGameControllerDelegate gameDel, int starsWon, bool didWin)
    {
        gameDelegate = gameDel;

        setLevelLabels(starsWon, didWin);
        
        background.GetComponent<CanvasGroup>().alpha = 1f;
        // While a forced video is playing, interactable keeps its value until the video's callback
        // sets it. Otherwise it becomes true here.
        interactable = !checkAndShowAds() || interactable;
    }

    private void setEndlessLabels(int starsWon, int score, int highScore)
    {
        modeParent.Deactivate();
        endlessParent.Activate();

        var starSum = Inventory.Instance.getCurrency(Inventory.Currency.Stars);
        
        var starsPrev = starSum - starsWon;
        
        animateStarLabel(starsPrev, starSum);
        
        starLabel.text = starsPrev.commaSep();

        scoreLabel.text = score.commaSep();
        highScoreLabel.text = highScore.commaSep();
        
        // If we ever show the summary screen in a situation without level
        // completed, we can just revert to not showing the ad button at that
        // point. That's better than showing the ad button potentially prematurely,
        // since there's no way to hide it again - plus it'll disappear long before
        // the player actually reads the whole summary screen.
        rewardBtn.Deactivate();
        skipBtn.Deactivate();
        // In endless mode the reward button appears as soon as rewarded video is allowed, without
        // waiting for a ready check.
        if(AdModel.Instance.canShowRewardedVideo()){
            showVideoButton(rewardBtn, rewardScaler, true);
        }
    }

    public void showEndless(IGameControllerDelegate gameDel, int starsWon, int finalScore, int highScore)
    {
        gameDelegate = gameDel;

        setEndlessLabels(starsWon, finalScore, highScore);
        
        background.GetComponent<CanvasGroup>().alpha = 1f;
        interactable = !checkAndShowAds() || interactable;
    }

    private bool checkAndShowAds()
    {
        // Returns true when an interstitial video is shown. Its callback re-enables input, hides
        // the blocker and reloads the next video and the banner.
        if (AdModel.Instance.shouldShowVideo())
        {
            AdBannerController.disableBanner();
            AdModel.Instance.showVideo("GameOver", success => {
                interactable = true;
                TransitionView.HideBlocker();
                AdModel.Instance.loadVideo();
                AdBannerController.enableBanner();
            });

            return true;
        }
        else
        {
            // Alternate between banner and reward vid to load next
            if (loadBannerNotReward)
            {
                // The flag is static, so the alternation carries over from one summary screen to
                // the next.
                loadBannerNotReward = false;
                
                if (AdModel.Instance.loadNewBanner(false)) {
                    // We loaded a banner; let's try to load a reward video then.
                    if (AdModel.Instance.loadRewardVideo()) {
                        // That reward video load call will wait (in the background) until the
                        // banner load call finishes so we can start a video load, too (it'll 
                        // wait until the reward video load finishes).
                        AdModel.Instance.loadVideo();
                    }
                }
            }
            else
            {
                loadBannerNotReward = true;
                
                if (AdModel.Instance.loadRewardVideo()) {
                    // We loaded a reward video; let's try to load a row banner then.
                    if (AdModel.Instance.loadVideo()) {
                        // That video banner load call will wait (in the background) until the
                        // reward vid finishes so we can start a banner load, too.
                        AdModel.Instance.loadNewBanner(false);
                    }
                }
            }

            // The blocker is hidden here because no video callback will hide it on this path.
            TransitionView.HideBlocker();

            return false;
        }
    }
    
    public void hide(bool animated)
    {
        if (animated)
        {
            StartCoroutine(
                Anim.fadeOut(
                    background,
                    0.3f, 0f, Anim.Modes.EaseInOut,
                    () => {
                        gameObject.Deactivate();
                    }
                )
            );
        }
        else
        {
            // A non-animated hide first stops running coroutines, including any pending delayed
            // skip to the next level.
            StopAllCoroutines();
            gameObject.Deactivate();
        }
    }
    
    public void saveGame(){
        if (interactable)
        {
            hide(true);
            if(gameDelegate != null){
                gameDelegate.saveGame();
            }
        }
    }
    
    public void newGame(){
        if (interactable)
        {
            interactable = false;
            if(gameDelegate != null){
                gameDelegate.newGame();
            }
        }
    }
    
    public void newSolvableGame(){
        if (interactable)
        {
            hide(true);
            interactable = false;
            if(gameDelegate != null){
                gameDelegate.newSolvableGame();
            }
        }
    }
    
    public void exitGame(bool returnToLevels){
        if (interactable)
        {
            interactable = false;
            if(gameDelegate != null){
                gameDelegate.exitGame(returnToLevels);
            }
        }
    }
    
    /* called by the FAILED restart button */
    public void restartGame(){
        if (interactable)
        {
            hide(true);
            interactable = false;
            if(gameDelegate != null){
                gameDelegate.restartGame();
            }
        }
    }

    public void watchRewardVideo()
    {
        MasterAudioModel.playButtonTap();

        if (interactable)
        {
            // Stays false until the video completes or is skipped, which blocks the other buttons
            // in the meantime.
            interactable = false;
            
            TransitionView.ShowRewardVideo(
                "EarnStars",
                
                completedListener: () => {
                    AdModel.Instance.loadRewardVideo();
                    interactable = true;

                    // The total is read before and after earning, so the count-up covers exactly
                    // the bonus, whatever starMultiplier returns.
                    var stars = Inventory.Instance.getCurrency(Inventory.Currency.Stars);

                    var bonus = Inventory.Instance.starMultiplier(30);
                    Inventory.Instance.earn(Inventory.Currency.Stars, bonus);

                    var starsBonus = Inventory.Instance.getCurrency(Inventory.Currency.Stars);
                    AchieveStats.Instance.increment(AchieveStatsKey.EarnStarsByAd, bonus);

                    hideVideoButton(rewardBtn, rewardScaler, true);

                    // Trigger flying star micro-animations
                    for(int i=0; i<30; i++){
                        var inst = Instantiate(starSpriteBase, rewardBtn.transform.parent);
                        var rand = UnityEngine.Random.insideUnitCircle*100f;
                        inst.transform.localPosition = rewardBtn.transform.localPosition + new Vector3(rand.x, rand.y, 0f);
                        inst.Activate();
                    }

                    animateStarLabel(stars, starsBonus);
                }, 
                skipListener: () => {
                    interactable = true;
                });
        }
    }

    public void watchSkipVideo(){
        MasterAudioModel.playButtonTap();
        if (interactable)
        {
            interactable = false;
            
            TransitionView.ShowRewardVideo(
                "SkipLevel",
                
                completedListener: () => {
                    AdModel.Instance.loadRewardVideo();
                    // Kept false so that no button can act before the delayed move on;
                    // skipToNextLevel sets it back to true for newGame.
                    interactable = false;

                    // Give the player the benefit - unlock the next level, show them a win.
                    // (The win will proceed to the next level in the background.)
                    ProgressModel.Instance.setLevelOpen(AppModel.ActiveMode, AppModel.ActiveDifficulty, AppModel.ActiveLevel+1);
                    ProgressModel.Instance.requestSave();
                    ProgressModel.Instance.save(false);

                    AchieveStats.Instance.increment(AchieveStatsKey.SkipByAd, 1);
                    
                    hideVideoButton(skipBtn, skipScaler, true);
                    retryBtn.Deactivate();
                    nextBtn.Activate();
                    modeNameBanner.color = colorSkip;
                    didWinLabel.text = "SKIPPED";
                    
                    Action toNextLevel = () => { skipToNextLevel(); };
                    // After 1 s the summary moves on as if a new game had been requested.
                    StartCoroutine(Anim.delay(1f, toNextLevel));
                }, 
                skipListener: () => {
                    interactable = true;
                });
        }
    }
    
    private void skipToNextLevel(){
        Debug.Log("!!! Skip to next level");
        interactable = true;
        newGame();
    }
    
    /// <summary>
    /// The idle scaler is paused during the pop-in and only started once the scale reaches 1.
    /// </summary>
    private void showVideoButton(GameObject which, AnimAutoBase whichScaler, bool animated){
        which.Activate();
        if(animated){
            if(whichScaler != null){
                whichScaler.enabled = false;
            }
            StartCoroutine(Anim.scale(which.transform, 0f, 1f, rewardAnimTime, 0f, rewardAnimMode, () => {
                if(whichScaler != null){
                    whichScaler.enabled = true;
                    whichScaler.play();
                }
            }));
        }
        else if(whichScaler != null) {
            whichScaler.enabled = true;
            whichScaler.play();
        }
    }
    
    /// <summary>
    /// Shrinks the button to zero over 0.3 s and then deactivates it. The scaler is re-enabled once
    /// the shrink finishes.
    /// </summary>
    private void hideVideoButton(GameObject which, AnimAutoBase whichScaler, bool animated){
        if(which == null){
            return;
        }
        
        if(animated){
            if(whichScaler != null){
                whichScaler.enabled = false;
            }
            StartCoroutine(Anim.scale(which.transform, 1f, 0f, 0.3f, 0f, Anim.Modes.EaseIn, () => {
                if(whichScaler != null){
                    whichScaler.enabled = true;
                }
                which.gameObject.Deactivate();
            }));
        }
        else{
            which.gameObject.Deactivate();
        }
    }

}
