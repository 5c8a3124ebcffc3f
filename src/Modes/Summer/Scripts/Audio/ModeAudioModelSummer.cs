/*
 * One mode's ball-tap and two powerup-collect sounds, beside the inherited mode music.
 */
using Tether;
using UnityEngine;

public class ModeAudioModelSummer : ModeAudioModel
{
    public AudioSource tapBall;
    public AudioSource powerupCollectJelly;
    public AudioSource powerupCollectSubmarine;
}
