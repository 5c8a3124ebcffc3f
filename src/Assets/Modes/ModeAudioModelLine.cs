/*
 * One mode's ball-tap sound, beside the music source inherited from ModeAudioModel.
 */
using Tether;
using UnityEngine;

public class ModeAudioModelLine : ModeAudioModel
{
    public AudioSource tapBall;
}
