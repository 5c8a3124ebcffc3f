/*
 * Store tile for a ball. After the base store setup it puts the ball sprite on both the owned and
 * for-sale faces, shows the trail badge for special balls, and either places a trail preview under
 * unitTrailParent or clears the previews already there.
 */
using UnityEngine;
using UnityEngine.UI;

public class BallItemView : StoreItemView {
	public Image unitImage;
	public Image unitImageForSale;

	public Transform unitTrailParent;
	public GameObject unitHasTrailIcon;

	public override void show(IStoreDelegate newDel, Tether.Inventory.InventoryItem baseItem, bool isActive) {
		base.show(newDel, baseItem, isActive);

		CustomBallModel.BallItem item = baseItem as CustomBallModel.BallItem;
		unitImage.sprite = item.sprite;
		unitImageForSale.sprite = item.sprite;

		if (unitHasTrailIcon != null) {
			unitHasTrailIcon.SetActive(item.isSpecial);
		}

		if (item.storeTrailPrefab != null) {
			GameObject tInst = Instantiate(item.storeTrailPrefab);
			tInst.transform.SetParent(unitTrailParent, false);
			tInst.transform.localPosition = Vector3.zero;
		}
		else if (unitTrailParent.childCount > 0) {
	        // Backward iteration keeps the indices valid while children are detached. Detaching
	        // before Destroy removes each child from the parent right away, because Destroy only
	        // finishes at the end of the frame.
	        for (int i = unitTrailParent.childCount-1; i >= 0; --i) {
	            Transform child = unitTrailParent.GetChild(i);
				child.SetParent(null);
	            Destroy(child.gameObject);
			}
		}
	}
}
