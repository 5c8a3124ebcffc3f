// Told when the audio panel opens and closes (the home screen hides what is under it).
public interface IAudioPanelDelegate {
	void audioPanelShown();
	void audioPanelHidden();
}
