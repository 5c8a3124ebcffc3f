// What the wheel's slot and prize views ask of the prize wheel: their colours and icons, and the claim of a prize won.
public interface IPrizeWheelControllerDelegate {
	UnityEngine.Color getBGColor(PrizeWheelEntry entry);
	UnityEngine.Color getFGColor(PrizeWheelEntry entry);
	UnityEngine.Sprite getBallIcon();
	UnityEngine.Sprite getSlotIcon(PrizeWheelEntry entry);
	void preClaimPrize(PrizeWheelEntry prizeEntry);
	void claimPrize(PrizeWheelEntry prizeEntry);
}
