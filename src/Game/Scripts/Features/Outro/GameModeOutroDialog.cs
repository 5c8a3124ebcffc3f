/*
 * End-of-run dialog that reports the goal and the player's star balance. show fills the texts and
 * shows the balance without the stars just earned. When the dialog is animated and stars were
 * earned, it plays its own sequence: fade and scale in, slide a star to the centre, then pop the
 * balance and show the full total. Otherwise it falls back to the base dialog's show.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;
using Tether;

public class GameModeOutroDialog : AlertDialog {

    public Text         goalSummary;
    public Text         starBalance;
    public Transform    balanceParent;
    public Transform    animStar;
    public TrailRenderer  starTrail;

    private int         starsEarned;
    private int         starsCurrent;
    
    public float                    starTime = 0.5f;
    public Anim.Modes               starMode = Anim.Modes.Spring;
    
    public float                    coverTime = 2f;
    public Anim.Modes               coverMode = Anim.Modes.EaseIn;
    
    public void show(bool animated, bool isLast, int earned, string goalStr){
        starsEarned = earned;
        gameObject.SetActive(true);
        // Once shown is set, a further call only updates starsEarned and activates the object;
        // texts and animation are not redone.
        if(shown) return;
        
        animStar.gameObject.Activate();
        // The star starts one screen width to the left so it begins off screen before sliding in.
        animStar.localPosition = Vector3.left * Screen.width;
        starTrail.Clear();
        starTrail.sortingLayerName = "fx_over";
        
        goalSummary.text = goalStr;
        starsCurrent     = Inventory.Instance.getCurrency(Inventory.Currency.Stars);
        // Inventory already includes the earned stars, so they are subtracted and the result
        // clamped at zero: 120 held with 20 earned shows 100, later replaced by 120.
        starBalance.text = Mathf.Max(0, starsCurrent - starsEarned).commaSep();

		if(animated && starsEarned > 0) {
			// shown is set here because this path never calls base.show.
			shown = true;
            StartCoroutine(showWithStars(isLast));
        }
		else {
            base.show(animated);
        }
    }
    
    public override void hide(bool animated)
    {
        base.hide(animated);
    }
    
    private IEnumerator showWithStars(bool isLast) {
        StartCoroutine(Anim.fadeIn(gameObject, animSpeed, 0f, Anim.Modes.EaseInOut));
        StartCoroutine(Anim.scale(dialogTransform, scaleMin,  1f, animSpeed, 0f, Anim.Modes.EaseOut));
        yield return new WaitForSeconds(animSpeed);
        
        animStar.gameObject.Activate();
        StartCoroutine(Anim.localMove(animStar, animStar.localPosition, Vector3.zero, coverTime, 0f, coverMode));
        
		// Waits for the slide to end before hiding the star and revealing the new total.
		yield return new WaitForSeconds(coverTime);
        animStar.gameObject.Deactivate();

        StartCoroutine(Anim.scale(balanceParent, 1.5f, 1f, starTime, 0f, starMode));
        starBalance.text = starsCurrent.commaSep();
    }
}
