using System;
using System.Collections.Generic;
using UnityEngine;

// The popups a screen may open on arrival (new feature, review, endless, ...): each registers with a
// priority, and show() opens only the most important one, closing the others.
public class PopupManager {
	public static PopupManager Instance = new PopupManager();

	class Popup {
		public string id;
		public int priority;
		public Action show;
		public Action hide;
	}

	List<Popup> popups = new List<Popup>();

	public void reset() {
		popups.Clear();
	}

	public void register(string id, int priority, Action show, Action hide) {
		popups.RemoveAll(p => p.id == id);
		popups.Add(new Popup { id = id, priority = priority, show = show, hide = hide });
	}

	public void show() {
		if (popups.Count == 0) {
			return;
		}
		popups.Sort((a, b) => b.priority.CompareTo(a.priority));
		Debug.Log("popup " + popups[0].id);
		popups[0].show();
		for (int i = 1; i < popups.Count; i++) {
			popups[i].hide();
		}
	}
}
