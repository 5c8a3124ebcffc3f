/*
 * One mode's tap, fireball and phoenix start, loop and end sounds, beside the inherited mode
 * music.
 */
using Tether;
using UnityEngine;

public class ModeAudioModelPhoenix : ModeAudioModel
{
    public AudioSource tapBall;
    public AudioSource fireballCollect;
    public AudioSource phoenixStart;
    public AudioSource phoenixLoop;
    public AudioSource phoenixEnd;
    public AudioSource fireballShoot;
}
