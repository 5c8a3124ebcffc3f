using UnityEngine;
using Tether;

// The LED (LiteBrite) mode, and the base of Holiday: the classic climb with the mode's own tap and star sounds.
public class GameModeControllerLiteBrite : GameModeController {
	[Header("Audio")]
	public ModeAudioModelLiteBrite audioModel;

	public override bool tapStart(Vector2 inputPos) {
		if (base.tapStart(inputPos)) {
			audioModel.Play(audioModel.tapBall);
			return true;
		}
		return false;
	}

	public override void itemCollected(Collectible item, ColorBall withBall, ColorPaddle withPaddle) {
		base.itemCollected(item, withBall, withPaddle);
		if (item.type == Collectible.Type.Star) {
			audioModel.Play(audioModel.collectStar);
		}
	}
}
