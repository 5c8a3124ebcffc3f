using System;
using System.Collections.Generic;
using UnityEngine;

namespace Tether {
	// What the player owns: currencies (stars) and items (balls, schemes, IAP items), kept between runs.
	public class Inventory {
		public enum Currency {
			Stars,
		}

		[Serializable]
		public class InventoryItem {
			public string itemID;
			public int cost;
			public Availability avail;
		}

		[Serializable]
		public class InventorySaveData {
			public Dictionary<string, int> currencies = new Dictionary<string, int>();
			public List<string> items = new List<string>();
		}

		const string prefsKey = "inventory";

		static Inventory instance;
		public static Inventory Instance {
			get {
				if (instance == null) {
					instance = new Inventory();
					instance.load();
				}
				return instance;
			}
		}

		InventorySaveData data = new InventorySaveData();
		// as written, whatever resolver the level loader gives the shared JSON settings (a camel-case one would rename the currencies)
		static readonly Newtonsoft.Json.JsonSerializerSettings jsonSettings = new Newtonsoft.Json.JsonSerializerSettings { ContractResolver = new Newtonsoft.Json.Serialization.DefaultContractResolver() };

		void load() {
			string json = PlayerPrefs.GetString(prefsKey, "");
			if (json.Length > 0) {
				data = Newtonsoft.Json.JsonConvert.DeserializeObject<InventorySaveData>(json);
			}
		}

		public void save(bool toCloud) {
			PlayerPrefs.SetString(prefsKey, Newtonsoft.Json.JsonConvert.SerializeObject(data, jsonSettings));
		}

		public void saveToCloud(CloudSaveData csd) {
			csd.addChunk("inventory", data);
		}

		// the cloud's items joined to these and its stars added, as the stars earned are merged
		public void mergeFromCloudSave(CloudSaveData csd) {
			InventorySaveData cloud = csd.getChunk<InventorySaveData>("inventory");
			if (cloud == null) return;
			foreach (var pair in cloud.currencies) {
				data.currencies[pair.Key] = (data.currencies.TryGetValue(pair.Key, out int value) ? value : 0) + pair.Value;
			}
			foreach (string itemID in cloud.items) {
				if (!data.items.Contains(itemID)) data.items.Add(itemID);
			}
			save(false);
		}

		public int getCurrency(Currency currency) {
			int value;
			return data.currencies.TryGetValue(currency.ToString(), out value) ? value : 0;
		}

		public void earn(Currency currency, int amount) {
			data.currencies[currency.ToString()] = getCurrency(currency) + amount;
			save(false);
		}

		// stars earned, doubled for a player who bought doubled stars
		public int starMultiplier(int stars) {
			return checkItemOwned(IAPItem.DoubledStars.ToString()) ? stars * 2 : stars;
		}

		public bool checkItemOwned(string itemID) {
			return data.items.Contains(itemID);
		}

		public void grantItem(InventoryItem item) {
			if (item != null && !data.items.Contains(item.itemID)) {
				data.items.Add(item.itemID);
				save(false);
			}
		}

		public void deleteItem(InventoryItem item) {
			if (data.items.Remove(item.itemID)) {
				save(false);
			}
		}

		// pays the item's cost; keepItem: the item is owned from then on (a consumable is not)
		public bool buyItem(InventoryItem item, Currency currency, string category, bool keepItem) {
			if (getCurrency(currency) < item.cost) {
				return false;
			}
			data.currencies[currency.ToString()] = getCurrency(currency) - item.cost;
			if (currency == Currency.Stars) {
				AchieveStats.Instance.increment(AchieveStatsKey.StarsSpent, item.cost);
			}
			if (keepItem && !data.items.Contains(item.itemID)) {
				data.items.Add(item.itemID);
			}
			save(false);
			Analytics.track("Purchase", "Item", item.itemID, "Category", category, "Cost", item.cost);
			return true;
		}
	}
}
