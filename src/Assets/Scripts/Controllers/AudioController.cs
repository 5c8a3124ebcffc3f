using UnityEngine;

public class AudioController : MonoBehaviour {
    public static AudioController instance;
	public MasterAudioModel audioModel;
	public float musicDelay; //for scenes that need a delay ... -1f is basically 'no music' for this scene

    public AudioController() {
    }

	void Awake() {
        // The first instance is kept. Later copies destroy their whole game object.
        if (instance == null) {
            instance = this;
        } else {
            Destroy(gameObject);
        }
    }

    void Start () {
        DontDestroyOnLoad(gameObject);

        Tether.AudioModel.loadSettings ();

        //adding option for delay on music, needed for some scene transitions
        if (musicDelay >= 0f) {
			StartCoroutine (Tether.Anim.delay (musicDelay, () => {
				audioModel.PlayMusic(audioModel.music, true, false, 0f);
			}));
        }
    }

	public void PauseMusic() {
		audioModel.PauseMusic (true);
	}

	public void ResumeMusic() {
		audioModel.ResumeMusic (true);
	}

	/// <summary>
	/// Passes true as the third flag, unlike the scene's normal music calls.
	/// </summary>
	public void overrideMusic(AudioSource newMusic) {
        audioModel.PlayMusic(newMusic, true, true, 0f);
    }

	public void normalMusic() {
		audioModel.PlayMusic(audioModel.music, false, false, 0f);
    }

	public void PlayMusic() {
		audioModel.PlayMusic (audioModel.music, true, false, 0f);
	}
}
