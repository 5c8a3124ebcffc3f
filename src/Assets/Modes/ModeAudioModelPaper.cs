/*
 * One mode's sound set: a ball tap, a group of music-box cues for game events, and paper tear, cut
 * and rustle effects, beside the inherited mode music.
 */
using Tether;
using UnityEngine;

public class ModeAudioModelPaper : ModeAudioModel
{
    public AudioSource tapBall;

    public AudioSource musicBoxCollect;
    public AudioSource musicBoxSwitch;
    public AudioSource musicBoxFinishLine;
    public AudioSource musicBoxBallTap;
    public AudioSource musicBoxDeath;

    public AudioSource paperTear;
    public AudioSource paperCut;
    public AudioSource paperRustle;
}
