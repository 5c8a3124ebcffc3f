/*
 * One mode's sounds, grouped under inspector headers: ball bounces, taps and star pickups, then
 * block hits, cracks and breaks, beside the inherited mode music.
 */
using Tether;
using UnityEngine;

public class ModeAudioModelPlatformer : ModeAudioModel
{
    [Header( "Balls" )]
    public AudioSource ballBounceBlock;
    public AudioSource ballBounceBoundary;
    public AudioSource tapBall;
    public AudioSource collectStar;

    [Header( "Blocks" )]
    public AudioSource blockHitByDamageable;
    public AudioSource blockCrack;
    public AudioSource blockBreak;
}
