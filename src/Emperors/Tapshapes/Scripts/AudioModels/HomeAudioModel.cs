/*
 * Three intro sound sources, played through the inherited AudioModel methods.
 */
using Tether;
using UnityEngine;

public class HomeAudioModel : AudioModel
{
    public AudioSource introBall;
    public AudioSource introFlash;
    public AudioSource introGleam;
}
