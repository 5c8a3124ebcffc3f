/*
 * Adds the retro tap-ball sound to taps that the base controller accepts.
 */
using UnityEngine;

public class GameModeControllerRetro : GameModeController {

	[Header ("Audio")]
	public ModeAudioModelRetro audioModel;


	public override bool tapStart (Vector2 inputPos)
	{
		// Rejected taps stay silent, and the base result is returned unchanged.
		if (base.tapStart (inputPos)) {

			audioModel.Play (audioModel.tapBall, 0f);
		
			return true;

		} else {
			return false;
		}
	}
}
