/*
 * Classic mode plays the tap sound only when the base controller accepts a tap. Item spawning uses
 * the standard routine, and activation is left to the base.
 */
using UnityEngine;
using Tether;

public class GameModeControllerClassic : GameModeController
{
    [Header("Audio")]
    public ModeAudioModelClassic audioModel;

    public override bool tapStart(Vector2 inputPos)
    {
        if (base.tapStart(inputPos))
        {
            audioModel.Play(audioModel.tapBall, 0f);
			return true;
        }
		return false;
    }

    public override void activate(IGameControllerDelegate newDel, ColorSwitchCamera cam)
    {
        base.activate(newDel, cam);
    }

	public override void itemSpawning(GameSessionColorSwitch game, Collectible item)
	{
		itemSpawningStandard(game, item);
	}
}
