/*
 * Labels five UI texts with the names of five assigned clips, adding a kilobyte size when a path
 * in the static table contains the clip's name, and plays a chosen clip through one shared
 * AudioSource. Start fetches that source and labels the texts, after which PlayN and Shush act on
 * it.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class MusicTestController : MonoBehaviour
{

    public Text ButtonLabel1;
    public Text ButtonLabel2;
    public Text ButtonLabel3;
    public Text ButtonLabel4;
    public Text ButtonLabel5;


    public AudioClip Clip1;
    public AudioClip Clip2;
    public AudioClip Clip3;
    public AudioClip Clip4;
    public AudioClip Clip5;

    /// <summary>
    /// Maps asset paths to sizes in bytes; labelButton divides by 1024 with long integer division,
    /// so 2261824 shows as 2208kB.
    /// </summary>
    static private Dictionary<string, long> musicTestData = new Dictionary<string, long>
    {
        {"Assets/Audio/Test/test-song-1.mp3", 2261824L},
        {"Assets/Audio/Test/test-song-2.mp3", 1790464L},
        {"Assets/Audio/Test/test-song-3.mp3", 1348128L},
        {"Assets/Audio/Test/test-song-4.mp3", 987872L},
        {"Assets/Audio/Test/test-song-5.mp3", 872960L},
    };

    AudioSource source;

    void Start()
    {
        source = GetComponent<AudioSource>();
        labelButton(ButtonLabel1, Clip1);
        labelButton(ButtonLabel2, Clip2);
        labelButton(ButtonLabel3, Clip3);
        labelButton(ButtonLabel4, Clip4);
        labelButton(ButtonLabel5, Clip5);
    }

    // Update is called once per frame
    void Update()
    {
        
    }

    /// <summary>
    /// The bare clip name is set first, so a clip with no matching path keeps just its name; if
    /// several keys contain the name, the last one enumerated wins.
    /// </summary>
    void labelButton(Text label, AudioClip clip){
        label.text=clip.name;
        foreach(var pair in musicTestData){
            if(pair.Key.Contains(clip.name)){
                label.text=$"{clip.name} {pair.Value/1024}kB";
            }
        }

    }

    void Play(AudioClip clip){
        StartCoroutine(sequencePlay(clip));
    }

    /// <summary>
    /// Stops current playback, waits 0.25 s, then starts the new clip after another 0.25 s, so
    /// sound begins about half a second after the call.
    /// </summary>
    IEnumerator sequencePlay(AudioClip clip){
        source.Stop();
        yield return new WaitForSeconds(.25f); //stupid unity sound issues.
        source.clip = clip;
        source.PlayDelayed(0.25f);
    }

    public void Play1(){
        Play(Clip1);
    }
    public void Play2(){
        Play(Clip2);
    }
    public void Play3(){
        Play(Clip3);
    }

    public void Play4(){
        Play(Clip4);
    }

    public void Play5(){
        Play(Clip5);
    }



    public void Shush(){
        source.Stop();
    }
}
