using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Tether;

// The colour schemes the player can own (the game's four colours and the background, recoloured):
// the catalog (price in stars) and the scheme in use.
public class SchemeModel {
	public class SchemeItem : Inventory.InventoryItem {
		public Color blueColor;
		public Color goldColor;
		public Color pinkColor;
		public Color purpleColor;
		public Color backColor;
	}

	public static SchemeModel Instance = new SchemeModel();

	// the first scheme is the game's own colours, everyone's from the start
	readonly List<SchemeItem> schemes = new List<SchemeItem> {
		scheme("Classic", 0, Colors.switchBlue(), Colors.switchGold(), Colors.switchPink(), Colors.switchPurple(), new Color(0.16f, 0.16f, 0.16f)),
		scheme("Pastel", 150, new Color(0.6f, 0.85f, 1f), new Color(1f, 0.9f, 0.6f), new Color(1f, 0.7f, 0.8f), new Color(0.8f, 0.7f, 1f), new Color(0.3f, 0.3f, 0.4f)),
		scheme("Neon", 300, new Color(0f, 1f, 1f), new Color(1f, 1f, 0f), new Color(1f, 0f, 1f), new Color(0.5f, 0f, 1f), Colors.black()),
	};

	static SchemeItem scheme(string id, int cost, Color blue, Color gold, Color pink, Color purple, Color back) {
		return new SchemeItem { itemID = id, cost = cost, avail = Availability.Store, blueColor = blue, goldColor = gold, pinkColor = pink, purpleColor = purple, backColor = back };
	}

	const string activeKey = "active-scheme";

	public List<SchemeItem> getSchemes() {
		return schemes;
	}

	public SchemeItem getItem(string itemID) {
		return schemes.FirstOrDefault(s => s.itemID == itemID);
	}

	// the scheme in use, chosen in the store (the game's own colours until one is chosen)
	public SchemeItem getActiveScheme() {
		return getItem(PlayerPrefs.GetString(activeKey)) ?? schemes[0];
	}

	public void setActiveScheme(SchemeItem scheme) {
		PlayerPrefs.SetString(activeKey, scheme.itemID);
	}
}
