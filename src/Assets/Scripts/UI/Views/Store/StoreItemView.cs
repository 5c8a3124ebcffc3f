/*
 * Base store tile shared by the ball and scheme tiles. show stores the delegate, item id and
 * price, then picks one of four panels. Owned items show the purchased panel; any other item
 * follows its availability and shows the sale, prize or achievement reward panel. The request
 * methods pass this tile to the stored delegate, so show must run before any of them.
 */
using UnityEngine;
using UnityEngine.UI;

using Tether;

public class StoreItemView : MonoBehaviour {
	public GameObject visibleParent;

	public string itemID;
	public Text priceText;

	public GameObject purchasedParent;
	public GameObject forSaleParent;
	public GameObject prizeParent;
	public GameObject rewardParent;

	public Image activeHighlight;
	public Color colorActive = Colors.storeBlue(1.0f);
	public Color colorInactive = Colors.storeGreen(1.0f);

	/// <summary>
	/// Protected so subclasses can read ownership; show and setPurchased set it, and isPurchased
	/// exposes it.
	/// </summary>
	protected bool purchased = false;
	private bool isActiveItem = false;
	private IStoreDelegate storeDelegate;

	public Image rewardBG;
	public Text rewardText;

	public void hide() {
		visibleParent.Deactivate();
	}

	public virtual void show(IStoreDelegate newDel, Tether.Inventory.InventoryItem baseItem, bool isActive) {
		storeDelegate = newDel;

		visibleParent.Activate();

		itemID = baseItem.itemID;
		priceText.text = baseItem.cost.brief("0");
		// Ownership overrides availability, so an owned prize or reward item still shows the
		// purchased panel.
		purchased = Inventory.Instance.checkItemOwned(baseItem.itemID);
		if (purchased) {
			setPurchased();
		}
		else {
			// An availability outside these cases leaves the panels as an earlier show set them.
			switch(baseItem.avail) {
				case Availability.Store:
					setForSale();
					break;
				case Availability.Prize:
				case Availability.Advent:
				case Availability.Exclusive:
					setPrize();
					break;
				case Availability.Achievement:
					setAchievement();
					break;
			}
		}
		setActiveItem(isActive);
	}

	public void setActiveItem(bool isActive) {
		isActiveItem = isActive;

		if (isActiveItem) {
			activeHighlight.color = colorActive;
		}
		else {
			activeHighlight.color = colorInactive;
		}
	}

	public void setForSale() {
		forSaleParent.Activate();
		purchasedParent.Deactivate();
		prizeParent.Deactivate();
		rewardParent.Deactivate();
	}

	public void setPurchased() {
		purchased = true;

		forSaleParent.Deactivate();
		purchasedParent.Activate();
		prizeParent.Deactivate();
		rewardParent.Deactivate();
	}

	public void setPrize() {
		forSaleParent.Deactivate();
		purchasedParent.Deactivate();
		prizeParent.Activate();
		rewardParent.Deactivate();
	}

	public void setAchievement() {
		forSaleParent.Deactivate();
		purchasedParent.Deactivate();
		prizeParent.Deactivate();

		rewardParent.Activate();

		// Looks up which mode rewards this item. With no entry, the reward panel is still shown
		// but its colours and text are left unchanged.
		var entry = ModeRewardsModel.Instance.findEntryByItemId(itemID);
		if (entry == null) return;

		string label = "missing " + itemID + "!";
		Color textColor = Color.black;
		Color bgColor = new Color(1.0f, 0.96f, 0.82f);
			
		if (entry != null) {
			label = AppModel.ModeName(entry.gameMode);
			textColor = GameModeModel.Instance.getFgColor(entry.gameMode);
			bgColor = GameModeModel.Instance.getBgColor(entry.gameMode);
		}

		rewardBG.color = bgColor;
		rewardText.color = textColor;
		rewardText.text = label;
	}

	public bool isPurchased() {
		return purchased;
	}

	public void requestPurchaseItem() {
		storeDelegate.requestPurchaseItem(this);
	}

	public void requestSetActive() {
		storeDelegate.requestSetActive(this);
	}

	public void requestPrizeWheel() {
		storeDelegate.requestPrizeWheel(this);
	}

	public void requestPrizePopup() {
		storeDelegate.requestPrizePopup(this, itemID);
	}

	public void requestProgressPopup() {
		storeDelegate.requestProgressPopup(this, itemID);
	}
}
