/*
 * Fixed row of store item views. activateSlot shows and returns the view at a slot, or returns
 * null outside 0 to maxItems()-1.
 */
using UnityEngine;
using UnityEngine.UI;

using Tether;

public class StoreItemRow : MonoBehaviour {
	public StoreItemView[] itemViews;

	public int maxItems() {
		return itemViews.Length;
	}

	public void clear() {
		for(int i = 0; i < itemViews.Length; i++) {
			itemViews[i].hide();
		}
	}

	public StoreItemView activateSlot(int slot) {
		if (slot >= 0 && slot < itemViews.Length) {
			itemViews[slot].gameObject.Activate();
			return itemViews[slot];
		}
		return null;
	}
}
