/*
 * One mode's tap sounds plus bonus trigger, star and music sources, beside the inherited mode
 * music.
 */
using Tether;
using UnityEngine;

public class ModeAudioModelLaunch : ModeAudioModel
{
    public AudioSource tapBall;
    public AudioSource tapBallInBonus;
    public AudioSource bonusTrigger;
    public AudioSource bonusModeStar;
    public AudioSource bonusModeMusic;
}
