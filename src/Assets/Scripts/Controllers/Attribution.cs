// Install attribution: each app start, each return to the app and each purchase is reported as an analytics event.
public class Attribution {
	public static void init(bool resumed) {
		Analytics.track(resumed ? "AttributionResume" : "AttributionStart");
	}

	public static void trackPurchasedProduct(UnityEngine.Purchasing.Product product) {
		Analytics.track("AttributionPurchase", "Product", product.definition.id);
	}
}
