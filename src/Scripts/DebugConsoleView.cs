using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

// The on-screen debug console of test builds: the last lines written, shown when the console is on.
public class DebugConsoleView : MonoBehaviour {
	public Text output;
	public int maxLines = 40;

	static DebugConsoleView instance;
	static readonly List<string> lines = new List<string>();
	static bool killed;

	void Awake() {
		instance = this;
		refresh();
	}

	void OnDestroy() {
		if (instance == this) instance = null;
	}

	public static void writeLine(string line) {
		if (killed) return;
		lines.Add(line);
		if (lines.Count > 200) lines.RemoveAt(0);
		if (SettingsModel.Instance.debugConsoleEnabled) {
			Debug.Log("[console] " + line);
		}
		if (instance != null) instance.refresh();
	}

	// removes the console for good (production builds)
	public static void kill() {
		killed = true;
		lines.Clear();
		if (instance != null) Destroy(instance.gameObject);
	}

	void refresh() {
		if (output == null) return;
		int from = Mathf.Max(0, lines.Count - maxLines);
		output.text = string.Join("\n", lines.GetRange(from, lines.Count - from));
	}
}
