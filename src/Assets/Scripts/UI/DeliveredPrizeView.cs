/*
 * Shows the prize the wheel just awarded and lets the player claim it. show stores the controller
 * and entry, activates the panel and fades it in over 0.3 seconds, fills label, body and icon by
 * slot type, then reports the entry through preClaimPrize before any claim can happen. Every child
 * button is disabled at once and re-enabled 0.4 seconds later by a coroutine. claimPrize plays a
 * tap sound, hands the stored entry to the controller and hides the panel.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

using Tether;
using Extensions = Tether.Extensions;

public class DeliveredPrizeView : MonoBehaviour {
	public GameObject visibleParent;
	public Text label;
	public Text bodyText;

	public GameObject itemParent;
	public Image itemIcon;

	private IPrizeWheelControllerDelegate prizeWheel;
	private PrizeWheelEntry prizeEntry;

	private Button[] buttons;

	public void hide() {
		visibleParent.Deactivate();
	}

	public void show(IPrizeWheelControllerDelegate controller, PrizeWheelEntry entry) {
		prizeEntry = entry;
		prizeWheel = controller;

		visibleParent.Activate();

		StartCoroutine(Anim.fadeIn(visibleParent, 0.3f));
		setSlotType();

		prizeWheel.preClaimPrize(prizeEntry);

		// so used to clicking the spin button that the player may accidentally claim prize
		disableAllButtons();
		StartCoroutine(waitToEnableButtons());
	}

	private void disableAllButtons() {
		// Passing true also collects buttons under inactive objects, and the array is kept so
		// waitToEnableButtons re-enables exactly the same buttons.
		buttons = gameObject.GetComponentsInChildren<Button>(true);
		foreach(Button b in buttons) {
			b.enabled = false;
		}
	}

	private IEnumerator waitToEnableButtons() {
		yield return new WaitForSeconds(0.4f);

		foreach(Button b in buttons) {
			b.enabled = true;
		}
	}

	private void setSlotType() {
		// Slot types other than these three leave label, body text and icon as an earlier show set
		// them.
		switch(prizeEntry.slotType) {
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

	private void setupRandomItem() {
		itemParent.Activate();

		label.text = "NEW BALL";
		bodyText.text = " ";
		itemIcon.sprite = prizeWheel.getBallIcon();
	}

	private void setupExclusiveItem() {
		itemParent.Activate();

		label.text = "EXCLUSIVE";
		bodyText.text = " ";
		itemIcon.sprite = prizeWheel.getSlotIcon(prizeEntry);
	}

	private void setupMerchandise() {
		itemParent.Deactivate();

		label.text = "MERCH CODE";
		bodyText.text = prizeEntry.itemId;
	}

	public void claimPrize() {
		MasterAudioModel.playButtonTap();
		prizeWheel.claimPrize(prizeEntry);
		hide();
	}
}
