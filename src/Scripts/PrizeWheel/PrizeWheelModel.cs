using System;

// The prize wheel: one free spin every few hours.
public class PrizeWheelModel {
	public static PrizeWheelModel Instance = new PrizeWheelModel();

	public int resetHours = 8;

	const string spunKey = "prize-wheel-spun";

	public bool canSpinWheel() {
		return DateTime.Now - SettingsModel.getCheckpointTime(spunKey) >= TimeSpan.FromHours(resetHours);
	}
}
