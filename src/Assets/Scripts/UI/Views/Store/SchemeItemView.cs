/*
 * Store tile for a colour scheme. After the base store setup it copies the scheme's four colours
 * onto both the owned and for-sale swatches. Its name and back colour go onto whichever of those
 * optional elements are assigned.
 */
using UnityEngine;
using UnityEngine.UI;

using Tether;

public class SchemeItemView : StoreItemView {
	public Text nameElement;

	public Image colorBlueElement;
	public Image colorGoldElement;
	public Image colorPinkElement;
	public Image colorPurpleElement;

	public Text nameForSaleElement;
	public Image colorBlueForSaleElement;
	public Image colorGoldForSaleElement;
	public Image colorPinkForSaleElement;
	public Image colorPurpleForSaleElement;

	public Image colorBackElement;
	public Image colorBackForSaleElement;

	public GameObject nopeIcon;
	public GameObject purchasedInner;

	public override void show(IStoreDelegate newDel, Tether.Inventory.InventoryItem baseItem, bool isActive) {
		base.show(newDel, baseItem, isActive);

		SchemeModel.SchemeItem item = baseItem as SchemeModel.SchemeItem;
		if (nameElement != null) {
			nameElement.text = item.itemID;
		}
		if (nameForSaleElement != null) {
			nameForSaleElement.text = item.itemID;
		}

		// The eight swatch images have no null checks and must all be assigned, unlike the name
		// and back elements.
		colorBlueElement.color = item.blueColor;
		colorGoldElement.color = item.goldColor;
		colorPinkElement.color = item.pinkColor;
		colorPurpleElement.color = item.purpleColor;

		colorBlueForSaleElement.color = item.blueColor;
		colorGoldForSaleElement.color = item.goldColor;
		colorPinkForSaleElement.color = item.pinkColor;
		colorPurpleForSaleElement.color = item.purpleColor;

		if (colorBackElement != null) {
			colorBackElement.color = item.backColor;
		}
		if (colorBackForSaleElement != null) {
			colorBackForSaleElement.color = item.backColor;
		}

		// A zero-cost scheme shows the nope icon in place of the purchased inner content; any
		// other cost shows the inner content and hides the icon.
		if (baseItem.cost == 0) {
			nopeIcon.Activate();
			purchasedInner.Deactivate();
		}
		else {
			nopeIcon.Deactivate();
			purchasedInner.Activate();
		}
	}
}
