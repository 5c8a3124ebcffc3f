using UnityEngine;

namespace Tether {
	// Game time by channel: the level's animations and the player's ball read their time here.
	public class TimeModel {
		public enum Channel {
			Level,
			Player
		}

		public static TimeModel Instance = new TimeModel();

		public float timeSinceLoad(Channel channel = Channel.Level) {
			return Time.timeSinceLevelLoad;
		}

		public float fixedTimeSinceLoad(Channel channel = Channel.Level) {
			return Time.timeSinceLevelLoad;
		}

		public float deltaTime(Channel channel = Channel.Level) {
			return Time.deltaTime;
		}

		public float fixedDeltaTime(Channel channel = Channel.Level) {
			return Time.fixedDeltaTime;
		}

		public bool isPaused(Channel channel) {
			return Time.timeScale == 0;
		}

		public int getFixedFrameCount() {
			return Time.frameCount;
		}
	}
}
