// One slot of the prize wheel: what it gives and how likely the wheel stops on it (its weight against the others').
public class PrizeWheelEntry {
	public PrizeSlotType slotType;
	public int starCount;
	public string itemId;
	public float weight;

	public PrizeWheelEntry(PrizeSlotType slotType, float weight, int starCount = 0, string itemId = null) {
		this.slotType = slotType;
		this.weight = weight;
		this.starCount = starCount;
		this.itemId = itemId;
	}

	public bool isBall() {
		return slotType == PrizeSlotType.RandomItem;
	}
}
