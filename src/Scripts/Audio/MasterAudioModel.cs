/*
 * A sound set reachable through a static instance, so code without a reference can play the
 * button-tap and collection sounds. The static helpers do nothing until an instance has woken.
 */
using Tether;
using UnityEngine;

public class MasterAudioModel : AudioModel
{
    public static MasterAudioModel instance = null;

    public AudioSource buttonTap;
    public AudioSource music;
    public AudioSource collection;

    void Awake()
    {
        // Only the first instance to wake is kept; later ones leave it in place.
        if( instance == null )
        {
            instance = this;
        }
    }

    public static void playButtonTap()
    {
        if( instance != null )
        {
            instance.Play( instance.buttonTap );
        }
    }

    public static void playCollection()
    {
        if( instance != null )
        {
            instance.Play( instance.collection );
        }
    }
}
