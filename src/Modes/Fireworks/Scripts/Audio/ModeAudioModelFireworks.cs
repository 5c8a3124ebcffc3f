/*
 * One mode's ball-tap sound, beside the music source inherited from ModeAudioModel.
 */
using Tether;
using UnityEngine;

public class ModeAudioModelFireworks : ModeAudioModel
{
    public AudioSource tapBall;
}
