using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using UnityEngine;

/// <summary>
/// Loader/saver for level files.
/// </summary>
public class LevelLayoutLoader {
	/// <summary>
	/// Singleton handling.
	/// </summary>
	private static LevelLayoutLoader _instance;
	public static LevelLayoutLoader Instance {
		get {
			// Created lazily. The first access also replaces JsonConvert.DefaultSettings for the
			// whole process, so every later JsonConvert call uses these settings.
			if (_instance == null) {
				_instance = new LevelLayoutLoader();

				// Builds on any defaults already installed instead of discarding them.
				JsonSerializerSettings settings = JsonConvert.DefaultSettings != null ? JsonConvert.DefaultSettings() : new JsonSerializerSettings();
				// This resolver camel-cases dictionary keys as well, so customParams keys are
				// rewritten on save.
				settings.ContractResolver = new CamelCasePropertyNamesContractResolver();
				// Null fields are left out of saved files, and explicit nulls in a loaded file are
				// skipped.
				settings.NullValueHandling = NullValueHandling.Ignore;
				settings.Converters.Add(new Newtonsoft.Json.Converters.NullableVectorConverter());
				JsonConvert.DefaultSettings = () => settings;
			}

			return _instance;
		}
	}

	/// <summary>
	/// Loads a list of obstacles (level) from a file.
	/// </summary>
	/// <returns>List of all level contain in the level.</returns>
	/// <param name="file">TextAsset to load.</param>
	public List<ObstacleEntry> loadObstacles(TextAsset file) {
		// Malformed JSON throws. The serializer settings are in place only after Instance has been
		// read.
		List<ObstacleEntry> items = JsonConvert.DeserializeObject<List<ObstacleEntry>>(file.text);
		return items;
	}

	/// <summary>
	/// Saves a list of obstacles (level) to a file.
	/// </summary>
	/// <param name="path">Path.</param>
	/// <param name="items">Items.</param>
	/// <param name="forcePos">Flag if position should be saved if it hasn't been changed.</param>
	/// <param name="forceRot">Flag if rotation should be saved if it hasn't been changed.</param>
	public void saveObstacles(string path, List<Tether.LevelItem> items, bool forcePos, bool forceRot) {
		List<ObstacleEntry> entries = new List<ObstacleEntry>();
		foreach (Tether.LevelItem item in items) {
			ObstacleEntry entry = new ObstacleEntry();
			entry.name = item.spawnName;
			// A speed of 1 and a custom difficulty of 0 count as defaults and are omitted. Size,
			// difficulty and the other fields are never written here.
			if (item.speed != 1f) entry.speed = item.speed;
			if (item.customDifficulty != 0f) entry.customDiff = item.customDifficulty;
			// The tests use the start values but write the live world transform. A moved item
			// whose startPos is zero therefore gets no position unless forcePos is set.
			if (forcePos || item.startPos != Vector3.zero) entry.pos = item.transform.position;
			if (forceRot || item.startAngles != Vector3.zero) entry.rot = item.transform.eulerAngles;
			if (item.startScale != Vector3.one) entry.scale = item.transform.localScale;
			entries.Add(entry);
		}
		// Overwrites any existing file at path.
		System.IO.File.WriteAllText(path, JsonConvert.SerializeObject(entries, Formatting.Indented));
	}


	/// <summary>
	/// Data structure for holding a level item.
	/// </summary>
	public class ObstacleEntry {
		/// <summary>
		/// Name of the item (e.g. PhTriangle, PhBillboardTuto...).
		/// </summary>
		public string name;

		/// <summary>
		/// Speed of the item.
		/// </summary>
		public float? speed;

		/// <summary>
		/// Size of the item (not typically used, e.g. for screen wide items).
		/// </summary>
		public float? size;

		/// <summary>
		/// Difficulty rating of the item.
		/// </summary>
		public int? difficulty;

		/// <summary>
		/// Custom difficulty rating of the item (used for fine-grained control).
		/// </summary>
		public float? customDiff;

		/// <summary>
		/// Position of the item.
		/// </summary>
		public Vector3? pos;

		/// <summary>
		/// Rotation of the item.
		/// </summary>
		public Vector3? rot;

		/// <summary>
		/// Scale of the item.
		/// </summary>
		public Vector3? scale;

		/// <summary>
		/// Color override of the item.
		/// </summary>
		public ColorModel.Preset? forceColor;

		/// <summary>
		/// Camera states caused by the item.
		/// </summary>
		public int? levelChannels;

		/// <summary>
		/// Override of powerup spawn state (useful for breaking gaps).
		/// </summary>
		public bool? forcePowerup;

		/// <summary>
		/// Background color switching for item.
		/// </summary>
		public Vector4? powerupArray;

		/// <summary>
		/// Custom params for the item.
		/// </summary>
		public Dictionary<string, string> customParams;
	}
}
