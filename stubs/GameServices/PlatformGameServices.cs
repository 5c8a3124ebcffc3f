// Stand-in for the platform's game services (Google Play Games / Game Center), a sign-in service that
// can't be had here: a local player who signs in at once, achievements reported to it kept for the run,
// and the saved game (cloud save) kept as a file in the data folder.
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace GameServices
{
	public static class PlatformGameServices
	{
		static readonly HashSet<string> achievements = new HashSet<string>();
		public static bool Authenticated { get; private set; }
		public static string PlayerId => "local-player";
		static string SaveFile => Path.Combine(Application.persistentDataPath, "cloudsave.bin");

		public static void Authenticate(Action<bool, string> done)
		{
			Authenticated = true;
			done(true, "Success");
		}

		public static void ReportAchievement(string id, Action<bool> done)
		{
			achievements.Add(id);
			done?.Invoke(true);
		}

		public static IEnumerable<string> UnlockedAchievements => achievements;

		public static void WriteSavedGame(byte[] data)
		{
			Directory.CreateDirectory(Application.persistentDataPath);
			File.WriteAllBytes(SaveFile, data);
		}

		public static byte[] ReadSavedGame() => File.Exists(SaveFile) ? File.ReadAllBytes(SaveFile) : null;

		public static void DeleteSavedGame()
		{
			if (File.Exists(SaveFile)) File.Delete(SaveFile);
		}
	}
}
