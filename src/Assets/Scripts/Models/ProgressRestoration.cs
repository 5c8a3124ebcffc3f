using System.Collections.Generic;
using UnityEngine;

namespace Tether {
	// Gives back progress that an older build lost by cutting level lists short: in each level group,
	// every level before the furthest one done is opened and done again. It runs once an install
	// (until lostKey is cleared, as the truncation test does).
	public static class ProgressRestoration {
		public const string lostKey = "progressRestorationChecked";

		public static void CheckLostProgress() {
			if (AchieveStats.Instance.getDirect(lostKey)) {
				return;
			}
			int restored = 0;
			foreach (ProgressModel.ModeData md in ProgressModel.Instance.modeData) {
				restored += restore(md, md.easy, GameModeModel.LevelDifficulty.Easy);
				restored += restore(md, md.med, GameModeModel.LevelDifficulty.Medium);
				restored += restore(md, md.hard, GameModeModel.LevelDifficulty.Hard);
				restored += restore(md, md.secret, GameModeModel.LevelDifficulty.Secret);
			}
			if (restored > 0) {
				DebugConsoleView.writeLine("ProgressRestoration: restored " + restored + " levels");
				ProgressModel.Instance.save(true);
			}
			AchieveStats.Instance.setDirect(lostKey, true);
		}

		static int restore(ProgressModel.ModeData md, List<ProgressModel.LevelStatus> list, GameModeModel.LevelDifficulty diff) {
			int furthest = list.FindLastIndex(s => (s & ProgressModel.LevelStatus.Done) != 0);
			int restored = 0;
			for (int i = 0; i < furthest; i++) {
				if (!md.getDone(diff, i)) {
					md.setOpen(diff, i);
					md.setDone(diff, i);
					restored++;
				}
			}
			return restored;
		}
	}
}
