using System.Collections.Generic;
using UnityEngine;

// A switch in a level: the ball that passes it moves every switch on to the next channel; each switch
// shows only its active channel's objects (e.g. which of two walls stands).
public class ObstacleChannelSwitch : MonoBehaviour {
	static List<ObstacleChannelSwitch> active = new List<ObstacleChannelSwitch>();
	static int channel;

	public GameObject[] channels;

	public static void setAllChannels(int newChannel) {
		channel = newChannel;
		foreach (ObstacleChannelSwitch s in active) {
			s.showChannel();
		}
	}

	void OnEnable() {
		active.Add(this);
		showChannel();
	}

	void OnDisable() {
		active.Remove(this);
	}

	void showChannel() {
		for (int i = 0; i < channels.Length; i++) {
			channels[i].SetActive(i == channel % channels.Length);
		}
	}

	void OnTriggerEnter2D(Collider2D other) {
		if (other.GetComponent<ColorBall>() != null) {
			setAllChannels(channel + 1);
		}
	}
}
