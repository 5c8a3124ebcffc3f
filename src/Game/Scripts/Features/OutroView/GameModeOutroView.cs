/*
 * Overlay played during a game-mode outro. Awake hides it. show activates the display and either
 * runs the animated sequence or calls onDone at once. The sequence scales the view in, shows the
 * star and a cover, and slides the cover off to the right. It then calls onDone, waits hideDelay,
 * fades out the done label and the display, and deactivates the object.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Tether;

public class GameModeOutroView : MonoBehaviour {
    public Transform        mTransform;
    public GameObject       displayParent;
    public GameObject       doneLabel;
    public GameObject       nextLabel;
    public GameObject       lastLabel;
    public Transform        animStar;
    public Transform        coverParent;
    
    public float            showTime = 0.4f;
    public float            showDelay = 0.2f;
    public Anim.Modes       showMode = Anim.Modes.EaseOut;
    
    public float            hideTime = 0.4f;
    public Anim.Modes       hideMode = Anim.Modes.EaseIn;
    
    public float            nextLabelDelay = 1f;    // if a page is not the last
    public float            hideDelay = 1f;         // if a page is the last

    public float            starTime = 0.5f;
    public Anim.Modes       starMode = Anim.Modes.Spring;
    
    public float            coverTime = 2f;
    public Anim.Modes       coverMode = Anim.Modes.EaseIn;
    
    void Awake(){
        // mTransform is overwritten here whatever the inspector held, since the sequence scales
        // it.
        mTransform = transform;
        hide();
    }
    
    public void show(bool animated, bool isLast, Action onDone){
        displayParent.Activate();

        // Without animation, onDone runs immediately and the display stays up.
        if(animated){
            StartCoroutine(showWithStars(isLast, onDone));
        }
        else if(onDone != null){
            onDone();
        }
    }
    
    private IEnumerator showWithStars(bool isLast, Action onDone){
        float fadeTime = 0.3f;

        // Alpha, cover position and label scale are reset because a previous run faded and shrank
        // them.
        doneLabel.setAlpha(1f);
        nextLabel.setAlpha(0f);
        
        coverParent.gameObject.Deactivate();
        
        coverParent.localPosition = Vector3.zero;
        
        doneLabel.transform.localScale = Vector3.one;
        
        StartCoroutine(Anim.fadeIn(displayParent, fadeTime, 0f, Anim.Modes.EaseInOut));
        StartCoroutine(Anim.scale(mTransform, 0f, 1f, showTime, 0f, showMode));
        // Waits the scale-in plus a pause, 0.4 + 0.2 = 0.6 s with the defaults.
        yield return new WaitForSeconds(showTime + showDelay);
    
        animStar.gameObject.Activate();
        coverParent.gameObject.Activate();
        
        yield return new WaitForSeconds(starTime);
        
        StartCoroutine(Anim.localMove(coverParent, Vector3.zero, Vector3.right * Screen.width, coverTime, 0f, coverMode));
        yield return new WaitForSeconds(coverTime);
        
        // onDone fires once the cover is off screen, before the view has faded away.
        if(onDone != null) onDone();
        
        yield return new WaitForSeconds(hideDelay);
        
        StartCoroutine(Anim.fadeOut(doneLabel, fadeTime, 0f, Anim.Modes.EaseInOut));
        StartCoroutine(Anim.scale(doneLabel.transform, 1f, 0f, showTime, 0f, showMode));
        
        // With the defaults, 0.4 − 0.3 gives a 0.1 s delay, so the display fade ends hideTime
        // after the label starts fading; a fadeTime longer than hideTime clamps the delay to zero.
        var fadeDelay = Mathf.Max(0f, hideTime - fadeTime);
        
        StartCoroutine(Anim.fadeOut(displayParent, fadeTime, fadeDelay, Anim.Modes.EaseInOut, ()=>{ gameObject.Deactivate(); }));
    }
    
    public void hide(){
        gameObject.Hide();
    }
}
