/*
 * copyFrom and copyTo build new lists and dictionaries each way, so the save object and the live
 * ModeData never share a collection; mergeTo instead folds this saved copy into the live data.
 */
using System;
using System.Collections.Generic;

namespace Tether {
	// A mode's progress as it is written to the save file and the cloud save.
	[Serializable]
	public class ProgressSaveData {
		public AppModel.Mode id;
		public float topScore;
		public int cookieCounter;
		public List<ProgressModel.LevelStatus> easy = new List<ProgressModel.LevelStatus>();
		public List<ProgressModel.LevelStatus> med = new List<ProgressModel.LevelStatus>();
		public List<ProgressModel.LevelStatus> hard = new List<ProgressModel.LevelStatus>();
		public List<ProgressModel.LevelStatus> secret = new List<ProgressModel.LevelStatus>();
		public Dictionary<string, int> markers = new Dictionary<string, int>();

		public void copyFrom(ProgressModel.ModeData md) {
			id = md.id;
			topScore = md.topScore;
			cookieCounter = md.cookieCounter;
			easy = new List<ProgressModel.LevelStatus>(md.easy);
			med = new List<ProgressModel.LevelStatus>(md.med);
			hard = new List<ProgressModel.LevelStatus>(md.hard);
			secret = new List<ProgressModel.LevelStatus>(md.secret);
			markers = new Dictionary<string, int>(md.markers);
		}

		public void copyTo(ProgressModel.ModeData md) {
			md.id = id;
			md.topScore = topScore;
			md.cookieCounter = cookieCounter;
			md.easy = new List<ProgressModel.LevelStatus>(easy);
			md.med = new List<ProgressModel.LevelStatus>(med);
			md.hard = new List<ProgressModel.LevelStatus>(hard);
			md.secret = new List<ProgressModel.LevelStatus>(secret);
			md.markers = new Dictionary<string, int>(markers);
		}

		// the best of both: the higher score and counters, every level flag either side has
		public void mergeTo(ProgressModel.ModeData md) {
			// debugMode here and debugTier in merge are static ProgressModel fields, set before
			// each mergeStatusValue call so whatever reads them during it sees this mode and tier.
			ProgressModel.debugMode = id.ToString();
			md.topScore = Math.Max(md.topScore, topScore);
			md.cookieCounter = Math.Max(md.cookieCounter, cookieCounter);
			merge(md, md.easy, easy, "easy");
			merge(md, md.med, med, "medium");
			merge(md, md.hard, hard, "hard");
			merge(md, md.secret, secret, "secret");
			// Markers keep the larger count per key: live {a:3, c:1} with saved {a:5, b:2} becomes
			// {a:5, b:2, c:1}; keys only on the live side stay.
			foreach (var pair in markers) {
				int mine;
				md.markers[pair.Key] = md.markers.TryGetValue(pair.Key, out mine) ? Math.Max(mine, pair.Value) : pair.Value;
			}
		}

		// each level's flags ORed in, logged to the debug console where they change
		static void merge(ProgressModel.ModeData md, List<ProgressModel.LevelStatus> local, List<ProgressModel.LevelStatus> incoming, string tier) {
			ProgressModel.debugTier = tier;
			// Only the first incoming.Count levels are merged, so live entries past the end of the
			// saved list are not touched here; each flag value goes in as an int.
			for (int i = 0; i < incoming.Count; i++) {
				md.mergeStatusValue(local, i, (int)incoming[i]);
			}
		}
	}
}
