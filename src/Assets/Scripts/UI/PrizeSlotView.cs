/*
 * Draws one slice of the prize wheel for a single entry. show rotates the slice by the given
 * angle, then setSlotType colours it from the controller, using the background colour for the
 * slice and the foreground colour for the count. It then turns on one content group: star count,
 * ball icon or merchandise marker. Random and exclusive items look the same here, since both use
 * the controller's slot icon.
 */
using UnityEngine;
using UnityEngine.UI;
using Tether;
using Extensions = Tether.Extensions;

public class PrizeSlotView : MonoBehaviour {
	public GameObject visibleParent;
	public Image slice;

	public GameObject bigStarParent;
	public GameObject starParent;

	public GameObject countParent;
	public GameObject ballParent;
	public GameObject merchParent;

	public int smallTextSize = 44;
	public int largeTextSize = 60;

	public Text countText;
	public Image itemIcon;

	private IPrizeWheelControllerDelegate prizeWheel;
	private PrizeWheelEntry prizeEntry;

	public void hide() {
		visibleParent.Deactivate();
	}

	public void show(IPrizeWheelControllerDelegate controller, PrizeWheelEntry entry, float angle) {
		prizeEntry = entry;
		prizeWheel = controller;

		visibleParent.Activate();
		// Only z is set, so any x or y rotation on visibleParent is reset to 0.
		visibleParent.transform.localEulerAngles = new Vector3(0,0,angle);

		setSlotType();
	}

	private void setSlotType() {
		Color fgColor = prizeWheel.getFGColor(prizeEntry);

		slice.color = prizeWheel.getBGColor(prizeEntry);
		countText.color = fgColor;

		switch(prizeEntry.slotType) {
			case PrizeSlotType.StarOdd:
			case PrizeSlotType.StarEven:
				setupStarSlot(fgColor);
				break;

			case PrizeSlotType.RandomItem:
				setupRandomItem();
				break;

			case PrizeSlotType.ExclusiveItem:
				setupExclusiveItem();
				break;

			case PrizeSlotType.Merchandise:
				setupMerchandise();
				break;
		}
	}

	private void setupStarSlot(Color fgColor) {
		// Counts above 75 add the big star, and the large font is used only from 76 to 99 because
		// three digits need the small size. With the default sizes, 50 gives size 44 and no big
		// star, 80 gives a big star at size 60, and 120 gives a big star at size 44.
		if (prizeEntry.starCount > 75) {
			bigStarParent.Activate();
			if (prizeEntry.starCount > 99) {
				countText.fontSize = smallTextSize;
			}
			else {
				countText.fontSize = largeTextSize;
			}
		}
		else {
			bigStarParent.Deactivate();
			countText.fontSize = smallTextSize;
		}

		countText.text = prizeEntry.starCount.ToString();
		starParent.Activate();
		countParent.Activate();

		ballParent.Deactivate();
		merchParent.Deactivate();

		var bigStar = bigStarParent.GetComponentInChildren<Image>();
		if (bigStar != null) {
			// Takes only RGB from the foreground colour and keeps the image's own alpha, so a
			// translucent star stays translucent.
			bigStar.color = new Color(fgColor.r, fgColor.g, fgColor.b, bigStar.color.a);
		}

		var littleStar = starParent.GetComponentInChildren<Image>();
		if (littleStar != null) {
			littleStar.color = new Color(fgColor.r, fgColor.g, fgColor.b, littleStar.color.a);
		}
	}

	private void setupRandomItem() {
		bigStarParent.Deactivate();
		starParent.Deactivate();
		countParent.Deactivate();

		ballParent.Activate();
		merchParent.Deactivate();

		itemIcon.sprite = prizeWheel.getSlotIcon(prizeEntry);
	}

	private void setupExclusiveItem() {
		bigStarParent.Deactivate();
		starParent.Deactivate();
		countParent.Deactivate();

		ballParent.Activate();
		merchParent.Deactivate();

		itemIcon.sprite = prizeWheel.getSlotIcon(prizeEntry);
	}

	private void setupMerchandise() {
		bigStarParent.Deactivate();
		starParent.Deactivate();
		countParent.Deactivate();

		ballParent.Deactivate();
		merchParent.Activate();
	}
}
