using Tether;

// A reward: an amount of a currency, or an item by its id.
public class RewardDef {
	public RewardKind rewardKind;
	public Inventory.Currency currency;
	public int amount;
	public string rewardId;

	public RewardDef(Inventory.Currency currency, int amount) {
		rewardKind = RewardKind.Currency;
		this.currency = currency;
		this.amount = amount;
	}

	public RewardDef(string itemId) {
		rewardKind = RewardKind.Item;
		rewardId = itemId;
	}
}
