using System;
using System.Collections.Generic;

namespace Tether {
	// The progress data common to all modes (timestamps and other keyed values) as written to its save file.
	[Serializable]
	public class ProgressSaveCommonData {
		public Dictionary<string, string> data = new Dictionary<string, string>();

		public void copyFrom(Dictionary<string, string> common) {
			data = new Dictionary<string, string>(common);
		}

		public void copyTo(Dictionary<string, string> common) {
			foreach (var pair in data) {
				common[pair.Key] = pair.Value;
			}
		}
	}
}
