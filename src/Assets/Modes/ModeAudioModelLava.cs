/*
 * One mode's ball-tap, brick-break and ball sounds, beside the inherited mode music.
 */
using Tether;
using UnityEngine;

public class ModeAudioModelLava : ModeAudioModel
{
    public AudioSource tapBall;
    public AudioSource brickBreak;
    public AudioSource ball;
}
