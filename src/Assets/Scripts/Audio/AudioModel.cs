/*
 * Plays sound effects and music through Unity AudioSources, driven by player settings held in
 * static fields: on/off switches for audio, music and haptics plus 0..1 volumes, loaded from and
 * saved to PlayerPrefs. Play, PlayDelayed, PlayLoop and PlayMusic scale each source by a
 * perceptual curve (EffectiveVolume) times the volume that source had when first seen, which
 * applyBaseVolume records per instance. Music goes through one static activeMusic shared by all
 * instances. PlayMusic swaps a track in and stops the previous one, while pausing, resuming,
 * stopping and the settings setters act on whatever is current. Fades and delayed plays run as
 * coroutines on this component, and OnApplicationPause brings music back when the app returns.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Tether {
public class AudioModel : MonoBehaviour {

    /// <summary>
    /// When true, Play logs each clip it starts, with its delay when one is given.
    /// </summary>
    public bool debugSounds = false;

    /// <summary>
    /// Static settings are shared by every AudioModel; the defaults match the loadSettings
    /// fallbacks of on, 90 percent and 70 percent.
    /// </summary>
    public static  bool  hapticEnabled = true;
    public static  bool  musicEnabled  = true;
    public static  bool  audioEnabled  = true;

    public static  float musicVolume   = 0.7f;
    public static  float audioVolume   = 0.9f;

    public int           stepOffset    = -10;

    /// <summary>
    /// Durations handed to the Anim fade coroutines, for music and also for looping effects in
    /// PlayLoop and StopLoop.
    /// </summary>
    public float         musicFadeIn   = 0.5f;
    public float         musicFadeOut  = 0.5f;

    /// <summary>
    /// Per-instance map from a source to its volume at the first applyBaseVolume call; every later
    /// scaling starts from this unscaled value.
    /// </summary>
    protected Dictionary<AudioSource,float> baseVolume = new Dictionary<AudioSource, float>();

    /// <summary>
    /// Squares and clamps pct, then returns 1 - sqrt(1 - x), so the level stays low until near the
    /// top. For 0.9: 0.81 → sqrt(0.19) ≈ 0.436 → ≈ 0.564. For 0.7: 0.49 → sqrt(0.51) ≈ 0.714 → ≈
    /// 0.286. Zero gives 0, values of 1 and above give 1, and a negative pct acts like its positive
    /// value.
    /// </summary>
    public static float EffectiveVolume( float pct ) {
        return 1 - Mathf.Sqrt( 1 - Mathf.Clamp01( pct * pct ) );
    }

    /// <summary>
    /// The first call records the current volume as the base, and each later call restores that
    /// base before scaling, so repeated calls never compound. With base 0.8 and pct 0.9, every call
    /// gives 0.8 × 0.564 ≈ 0.451; without the restore, a second call would give ≈ 0.254. Returns
    /// the volume it set.
    /// </summary>
    public float applyBaseVolume( AudioSource src, float pct ) {
        if( ! baseVolume.ContainsKey( src ) ) {
            baseVolume[src] = src.volume;
        } else {
            src.volume = baseVolume[src];
        }
        return src.volume = EffectiveVolume( pct ) * src.volume;
    }

    /// <summary>
    /// Reads the switches as ints where any nonzero value means on. Volumes are whole percentages
    /// divided by 100 and clamped, so a stored 150 becomes 1 and -5 becomes 0. Missing keys fall
    /// back to on, 90 and 70, and sources that are already playing are left untouched.
    /// </summary>
    public static void loadSettings () {
        int hapticEnabled = PlayerPrefs.GetInt( "Setting-haptic", 1 );
        int audioEnabled  = PlayerPrefs.GetInt( "AudioEnabled", 1 );
        int musicEnabled  = PlayerPrefs.GetInt( "MusicEnabled", 1 );

        AudioModel.hapticEnabled = hapticEnabled != 0 ? true : false;

        int audioVolume  = PlayerPrefs.GetInt( "AudioVolume", 90 );
        int musicVolume  = PlayerPrefs.GetInt( "MusicVolume", 70 );

        AudioModel.audioEnabled = audioEnabled != 0 ? true : false;
        AudioModel.musicEnabled = musicEnabled != 0 ? true : false;

        AudioModel.audioVolume = Mathf.Clamp01( audioVolume / 100.0f );
        AudioModel.musicVolume = Mathf.Clamp01( musicVolume / 100.0f );
    }

    /// <summary>
    /// Each enable setter writes PlayerPrefs only when the value actually changes, so repeated
    /// calls cost nothing.
    /// </summary>
    public static void enableHaptic( bool enabled ) {
        if( AudioModel.hapticEnabled != enabled ) {
            AudioModel.hapticEnabled = enabled;
            PlayerPrefs.SetInt( "Setting-haptic", enabled ? 1 : 0 );
        }
    }

    public static void enableAudio( bool enabled ) {
        if( AudioModel.audioEnabled != enabled ) {
            AudioModel.audioEnabled = enabled;
            PlayerPrefs.SetInt( "AudioEnabled", enabled ? 1 : 0 );
        }
    }

    /// <summary>
    /// Besides saving, it plays or pauses the current shared track at once, so the toggle takes
    /// effect without a new PlayMusic call.
    /// </summary>
    public static void enableMusic( bool enabled ) {
        if( AudioModel.musicEnabled != enabled ) {
            AudioModel.musicEnabled = enabled;
            PlayerPrefs.SetInt( "MusicEnabled", enabled ? 1 : 0 );
            if( activeMusic != null ) {
                if( enabled ) {
                    activeMusic.Play();
                } else {
                    activeMusic.Pause();
                }
            }
        }
    }

    /// <summary>
    /// Saves the value as a rounded percentage, so 0.456 stores 46. Effects already playing keep
    /// their volume until their next Play applies the new level.
    /// </summary>
    public static void setVolumeAudio( float value ) {
        if( AudioModel.audioVolume != value ) {
            AudioModel.audioVolume = value;
            PlayerPrefs.SetInt( "AudioVolume", Mathf.RoundToInt( value * 100 ) );
        }
    }

    /// <summary>
    /// Clamps to 0..1 before comparing and saving. It then sets the current track's volume straight
    /// to the curve value, for example 0.5 → ≈ 0.134, and the recorded base comes back only at the
    /// next applyBaseVolume on that track.
    /// </summary>
    public static void setVolumeMusic( float value ) {
        float volume = Mathf.Clamp01( value );
        if( AudioModel.musicVolume != volume ) {
            AudioModel.musicVolume = volume;
            PlayerPrefs.SetInt( "MusicVolume", Mathf.RoundToInt( volume * 100 ) );
            if( activeMusic != null ) {
                activeMusic.volume = EffectiveVolume( volume );
            }
        }
    }

    /// <summary>
    /// Returns true only when the source exists and effects are on with a volume above zero;
    /// otherwise nothing plays. A positive delay goes to AudioSource.PlayDelayed, so Unity's audio
    /// system keeps the timing rather than a coroutine.
    /// </summary>
    public bool Play( AudioSource src, float delay = 0 ) {
        if( src != null ) {
            if( audioEnabled && audioVolume > 0 ) {
                applyBaseVolume( src, audioVolume );
                if( delay > 0 ) {
                    if( debugSounds ) {
                        Debug.LogFormat( "Playing Clip: {0}, delay:{1}", src, delay );
                    }
                    src.PlayDelayed( delay );
                } else {
                    if( debugSounds ) {
                        Debug.LogFormat( "Playing Clip: {0}", src );
                    }
                    src.Play();
                }
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// srcs must not be null. An empty array returns false, and a null element reaches Play's null
    /// check and also returns false.
    /// </summary>
    public bool Play( AudioSource[] srcs ) {
        if( srcs.Length > 0 ) {
            // The int overload of Random.Range excludes its upper bound, so the index runs from 0
            // to Length-1.
            int index = UnityEngine.Random.Range( 0, srcs.Length );
            return Play( srcs[index] );
        }
        return false;
    }

    public bool Play( AudioSource[] srcs, int index, float delay = 0 ) {
        if( srcs.Length > 0 ) {
            // An out-of-range index is clamped to the nearest end: with 3 sources, 5 plays index 2
            // and -1 plays index 0.
            int safe = Mathf.Max( 0, Mathf.Min( index, srcs.Length - 1 ) );
            return Play( srcs[safe], delay );
        }
        return false;
    }

    /// <summary>
    /// Applies the volume now, but Play is called from a coroutine on this component after the
    /// delay. Unlike Play with a delay, the pending play is dropped if this component's object is
    /// deactivated or destroyed first.
    /// </summary>
    public bool PlayDelayed( AudioSource src, float delay ) {
        if( src != null ) {
            if( audioEnabled && audioVolume > 0 ) {
                applyBaseVolume( src, audioVolume );
                StartCoroutine( Anim.delay( delay, () => {
                    src.Play();
                }));
                return true;
            }
        }
        return false;
    }

    public bool PlayDelayed( AudioSource[] srcs, int index, float delay = 0 ) {
        if( srcs.Length > 0 ) {
            // Clamps the index the same way as the indexed Play overload.
            int safe = Mathf.Max( 0, Mathf.Min( index, (srcs.Length - 1) ) );
            return PlayDelayed( srcs[safe], delay );
        }
        return false;
    }

    /// <summary>
    /// Starts a looping source only when it is not already playing, so repeated calls never restart
    /// it; in that case it returns false. With animated, a fade-in over musicFadeIn runs alongside.
    /// </summary>
    public bool PlayLoop( AudioSource src, bool animated = false ) {
        if( src != null ) {
            if( audioEnabled && audioVolume > 0 ) {
                if( ! src.isPlaying ) {
                    applyBaseVolume( src, audioVolume );
                    src.Play();
                    if( animated ) {
                        StartCoroutine( Anim.fadeIn( src, audioVolume, musicFadeIn, 0, Anim.Modes.EaseIn ) );
                    }
                    return true;
                }
            }
        }
        return false;
    }

    /// <summary>
    /// Sets the volume from the effects curve times pct, without the recorded base, so audioVolume
    /// 0.9 and pct 0.5 give ≈ 0.282. When effects are off or at zero, it mutes the source instead
    /// and returns false, leaving it playing.
    /// </summary>
    public bool SetLoopVolume( AudioSource src, float pct ) {
        if( src != null ) {
            if( audioEnabled && audioVolume > 0 ) {
                src.volume = AudioModel.EffectiveVolume( audioVolume ) * pct;
                return true;
            } else {
                src.volume = 0;
            }
        }
        return false;
    }

    /// <summary>
    /// Returns true only if the source was playing. With animated, Stop runs after the fade-out
    /// ends, so isPlaying stays true during the fade.
    /// </summary>
    public bool StopLoop( AudioSource src, bool animated = false ) {
        if( src != null ) {
            if( src.isPlaying ) {
                if( animated ) {
                    StartCoroutine( Anim.fadeOut( src, musicFadeOut, 0, Anim.Modes.EaseInOut, () => {
                        src.Stop();
                    }) );
                } else {
                    src.Stop();
                }
                return true;
            }
        }
        return false;
    }
    public void Stop( AudioSource src ) {
        if( src != null ) {
            src.Stop();
        }
    }

    /// <summary>
    /// Shared by every AudioModel instance: whichever instance last switched tracks in PlayMusic
    /// sets it, and the static setters and every instance's music calls act on it.
    /// </summary>
    public static AudioSource activeMusic = null;

    /// <summary>
    /// Becomes true once this instance has started music through PlayMusic; OnApplicationPause acts
    /// only while it is set.
    /// </summary>
    private bool ownsActiveMusic = false;

    /// <summary>
    /// Returns false for a null source, and for the current track unless forceRestart is set.
    /// </summary>
    public bool PlayMusic( AudioSource src, bool animated = true, bool forceRestart = false, float delay = 0f ) {
        if( src != null && (src != activeMusic || forceRestart) ) {
            // The previous track is stopped first, faded when animated. A forced restart of the
            // same track skips this step and just plays it again.
            if( activeMusic != null && activeMusic != src ) {
                StopMusic( activeMusic, animated );
            }
            ownsActiveMusic = true;
            // The switch and base volume happen even when music is off, so the track becomes
            // current and a later enableMusic(true) or ResumeMusic starts it. The call itself then
            // returns false.
            activeMusic = src;

            applyBaseVolume( activeMusic, musicVolume );

            if( musicEnabled && musicVolume > 0 ) {
                if( animated ) {
                    // delay only postpones the fade-in; the source starts playing at once.
                    StartCoroutine( Anim.fadeIn( activeMusic, musicVolume, musicFadeIn, delay, Anim.Modes.EaseIn ) );
                }
                if( ! shouldDeferToBackgorundAudio() ) {
                    activeMusic.Play();
                }
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Picks a random track when there are several and the only one otherwise, and an empty array
    /// returns false. Unlike the single-source overload, animated defaults to false here.
    /// </summary>
    public bool PlayMusic( AudioSource[] srcs, bool animated = false, bool forceRestart = false ) {
        if( srcs.Length > 1 ) {
            int index = UnityEngine.Random.Range( 0, srcs.Length );
            return PlayMusic( srcs[index], animated, forceRestart );
        } else if( srcs.Length > 0 ) {
            return PlayMusic( srcs[0], animated, forceRestart );
        }
        return false;
    }

    /// <summary>
    /// Returns true whenever a current track exists, even when music is off and nothing starts.
    /// Reapplying the base volume also undoes the zero volume that an unanimated PauseMusic leaves
    /// behind.
    /// </summary>
    public bool ResumeMusic( bool animated = false ) {
        if( activeMusic != null ) {
            if( animated ) {
                StartCoroutine( Anim.fadeIn( activeMusic, musicVolume, musicFadeIn, 0, Anim.Modes.EaseIn ) );
            }
            applyBaseVolume( activeMusic, musicVolume );
            if( musicEnabled && musicVolume > 0 ) {
                if( ! activeMusic.isPlaying ) {
                    activeMusic.Play();
                } else {
                    activeMusic.UnPause();
                }
            }
            return true;
        }
        return false;
    }

    /// <summary>
    /// Unanimated, the volume goes to zero through applyBaseVolume, since the curve maps 0 to 0,
    /// and then the track pauses. Animated, the pause waits for the fade-out. Returns false when no
    /// track is current.
    /// </summary>
    public bool PauseMusic( bool animated = false ) {
        if( activeMusic != null ) {
            if( animated ) {
                StartCoroutine( Anim.fadeOut( activeMusic, musicFadeOut, 0, Anim.Modes.EaseIn, () => {
                    activeMusic.Pause();
                } ) );
            } else {
                applyBaseVolume( activeMusic, 0 );
                activeMusic.Pause();
            }
            return true;
        }
        return false;
    }

    private void FadeOutAnimated( AudioSource src ) {
        StartCoroutine( Anim.fadeOut( src, musicFadeOut, 0, Anim.Modes.EaseIn, () => {
            src.Stop();
        } ) );
    }

    /// <summary>
    /// Stops the current track but keeps it as activeMusic. After that, PlayMusic with the same
    /// source is skipped unless forceRestart is set, while ResumeMusic can start it again.
    /// </summary>
    public bool StopMusic( bool animated = false ) {
        if( activeMusic != null ) {
            if( animated ) {
                FadeOutAnimated( activeMusic );
            } else {
                activeMusic.Stop();
            }
            return true;
        }
        return false;
    }

    /// <summary>
    /// Stops any given source, faded by default, without changing activeMusic; PlayMusic uses it to
    /// retire the previous track.
    /// </summary>
    public void StopMusic( AudioSource src, bool animated = true ) {
        if( src != null ) {
            if( animated ) {
                StartCoroutine( Anim.fadeOut( src, musicFadeOut, 0, Anim.Modes.EaseIn, () => {
                    src.Stop();
                }));
            } else {
                src.Stop();
            }
        }
    }

    public enum Impact
    {
        Light  = 0,
        Medium = 1,
        Heavy  = 2,
    }

    /// <summary>
    /// Does nothing when haptics are off or no iOSHapticController instance exists.
    /// </summary>
    public static void TriggerImpact( Impact which )
    {
        if( hapticEnabled && iOSHapticController.instance != null )
        {
            switch( which )
            {
                case Impact.Heavy:  iOSHapticController.instance.TriggerImpactHeavy();  break;
                case Impact.Medium: iOSHapticController.instance.TriggerImpactMedium(); break;
                // Any value outside the three named ones falls through to the light impact.
                default:
                case Impact.Light:  iOSHapticController.instance.TriggerImpactLight();  break;
            }
        }
    }

    /// <summary>
    /// Unity calls this with true when the app pauses and false when it resumes. Only the resume is
    /// handled, and only by instances that started music.
    /// </summary>
    public void OnApplicationPause( bool isPaused ) {
        if( ownsActiveMusic ) {
            if( ! isPaused ) {
                if( shouldDeferToBackgorundAudio() ) {
                    PauseMusic();
                } else {
                    ResumeMusic();
                }
            }
        }
    }


    public static bool shouldDeferToBackgorundAudio() {
        return false;
    }

    public static bool isExternalAudioPlaying() {
        return false;
    }
}
}
