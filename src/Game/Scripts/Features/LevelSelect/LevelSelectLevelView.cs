/*
 * Renders one tile in the level-select grid and routes taps on it. setLevel stores the level's
 * state and chooses which icons and background colour to show. Locked tiles keep the locked look
 * unless they are the active daily challenge. Unlockable tiles wait for a rewarded video before
 * switching to their animated unlockable look. playLevel reads the fields setLevel stored, so
 * setLevel must run first; a tap then unlocks the level, bounces the lock icon, or starts the
 * level.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Tether;
using Tether.UI;

public class LevelSelectLevelView : MonoBehaviour {
    public Image                    bg;
    public GameObject               lockIcon;
    public GameObject               unlockableIcon;
    public Text                     levelLabel;
    public GameObject               doneCheck;
    public GameObject               starIcon;
	public GameObject				challengeBadge;
    public Color                    colorLocked;
    public Color                    colorUnlockable;
    public Color                    colorUnlocked;
    public Color                    colorDone;
    public AnimAutoScale            scaler;
    public AnimAutoColorGradient	unlockableColorAnim;
    
    private bool                    done;
    private bool                    locked;
    private bool                    unlockable;
	private bool					challenge;
    private GameModeModel.LevelDifficulty   difficulty;
    private int                     level;
    private int                     displayLevel;
    private bool                    waitingUnlockable;
    private System.Collections.IEnumerator runningScaleCoroutine;
    
    public void hide(){
        bg.enabled = false;
        doneCheck.Deactivate();
        starIcon.Deactivate();
        lockIcon.Deactivate();
        unlockableIcon.Deactivate();
        levelLabel.gameObject.Deactivate();
    }

    public void setLevel(GameModeModel.LevelDifficulty newDiff, int newDiffLevel, int newDisplayLevel, bool newLocked, bool newUnlockable, bool newDone){
        bg.enabled = true;

        done = newDone;
        difficulty = newDiff;
        level = newDiffLevel;
        displayLevel = newDisplayLevel;
        locked = newLocked;
        // A level only counts as unlockable while ads can be shown; otherwise it is handled as
        // plainly locked.
        unlockable = newUnlockable && AdModel.canShowAds();

        var mode = GameModeLevelSelectController.instance.currentMode;
        
		// Being the active challenge level overrides the lock in both setLevel and playLevel, so a
		// locked challenge level is drawn and played as open.
		challenge = ChallengeModel.Instance.isDailyChallengeActive() && ChallengeModel.Instance.isChallengeLevel(mode, newDiff, newDiffLevel);
        
        var showStarWhenUnlocked = false;
        if(mode == AppModel.Mode.Star || mode == AppModel.Mode.StarEndless){
            // In the two Star modes every fourth tile shows a star instead of its number:
            // displayLevel 3, 7 and 11 give remainder 3 and are labelled 4, 8 and 12.
            if(displayLevel % 4 == 3)
                showStarWhenUnlocked = true;
        }

        // displayLevel is zero-based, so the label adds one.
        levelLabel.text = (displayLevel+1).commaSep();
        challengeBadge.Deactivate();
        
        // Locked tiles hide both the number and the done check; only the lock, unlockable or star
        // icon remains.
        if(locked && !challenge){
            if(unlockable) {
                StartCoroutine(sequenceUnlockableIcon(showStarWhenUnlocked));
            }
            else {
                bg.color = colorLocked;
                scaler.enabled = false;
                unlockableColorAnim.enabled = false;
                if(showStarWhenUnlocked){ 
                    starIcon.Activate();
                } else {
                    lockIcon.Activate();
                    unlockableIcon.Deactivate();
                }
            }
            doneCheck.Deactivate();
            levelLabel.gameObject.Deactivate();
        }
        else {
            scaler.enabled = false;
            unlockableColorAnim.enabled = false;
            lockIcon.Deactivate();
            unlockableIcon.Deactivate();
            // The badge takes the place of the star and the number; the colour set here is
            // replaced by the done or not-done colour just below.
            if(challenge){
				challengeBadge.Activate();
                bg.color = colorUnlocked;
            }
            else if(showStarWhenUnlocked){
                starIcon.Activate();
            } else {
                levelLabel.gameObject.Activate();
            }
            
            if (done) {
                doneCheck.Activate();
                bg.color = colorDone;
            }
            else {
                doneCheck.Deactivate();
                bg.color = colorUnlocked;
            }
        }
    }
    
    /// <summary>
    /// Shows the plain locked look, then polls every 0.2 s until the ad model reports a rewarded
    /// video ready, reloading whenever a load has failed. It then swaps the lock for the unlockable
    /// icon (or the star when starred) and enables the scale and colour animations.
    /// waitingUnlockable stays true for the whole wait, which is what stops playLevel from
    /// unlocking early.
    /// </summary>
    private System.Collections.IEnumerator sequenceUnlockableIcon(bool starred) {
        lockIcon.Activate();
        unlockableIcon.Deactivate();
        starIcon.Deactivate();

        bg.color = colorLocked;
        scaler.enabled = false;
        unlockableColorAnim.enabled = false;
        
        waitingUnlockable = true;
        // The callback clears waitingUnlockable once a video is ready; if that has happened before
        // the loop is reached, the loop body never runs.
        AdModel.Instance.rewardVideoReady(x => waitingUnlockable = !x);
            
        while(waitingUnlockable){
            if(AdModel.Instance.didRewardedVideoFail()){
                Debug.LogWarning("Rewarded ad load timed out in level select; trying a new one");
                AdModel.Instance.loadRewardVideo();
            }
            yield return new WaitForSeconds(0.2f);
            AdModel.Instance.rewardVideoReady(x => waitingUnlockable = !x);
        }
        
        bg.color = colorUnlockable;
        scaler.enabled = true;
        unlockableColorAnim.enabled = true;
        lockIcon.Deactivate();
        if(starred){ 
            starIcon.Activate();
        } else {
            unlockableIcon.Activate();
        }
    }
    
    public void playLevel(){
        if(locked && !challenge){
            // While the tile is still waiting for a video, a tap falls through to the lock-icon
            // bounce instead of unlocking.
            if(unlockable && !waitingUnlockable){
                GameModeLevelSelectController.instance.tryUnlockLevel(difficulty, level);
            }
            else {
                // Stopping the previous bounce first keeps two scale coroutines from driving the
                // lock icon at once; the completion callback clears the reference when a bounce
                // ends on its own.
                if(runningScaleCoroutine != null){
                    StopCoroutine(runningScaleCoroutine);
                    runningScaleCoroutine = null;
                }
                var scaleTime = 1f;
                runningScaleCoroutine = Anim.scale(lockIcon.transform, 0f, 1f, scaleTime, 0f, Anim.Modes.Spring, ()=>{
                    runningScaleCoroutine = null;
                });
                StartCoroutine(runningScaleCoroutine);
            }
        }
        else {
			if(challenge){
				Analytics.track("ChallengeViaLevelSelect", Analytics.AnalyticsLevel.Minimal);
            }

            GameModeLevelSelectController.instance.playLevel(difficulty, level);
        }
    }
}
