/*
 * Warning sounds for remaining time: minutes, one minute, thirty seconds and ten seconds.
 */
using Tether;
using UnityEngine;

public class TimerAudioModel : AudioModel
{
    public AudioSource timeWarnMinutes;
    public AudioSource timeWarnMinute1;
    public AudioSource timeWarn30s;
    public AudioSource timeWarn10s;
}
