// The in-app purchases, by store product.
public enum IAPItem {
	NoAds,
	UnlockLevels,
	DoubledStars,
	SuperPackBundle,
}
