/*
 * Sources for each kind of row on a score summary, with a separate cue for a new high score.
 */
using Tether;
using UnityEngine;

public class SummaryAudioModel : AudioModel
{
    public AudioSource scoreRow;
    public AudioSource bonusRow;
    public AudioSource separatorRow;
    public AudioSource finalScoreRow;
    public AudioSource highScoreRow;
    public AudioSource highScoreRowNewHigh;
}
