// The prize wheel scene: the wheel's eight slots, its ticker, the spin and extra-spin buttons, the countdown
// clock, the delivered-prize panel, the purchase-failed dialog and the ad banner, as the Unity scene lays them out.
using Tether;
using UnityEngine;
using UnityEngine.UI;

public static partial class Scenes
{
	/// <summary>
	/// Builds the audio model first, then the ad banner, then the canvas that parents every UI
	/// piece below. Each component added through SceneKit.Add has its fields set while its object
	/// is inactive, so it is fully wired before its Awake runs. The slots, reward star, delivered
	/// panel and fail dialog are made before the controller so that its wiring can hand them in
	/// finished.
	/// </summary>
	static void BuildPrizeWheel()
	{
		var audio = SceneKit.Make("Audio");
		// The tap source is a child of Audio with a blank clip, and the model added in the next
		// step receives it during its own wiring.
		var tap = SceneKit.Add<AudioSource>(SceneKit.Make("ButtonTap", audio.transform), s => s.clip = SceneKit.BlankClip("tap"));
		SceneKit.Add<MasterAudioModel>(audio, m => m.buttonTap = tap);

		// Nothing keeps a reference to the banner, and the Ads parent exists only to hold it.
		SceneKit.Add<AdBannerController>(SceneKit.Make("AdBanner", SceneKit.Make("Ads").transform));

		var canvas = SceneKit.Make("Canvas");
		canvas.AddComponent<Canvas>();
		canvas.AddComponent<RectTransform>();
		canvas.AddComponent<SmartCanvas>();
		// Every UI object below, except the slot contents, is a child of this canvas transform.
		var ui = canvas.transform;

		var wheel = SceneKit.Make("Wheel", ui);
		// The wheel always has eight slots, indexes 0 to 7, named Slot0 to Slot7 under Wheel. The
		// controller later receives this array.
		var slots = new PrizeSlotView[8];
		for (int i = 0; i < slots.Length; ++i)
		{
			slots[i] = SceneKit.Add<PrizeSlotView>(SceneKit.Make("Slot" + i, wheel.transform), s =>
			{
				// All of a slot's visible parts hang under one Visible object, and the item icon
				// sits inside the Ball parent.
				s.visibleParent = SceneKit.Make("Visible", s.transform);
				var v = s.visibleParent.transform;
				s.slice = SceneKit.Image("Slice", v);
				s.bigStarParent = SceneKit.Image("BigStar", v).gameObject;
				s.starParent = SceneKit.Image("Star", v).gameObject;
				s.countParent = SceneKit.Make("Count", v);
				s.countText = SceneKit.Label("CountText", s.countParent.transform);
				s.ballParent = SceneKit.Make("Ball", v);
				s.itemIcon = SceneKit.Image("ItemIcon", s.ballParent.transform);
				s.merchParent = SceneKit.Make("Merch", v);
			});
		}

		// The reward star is made as a prefab object, not placed in the canvas. Its
		// AnimRewardStar's image is the Image on that same object.
		var rewardStar = GameObject.CreatePrefab("RewardStar");
		rewardStar.AddComponent<AnimRewardStar>().image = rewardStar.AddComponent<Image>();

		var delivered = SceneKit.Add<DeliveredPrizeView>(SceneKit.Make("DeliveredPrize", ui), d =>
		{
			// The panel carries a CanvasGroup, and the Claim button calls claimPrize on this view.
			d.visibleParent = SceneKit.Make("DeliveredPanel", d.transform);
			d.visibleParent.AddComponent<CanvasGroup>();
			var p = d.visibleParent.transform;
			d.label = SceneKit.Label("DeliveredLabel", p);
			d.bodyText = SceneKit.Label("DeliveredBody", p);
			d.itemParent = SceneKit.Make("DeliveredItem", p);
			d.itemIcon = SceneKit.Image("DeliveredIcon", d.itemParent.transform);
			SceneKit.Button("Claim", p, () => d.claimPrize());
		});

		// Unlike the store's dialogs, this dialog is made active. Its CloseFail button calls
		// hide(true).
		var failDialog = SceneKit.Add<StoreConfirmDialog>(SceneKit.Make("PurchaseFailDialog", ui), f =>
		{
			f.gameObject.AddComponent<CanvasGroup>();
			f.label = SceneKit.Label("PurchaseFailText", f.transform);
			SceneKit.Button("CloseFail", f.transform, () => f.hide(true));
		});

		// Every controller field is set inside this callback, before the controller's Awake. The
		// button lambdas capture c and only run on a click, after wiring is done.
		var controller = SceneKit.Add<PrizeWheelController>(SceneKit.Make("PrizeWheel", ui), c =>
		{
			c.starBalance = SceneKit.Label("StarBalance", ui);
			c.captionText = SceneKit.Label("Caption", ui);
			c.clockSection = SceneKit.Make("Clock", ui);
			c.hourText = SceneKit.Label("Hours", c.clockSection.transform);
			c.minuteText = SceneKit.Label("Minutes", c.clockSection.transform);
			c.secondText = SceneKit.Label("Seconds", c.clockSection.transform);
			c.slots = slots;
			c.exclusiveIcon = SceneKit.BlankSprite("exclusive");
			c.ballIcon = SceneKit.BlankSprite("ball");
			c.wheelParent = wheel.transform;
			c.tickerParent = SceneKit.Make("Ticker", ui).transform;
			c.wheelMask = SceneKit.Make("WheelMask", ui);
			// ExtraSpinParent is created inactive, so its text, costs and ExtraSpin button start
			// hidden along with it.
			c.extraSpinParent = SceneKit.Make("ExtraSpinParent", ui, false);
			c.extraSpinText = SceneKit.Label("ExtraSpinText", c.extraSpinParent.transform);
			c.extraSpinCost = SceneKit.Label("ExtraSpinCost", c.extraSpinParent.transform);
			c.starCost = SceneKit.Make("StarCost", c.extraSpinParent.transform);
			c.adCost = SceneKit.Make("AdCost", c.extraSpinParent.transform);
			SceneKit.Button("ExtraSpin", c.extraSpinParent.transform, () => c.extraSpin());
			c.purchaseFailDialog = failDialog;
			c.rewardStar = rewardStar;
			c.rewardFlyOrigin = SceneKit.Make("RewardFrom", ui).transform;
			c.rewardFlyDestination = SceneKit.Make("RewardTo", ui).transform;
			c.deliveredPrize = delivered;
			c.backButton = SceneKit.Button("Back", ui, () => c.exit());
			// The Spin button is a child of the wheel object rather than of the canvas root.
			c.wheelButton = SceneKit.Button("Spin", wheel.transform, () => c.spin());
		});
	}
}
