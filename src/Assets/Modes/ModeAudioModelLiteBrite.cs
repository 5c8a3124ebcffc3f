/*
 * One mode's ball-tap and star-collect sounds, beside the inherited mode music.
 */
using Tether;
using UnityEngine;

public class ModeAudioModelLiteBrite : ModeAudioModel
{
    public AudioSource tapBall;
    public AudioSource collectStar;
}
