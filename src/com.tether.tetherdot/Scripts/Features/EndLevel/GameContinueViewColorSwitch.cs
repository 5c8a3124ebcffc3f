/*
 * Countdown panel that offers to continue, continue instantly for a cost, or cancel. show stores
 * the three callbacks, resets the timer and texts, and activates the panel. Update then counts
 * down each frame and calls cancel when time runs out. Each button handler plays a tap, runs its
 * callback if one is set, and deactivates the panel.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using System;
using Tether;

public class GameContinueViewColorSwitch : MonoBehaviour {
    public Image                    radialFill;
    public float                    countdownTime;
    public Text                     countdownText;
    public Text                     instantCostText;

    protected Action                onContinue;
    protected Action                onCancel;
    protected Action                onInstant;
    protected float				    elapsedCountdownTime = 0f;

    // Use this for initialization
    void Start () {
    }

    public void show(Action continueAction, Action cancelAction, Action instantAction, int cost){
        onContinue = continueAction;
        onCancel = cancelAction;
        onInstant = instantAction;
        // Resetting the timer means a reshown panel starts a full countdown.
        elapsedCountdownTime = 0f;
        
        if (instantCostText != null) {
            instantCostText.text = cost.ToString();
        }
        
        if (countdownText != null) {
            countdownText.text = countdownTime.ToString();
        }
        
        if (radialFill != null) {
            radialFill.fillAmount = 1f;
        }
        // Activation comes last, so Update only starts ticking once the callbacks and timer are
        // set.
        Extensions.Activate(gameObject);
    }

    public void continueGame(){
        MasterAudioModel.playButtonTap();
        if(onContinue != null){
            onContinue();
        }
        Extensions.Deactivate(gameObject);
    }

    public void instantContinueGame(){
        MasterAudioModel.playButtonTap();
        if(onInstant != null){
            onInstant();
        }
        Extensions.Deactivate(gameObject);
    }

    public void cancel(){
        MasterAudioModel.playButtonTap();
        if(onCancel != null){
            onCancel();
        }
        Extensions.Deactivate(gameObject);
    }

    void Update () {
        elapsedCountdownTime += Time.deltaTime;
        
        // The value is rounded up: with countdownTime 5 and 4.2 s elapsed, 0.8 remains and "1" is
        // shown, so "0" appears only when time is up.
        var ceiling = Math.Ceiling((double)(countdownTime - elapsedCountdownTime)).ToString("N0");
        // The text is reassigned only when the shown whole-second value changes.
        if(countdownText.text != ceiling)
            countdownText.text = ceiling;
        
        // Drains linearly from 1 to 0: 2.5 s into a 5 s countdown gives 0.5.
        radialFill.fillAmount = 1f - (elapsedCountdownTime / countdownTime);
        
        // cancel deactivates the panel, which stops Update, so the timeout calls onCancel only
        // once.
        if(elapsedCountdownTime >= countdownTime) cancel();
    }

}
