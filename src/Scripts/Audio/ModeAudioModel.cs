/*
 * Base for per-mode sound sets, adding the mode's music source to AudioModel.
 */
using Tether;
using UnityEngine;

namespace Tether {
public class ModeAudioModel : AudioModel
{
    public AudioSource modeMusic;
}
}
