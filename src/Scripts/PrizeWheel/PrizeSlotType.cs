// What a slot of the prize wheel gives: stars (two slot colours), a random prize ball, an exclusive item or a merchandise code.
public enum PrizeSlotType {
	StarOdd,
	StarEven,
	RandomItem,
	ExclusiveItem,
	Merchandise,
}
