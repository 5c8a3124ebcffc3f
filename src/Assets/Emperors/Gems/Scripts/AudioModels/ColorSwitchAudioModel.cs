/*
 * Holds AudioSource references for one game's taps, hits, pickups, continue cues, game endings and
 * buttons, played through inherited AudioModel methods.
 */
using Tether;
using UnityEngine;

public class ColorSwitchAudioModel : AudioModel
{
    public AudioSource tapBall;
    public AudioSource hitObstacle;
    public AudioSource collectStar;
    public AudioSource collectSwitch;
    public AudioSource continueEffectStart;
    public AudioSource continueReady;
    public AudioSource gameDoneComplete;
    public AudioSource gameDoneFailed;
    public AudioSource buttonTap;
}
