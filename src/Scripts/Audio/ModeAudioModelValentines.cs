/*
 * One mode's tap, node-hit, goal, speed-up trigger and teleport sounds, beside the inherited mode
 * music.
 */
using Tether;
using UnityEngine;

public class ModeAudioModelValentines : ModeAudioModel
{
    public AudioSource tapBall;
    public AudioSource hitNode;
    public AudioSource scoreGoal;
    public AudioSource ballHitSpeedupTrigger;
    public AudioSource ballTeleported;
}
