/*
 * Spring-mode controller that keeps the base tap handling and plays its tap sound only when the
 * base accepts the tap.
 */
using UnityEngine;
using UnityEngine.UI;

public class GameModeControllerSpring : GameModeController
{
	[Header("Audio")]
	public ModeAudioModelSpring audioModel;

	public override bool tapStart(Vector2 inputPos)
	{
		if (base.tapStart(inputPos))
		{
			audioModel.Play(audioModel.tapBall);
			return true;
		}
		return false;
	}
}
