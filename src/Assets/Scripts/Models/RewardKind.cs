// What a reward gives: an amount of a currency, or an item (a ball).
public enum RewardKind {
	Currency,
	Item,
}
