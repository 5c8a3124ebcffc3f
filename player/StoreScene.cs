// The store scene: the stars, the list (dividers and rows of ball and colour-scheme items, cloned from
// prefabs by StoreController), the in-app purchases, the back button and the store's dialogs (hidden).
using System;
using Tether;
using UnityEngine;
using UnityEngine.UI;

public static partial class Scenes
{
	/// <summary>
	/// Wires the list parent, stars label and prefabs into StoreController before its Awake. The
	/// dialogs, however, are assigned only after Add has returned and reactivated the Store object,
	/// so they are set after Awake. Each dialog's buttons are added as its children once it exists.
	/// </summary>
	static void BuildStore()
	{
		SceneKit.Make("IAP").AddComponent<IAPController>();

		var canvas = SceneKit.Make("Canvas");
		canvas.AddComponent<Canvas>();
		var ui = canvas.transform;
		var stars = SceneKit.Label("Stars", ui);
		var list = SceneKit.Make("List", ui).transform;

		// The divider is made with CreatePrefab rather than placed under the list. StoreController
		// receives it as dividerPrefab.
		var divider = SceneKit.Add<StoreDivider>(GameObject.CreatePrefab("Divider"), d =>
		{
			d.banner = SceneKit.Image("Banner", d.transform);
			d.bannerLabel = SceneKit.Label("Label", d.transform);
		});

		var store = SceneKit.Add<StoreController>(SceneKit.Make("Store"), s =>
		{
			s.listParent = list;
			s.starsLabel = stars;
			s.dividerPrefab = divider;
			s.ballRowPrefab = StoreRow("BallRow", BallView);
			s.schemeRowPrefab = StoreRow("SchemeRow", SchemeView);
		});

		// Adds one button per IAPItem value, named by the enum name. Each iteration's item is
		// captured separately, so each button requests its own purchase.
		foreach (IAPItem item in Enum.GetValues(typeof(IAPItem)))
			SceneKit.Button(item.ToString(), ui, () => store.requestPurchaseIAP(item));
		SceneKit.Button("Back", ui, () => store.goHome());

		// The wire callback adds the Cost label inside the dialog, and it becomes the dialog's
		// label.
		store.confirmDialog = StoreDialog<StoreConfirmDialog>("ConfirmDialog", ui, "BUY FOR", (d, t) => d.label = SceneKit.Label("Cost", t));
		SceneKit.Button("Yes", store.confirmDialog.transform, () => store.confirmPurchase());
		SceneKit.Button("No", store.confirmDialog.transform, () => store.confirmDialog.hide());
		store.purchaseFailDialog = StoreDialog<StoreConfirmDialog>("FailDialog", ui, "OOPS", (d, t) => d.label = SceneKit.Label("Message", t));
		SceneKit.Button("OK", store.purchaseFailDialog.transform, () => store.purchaseFailDialog.hide());
		// A null wire means this dialog gets only its CanvasGroup and title.
		store.prizeDialog = StoreDialog<PrizeItemDialog>("PrizeDialog", ui, "WIN THIS BALL ON THE PRIZE WHEEL", null);
		SceneKit.Button("Spin", store.prizeDialog.transform, () => store.prizeDialog.launchPrizeWheel());
		SceneKit.Button("Close", store.prizeDialog.transform, () => store.prizeDialog.hide());
		store.progressDialog = StoreDialog<ProgressItemDialog>("ProgressDialog", ui, "PLAY THIS MODE'S LEVELS TO WIN THIS BALL", (d, t) =>
		{
			d.modeBackdrop = SceneKit.Image("Backdrop", t);
			// modeBanner is an array holding a single image.
			d.modeBanner = new[] { SceneKit.Image("Banner", t) };
			d.modeLabel = SceneKit.Label("Mode", t);
		});
		SceneKit.Button("Play", store.progressDialog.transform, () => store.progressDialog.launchMode());
		SceneKit.Button("Close", store.progressDialog.transform, () => store.progressDialog.hide());
		// The purchase-failed panel uses the same dialog builder even though its type is
		// SlidingAlertPanel.
		store.purchaseFailPanel = StoreDialog<SlidingAlertPanel>("PurchaseFailed", ui, "PURCHASE FAILED. PLEASE TRY AGAIN LATER.", null);
		SceneKit.Button("OK", store.purchaseFailPanel.transform, () => store.purchaseFailPanel.hide());
	}

