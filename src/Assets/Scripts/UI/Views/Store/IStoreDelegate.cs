// What a store item view asks of the store screen when its buttons are pressed.
public interface IStoreDelegate {
	void requestPurchaseItem(StoreItemView view);
	void requestSetActive(StoreItemView view);
	void requestPrizeWheel(StoreItemView view);
	void requestPrizePopup(StoreItemView view, string itemID);
	void requestProgressPopup(StoreItemView view, string itemID);
}
