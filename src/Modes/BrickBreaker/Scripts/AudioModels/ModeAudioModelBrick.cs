/*
 * One mode's sounds, grouped under inspector headers for balls, bricks and powerups. They cover
 * bounces off paddle, bricks and walls, brick damage stages, and powerup spawn, pickup and rocket
 * events, beside the inherited mode music.
 */
using Tether;
using UnityEngine;

public class ModeAudioModelBrick : ModeAudioModel
{
    [Header( "Balls" )]
    public AudioSource ballBouncePaddle;
    public AudioSource ballBouncePaddleSwitch;
    public AudioSource ballBounceBrick;
    public AudioSource ballBounceBoundary;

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