	/// <summary>
	/// Makes the dialog's object inactive, so Add restores it to inactive and every dialog starts
	/// hidden. Each dialog gets a CanvasGroup and a Title label with the given text. The optional
	/// wire callback receives the dialog and its transform to add type-specific parts.
	/// </summary>
	static T StoreDialog<T>(string name, Transform ui, string title, Action<T, Transform> wire) where T : AlertDialog
	{
		return SceneKit.Add<T>(SceneKit.Make(name, ui, false), d =>
		{
			d.gameObject.AddComponent<CanvasGroup>();
			SceneKit.Label("Title", d.transform, title);
			wire?.Invoke(d, d.transform);
		});
	}

	// a row prefab of three item views
	static StoreItemRow StoreRow(string name, Func<Transform, StoreItemView> view)
	{
		// The row is a prefab object. Its three item views are built by the given view function,
		// each as an Item child of the row.
		var row = GameObject.CreatePrefab(name);
		return SceneKit.Add<StoreItemRow>(row, r => r.itemViews = new[] { view(row.transform), view(row.transform), view(row.transform) });
	}

	// an item view: the buy, use, prize and reward faces, each its own button
	static T StoreItem<T>(Transform row, Action<T, Transform, Transform> wire) where T : StoreItemView
	{
		// Each face is a button made with no click action, and its listener is then bound to the
		// view's own request method. Only the buy and use buttons' transforms go to wire, so a
		// subclass's extra parts live inside those two faces.
		return SceneKit.Add<T>(SceneKit.Make("Item", row), v =>
		{
			var face = SceneKit.Make("Visible", v.transform).transform;
			v.visibleParent = face.gameObject;
			v.activeHighlight = SceneKit.Image("Highlight", face);
			var buy = SceneKit.Button("Buy", face, null);
			buy.onClick.AddListener(v.requestPurchaseItem);
			v.forSaleParent = buy.gameObject;
			v.priceText = SceneKit.Label("Price", buy.transform);
			var use = SceneKit.Button("Use", face, null);
			use.onClick.AddListener(v.requestSetActive);
			v.purchasedParent = use.gameObject;
			var prize = SceneKit.Button("Prize", face, null);
			prize.onClick.AddListener(v.requestPrizePopup);
			v.prizeParent = prize.gameObject;
			var reward = SceneKit.Button("Reward", face, null);
			reward.onClick.AddListener(v.requestProgressPopup);
			v.rewardParent = reward.gameObject;
			// Button.image returns the button's target graphic as an Image. Here that is the Image
			// SceneKit.Button added to the Reward object.
			v.rewardBG = reward.image;
			v.rewardText = SceneKit.Label("Mode", reward.transform);
			wire(v, buy.transform, use.transform);
		});
	}

	/// <summary>
	/// The ball shows for sale under the buy face. When owned, it shows under the use face,
	/// together with a trail holder and a trail icon.
	/// </summary>
	static StoreItemView BallView(Transform row) => StoreItem<BallItemView>(row, (v, buy, use) =>
	{
		v.unitImageForSale = SceneKit.Image("Ball", buy);
		v.unitImage = SceneKit.Image("Ball", use);
		v.unitTrailParent = SceneKit.Make("Trail", use).transform;
		v.unitHasTrailIcon = SceneKit.Make("TrailIcon", use);
	});

	/// <summary>
	/// The for-sale face shows the name and five colours. The owned face has the None object plus a
	/// Colors group, purchasedInner, that holds a second name and five colours.
	/// </summary>
	static StoreItemView SchemeView(Transform row) => StoreItem<SchemeItemView>(row, (v, buy, use) =>
	{
		v.nameForSaleElement = SceneKit.Label("Name", buy);
		v.colorBlueForSaleElement = SceneKit.Image("Blue", buy);
		v.colorGoldForSaleElement = SceneKit.Image("Gold", buy);
		v.colorPinkForSaleElement = SceneKit.Image("Pink", buy);
		v.colorPurpleForSaleElement = SceneKit.Image("Purple", buy);
		v.colorBackForSaleElement = SceneKit.Image("Back", buy);
		v.nopeIcon = SceneKit.Make("None", use);
		var inner = SceneKit.Make("Colors", use).transform;
		v.purchasedInner = inner.gameObject;
		v.nameElement = SceneKit.Label("Name", inner);
		v.colorBlueElement = SceneKit.Image("Blue", inner);
		v.colorGoldElement = SceneKit.Image("Gold", inner);
		v.colorPinkElement = SceneKit.Image("Pink", inner);
		v.colorPurpleElement = SceneKit.Image("Purple", inner);
		v.colorBackElement = SceneKit.Image("Back", inner);
	});
}
