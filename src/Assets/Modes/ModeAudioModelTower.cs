/*
 * One mode's ball-tap and teleport sounds, beside the inherited mode music.
 */
using Tether;
using UnityEngine;

public class ModeAudioModelTower : ModeAudioModel
{
    public AudioSource tapBall;
    public AudioSource teleport;
}
