/*
 * One mode's sounds, grouped under inspector headers. Ball cues cover paddle bounces, speed-up and
 * teleport; scoring cues are split by player or AI and by whether the point was needed; brick and
 * powerup cues follow, all beside the inherited mode music.
 */
using Tether;
using UnityEngine;

public class ModeAudioModelRebound : ModeAudioModel
{
    [Header( "Balls" )]
    public AudioSource ballBouncePaddle;
    public AudioSource ballBouncePaddleFast;
    public AudioSource ballHitSpeedupTrigger;
    public AudioSource ballBounceBrick;
    public AudioSource ballBounceBoundary;
    public AudioSource ballTeleported;

    [Header( "Scoring" )]
    public AudioSource scorePlayerNeeded;
    public AudioSource scorePlayerNotNeeded;
    public AudioSource scoreAINeeded;
    public AudioSource scoreAINotNeeded;

    [Header( "Bricks" )]
    public AudioSource brickHitByDamageable;
    public AudioSource brickCrack;
    public AudioSource brickBreak;

    [Header( "Powerups" )]
    public AudioSource powerupSpawn;
    public AudioSource powerupCollect;
    public AudioSource powerupRocketStart;
    public AudioSource powerupRocketExplode;
}
