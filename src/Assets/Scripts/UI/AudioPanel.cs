/*
 * Must be set up with init before use: init records the delegate, loads AudioModel's stored
 * settings and fills both labels, hiding the panel if asked. After that, show, hide and the two
 * toggles open or close the panel or flip one AudioModel switch. Each of them ends by refreshing
 * the labels or telling the delegate.
 */
using Tether;
using UnityEngine;
using UnityEngine.UI;

// The sound and music switches: a panel opened over the screen; each switch is kept by AudioModel.
public class AudioPanel : MonoBehaviour {
	public Text audioValue;
	public Text musicValue;

	IAudioPanelDelegate panelDelegate;

	public void init(IAudioPanelDelegate del, bool startHidden) {
		panelDelegate = del;
		// Loaded before setLabels runs, so the first labels read the settings just loaded.
		AudioModel.loadSettings();
		setLabels();
		if (startHidden) {
			gameObject.Deactivate();
		}
	}

	public void show() {
		gameObject.Activate();
		// Refreshed on every show so the labels match AudioModel when the panel opens.
		setLabels();
		if (panelDelegate != null) {
			panelDelegate.audioPanelShown();
		}
	}

	public void hide() {
		MasterAudioModel.playButtonTap();
		gameObject.Deactivate();
		if (panelDelegate != null) {
			panelDelegate.audioPanelHidden();
		}
	}

	public void toggleAudio() {
		AudioModel.enableAudio(!AudioModel.audioEnabled);
		MasterAudioModel.playButtonTap();
		setLabels();
	}

	public void toggleMusic() {
		MasterAudioModel.playButtonTap();
		AudioModel.enableMusic(!AudioModel.musicEnabled);
		setLabels();
	}

	void setLabels() {
		if (audioValue != null) {
			audioValue.text = AudioModel.audioEnabled ? "ON" : "OFF";
		}
		if (musicValue != null) {
			musicValue.text = AudioModel.musicEnabled ? "ON" : "OFF";
		}
	}
}
