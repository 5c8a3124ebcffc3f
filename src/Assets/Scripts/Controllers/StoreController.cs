/*
 * On Start the star balance is shown and two sections are built: every ball across every
 * Availability value, then the schemes, each item placed in a row slot. A star purchase takes two
 * steps: requestPurchaseItem checks the balance and parks the item and its view, then
 * confirmPurchase buys, marks the view purchased and makes the item active. Money purchases and
 * the prize or progress popups are handed to other controllers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Tether;

// The store screen: lists the balls and the colour schemes in rows under their dividers, buys an item for
// stars (once confirmed), puts an owned item in use, and sells the in-app purchases through IAPController.
public class StoreController : MonoBehaviour, IStoreDelegate {
	public Transform listParent;
	public StoreDivider dividerPrefab;
	public StoreItemRow ballRowPrefab;
	public StoreItemRow schemeRowPrefab;

	public Text starsLabel;

	public StoreConfirmDialog confirmDialog;
	public StoreConfirmDialog purchaseFailDialog;
	public PrizeItemDialog prizeDialog;
	public ProgressItemDialog progressDialog;
	public SlidingAlertPanel purchaseFailPanel;

	private List<StoreItemView> views = new List<StoreItemView>();
	private Inventory.InventoryItem pendingItem;
	private StoreItemView pendingView;

	void Start() {
		showStars();

		// Enum.GetValues lists every Availability value, so the ball section joins each group's
		// balls in the enum's order.
		var balls = ((Availability[])Enum.GetValues(typeof(Availability))).SelectMany(a => CustomBallModel.Instance.getBalls(a));
		addSection("BALLS", Colors.switchPink(), ballRowPrefab, balls, CustomBallModel.Instance.getActiveBall());
		addSection("COLOR SCHEMES", Colors.switchBlue(), schemeRowPrefab, SchemeModel.Instance.getSchemes(), SchemeModel.Instance.getActiveScheme());
	}

	private void addSection(string label, Color color, StoreItemRow rowPrefab, IEnumerable<Inventory.InventoryItem> items, Inventory.InventoryItem activeItem) {
		Instantiate(dividerPrefab, listParent).show(label, color);

		StoreItemRow row = null;
		int slot = 0;
		foreach (var item in items) {
			// the free items of the store are everyone's from the start
			if (item.cost == 0 && item.avail == Availability.Store) {
				Inventory.Instance.grantItem(item);
			}
			// A new row is made for the first item and whenever the current row's slots are full;
			// with maxItems 4, the fifth item opens a second row at slot 0.
			if (row == null || slot == row.maxItems()) {
				row = Instantiate(rowPrefab, listParent);
				row.clear();
				slot = 0;
			}
			StoreItemView view = row.activateSlot(slot++);
			view.name = item.itemID;
			// The item counts as active only if it is the same object the model reports as active.
			view.show(this, item, item == activeItem);
			views.Add(view);
		}
	}

	private void showStars() {
		starsLabel.text = Inventory.Instance.getCurrency(Inventory.Currency.Stars).commaSep();
	}

	private Inventory.InventoryItem findItem(string itemID) {
		// Balls are looked up first, and a null result falls through to the schemes, so an ID
		// found in neither gives null.
		return (Inventory.InventoryItem)CustomBallModel.Instance.getItem(itemID) ?? SchemeModel.Instance.getItem(itemID);
	}

	private string itemKind(Inventory.InventoryItem item) {
		// Anything that isn't a ball is treated as a scheme, here and in setActive's cast.
		return item is CustomBallModel.BallItem ? "ball" : "color scheme";
	}

	private void setActive(Inventory.InventoryItem item) {
		if (item is CustomBallModel.BallItem) {
			CustomBallModel.Instance.setActiveBall((CustomBallModel.BallItem)item);
		}
		else {
			SchemeModel.Instance.setActiveScheme((SchemeModel.SchemeItem)item);
		}
		foreach (StoreItemView view in views) {
			// Matching on the runtime type keeps a ball's activation from unmarking the active
			// scheme, and the reverse.
			if (findItem(view.itemID).GetType() == item.GetType()) {
				view.setActiveItem(view.itemID == item.itemID);
			}
		}
	}

	// --- IStoreDelegate

	public void requestPurchaseItem(StoreItemView view) {
		MasterAudioModel.playButtonTap();

		var item = findItem(view.itemID);
		// This check only gives the early message; buyItem in confirmPurchase decides again on the
		// balance at that moment.
		if (Inventory.Instance.getCurrency(Inventory.Currency.Stars) < item.cost) {
			purchaseFailDialog.showFailedItem(StoreConfirmDialog.FailReason.StarFail, itemKind(item));
			return;
		}
		pendingItem = item;
		pendingView = view;
		confirmDialog.confirmPurchase(item.cost);
	}

	// the confirm dialog's yes
	public void confirmPurchase() {
		confirmDialog.hide();
		// pendingItem is cleared before buying, so a repeated yes after the first one does
		// nothing.
		if (pendingItem == null) return;

		var item = pendingItem;
		pendingItem = null;
		if (!Inventory.Instance.buyItem(item, Inventory.Currency.Stars, itemKind(item), true)) {
			purchaseFailDialog.showFailedItem(StoreConfirmDialog.FailReason.StarFail, itemKind(item));
			return;
		}
		pendingView.setPurchased();
		setActive(item);
		showStars();
	}

	public void requestSetActive(StoreItemView view) {
		MasterAudioModel.playButtonTap();

		if (view.isPurchased()) {
			setActive(findItem(view.itemID));
		}
	}

	public void requestPrizeWheel(StoreItemView view) {
		MasterAudioModel.playButtonTap();

		TransitionView.LoadScene(AppModel.PrizeWheelScene);
	}

	public void requestPrizePopup(StoreItemView view, string itemID) {
		MasterAudioModel.playButtonTap();

		prizeDialog.show(true);
	}

	public void requestProgressPopup(StoreItemView view, string itemID) {
		MasterAudioModel.playButtonTap();

		// Only items that ModeRewardsModel maps to a reward entry open the progress dialog; others
		// do nothing.
		var entry = ModeRewardsModel.Instance.findEntryByItemId(itemID);
		if (entry != null) {
			progressDialog.show(entry.gameMode, true);
		}
	}

	// --- purchases for money

	public void requestPurchaseIAP(IAPItem item) {
		MasterAudioModel.playButtonTap();

		IAPController.instance.BuyProduct(item, showStars, () => purchaseFailPanel.show(true), showStars);
	}

	public void goHome() {
		MasterAudioModel.playButtonTap();

		TransitionView.LoadScene(AppModel.HomeScene);
	}
}
