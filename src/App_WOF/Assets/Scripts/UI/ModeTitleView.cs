/*
 * Shows a mode title spelled one character per Text in letters and a three-character level number
 * in digits, and controls the opacity of the whole group through one alpha setter. show, unhide
 * and hide keep the visible flag and the opacity in step, and hide can fade everything out before
 * deactivating the object. show also caches any AnimAutoColorCycle children, so later alpha
 * changes reach them as well. setColor swaps only the RGB and keeps each element's current alpha.
 */
using UnityEngine;
using UnityEngine.UI;
using Tether;

public class ModeTitleView : MonoBehaviour {
	public UnityEngine.UI.Text[] letters;
	public UnityEngine.UI.Text[] digits;
	public SpriteRenderer[] sprites;

	private bool hasShown = false;
	private AnimAutoColorCycle[] colorCyclers;

	public bool setTitleName = true;
	public float fadeDelay = 1f;
	public float fadeTime = 0.5f;

	public void show (string title, int level) {
		this.hasShown = true;

		if (digits != null && digits.Length >= 3) {
			// The displayed level is one more than the passed index, padded to three characters.
			// Only the first three characters are copied, one per digit Text.
			string thisLevel = Formatter.padLeft(level + 1, 3);

			digits[0].text = thisLevel[0].ToString();
			digits[1].text = thisLevel[1].ToString();
			digits[2].text = thisLevel[2].ToString();
		}

		if (setTitleName && letters != null) {
			int titleLen = title.Length;
			// Each title character goes into the letter at the same index, so the title must be no
			// longer than letters. Letters past its end are deactivated.
			for (int k = 0; k < titleLen; k++) {
				letters[k].gameObject.Activate();
				letters[k].text = title[k].ToString();
			}

			for (int k = titleLen; k < letters.Length; k++) {
				letters[k].gameObject.Deactivate();
			}
		}

		this.colorCyclers = this.gameObject.GetComponentsInChildren<AnimAutoColorCycle>();

		setAlpha(1f);
	}

	public bool isVisible () {
		return this.hasShown;
	}

	public void unhide () {
		this.hasShown = true;
		setAlpha(1f);
	}

	public void hide (bool animated = false) {
		// hasShown is cleared before any fade starts, so isVisible already reports false while an
		// animated hide is still fading out.
		this.hasShown = false;

		if (!animated) {
			this.gameObject.Deactivate();
		} else {
			StartCoroutine(Anim.interp(this.fadeTime, this.fadeDelay, Anim.Modes.Linear, 
				delegate (float pct) {
					setAlpha(1f - pct);
				},
				null,
				delegate () {
					this.gameObject.Deactivate();
				}
			));
		}
	}

	private void setAlpha (float alpha) {
		for (int k = 0; k < letters.Length; k++) {
			if (letters[k] != null) {
				letters[k].color = letters[k].color.alpha(alpha);
			}
		}

		for (int k = 0; k < digits.Length; k++) {
			if (digits[k] != null) {
				digits[k].color = digits[k].color.alpha(alpha);
			}
		}

		for (int k = 0; k < sprites.Length; k++) {
			sprites[k].color = sprites[k].color.alpha(alpha);
		}

		if (this.colorCyclers != null) {
			for (int k = 0; k < this.colorCyclers.Length; k++) {
				if (this.colorCyclers[k] != null) {
					this.colorCyclers[k].setAlpha(alpha);
				}
			}
		}
	}

	public void setColor(Color newColor) {
		for (int k = 0; k < letters.Length; k++) {
			if (letters[k] != null) {
				letters[k].color = newColor.alpha(letters[k].color.a);
			}
		}

		for (int k = 0; k < digits.Length; k++) {
			if (digits[k] != null) {
				digits[k].color = newColor.alpha(digits[k].color.a);
			}
		}

		for (int k = 0; k < sprites.Length; k++) {
			sprites[k].color = newColor.alpha(sprites[k].color.a);
		}
	}
}
