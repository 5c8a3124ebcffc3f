/*
 * One mode's ball-tap sound, beside the mode music inherited from ModeAudioModel.
 */
using Tether;
using UnityEngine;

public class ModeAudioModelBlackWhite : ModeAudioModel
{
    public AudioSource tapBall;
}
