using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using UnityEngine;
using UnityEngine.UI;

using Newtonsoft.Json;

namespace Tether {
	/// <summary>
	/// ProgressModel: app data that tracks a player's progress.
	/// This is a singleton, so use Instance to access
	/// Loads completion and unlock status
	/// Persistent data is saved per mode in progress_m{n}.dat, plus progress_common.dat, in persistentDataPath
	/// </summary>
	public class ProgressModel {
		private static ProgressModel _instance = null;
		public static ProgressModel Instance {
			get {
				// _instance is assigned before load() runs because load reaches expandList and
				// setAvailable, which read ProgressModel.Instance.BADBAD. If the assignment came
				// after load, that read would build and load another instance, over and over.
				if( _instance == null ) {
					_instance = new ProgressModel();
					_instance.load();
					// This runs after load, so the check sees the data just read from disk, or
					// fresh defaults when no files exist.
					ProgressRestoration.CheckLostProgress();
				}
				return _instance;
			}
		}

		protected string progressFilename(AppModel.Mode modeID)
		{
			// The file name uses the numeric enum value, so reordering AppModel.Mode points each
			// mode at another mode's file.
			return Application.persistentDataPath + "/progress_m" + ((int)modeID).ToString() + ".dat";
		}
		protected string legacyFilename()
		{
			return Application.persistentDataPath + "/progress.dat";
		}

		protected string commonFilename()
		{
			return Application.persistentDataPath + "/progress_common.dat";
		}

		/// <summary>
		/// Has no body. A call through Instance still runs the first load.
		/// </summary>
		public void touch() {
		}

		/// <summary>
		/// Current save data version. If the format needs to be changed for some reason, bump this and it will start over from empty save data.
		/// </summary>
		public static int Version = 3;

		/// <summary>
		/// Datestamp for previous save data to be considered equivalent to zero max extent unlocked.
		/// </summary>
		private static DateTime defaultTimestamp;

		
		// True if save data has been synchronized with cloud save (through user login)
		// This allows earlier guest status and restored backups to avoid overriding some real data in the cloud
		private bool cloudSynced = false;

		/// <summary>
		/// Which extent (level number, basically) is the max the player has unlocked in progress.
		/// Sent to analytics as a user property.
		/// </summary>
		public int maxExtent = 0;

		public bool BADBAD = false; // HACK for debug List of LevelStatus

		public static string debugTier = "(none)";
		public static string debugMode = "(none)";


		/// <summary>
		/// Flags for level completion and progress tracking.
		/// Each one means a different thing for different modes.
		/// </summary>
		[Flags]
		public enum LevelStatus {
			Locked = 0,     	// not unlocked
			Open = 1,       	// unlocked
			Done = 2,       	// completed

			Star = 4,       	// completed with bonus challenge (e.g. gold cookie)
			Key = 8,			// found secret password (e.g. easter eggs step challenge doors to secret modes)
		};


		/// <summary>
		/// Serialized save data for a play mode.
		/// </summary>
		[Serializable]
		public class ModeData {

			public AppModel.Mode id;

			// endless stuff
			public float topScore;

			// glass expedition stuff
			public List<LevelStatus> easy;
			public List<LevelStatus> med;
			public List<LevelStatus> hard;
			public List<LevelStatus> secret;

			// generic string key/value lookup with int
			public Dictionary<string,int> markers;

			// some modes count cookies collected, which works with bonus games
			public int cookieCounter;

			public ModeData() {
				topScore = 0.0f;
				cookieCounter = 0;

				easy = new List<LevelStatus>();
				med = new List<LevelStatus>();
				hard = new List<LevelStatus>();
				secret = new List<LevelStatus>();
				markers = new Dictionary<string,int>();
			}
			/// <summary>
			/// Order gives precedence: Star, then Key, then Done, then Open. A level with several
			/// bits shows only the highest one. Locked is zero, so it must be tested before any
			/// mask.
			/// </summary>
			private string code(LevelStatus stat) {
				if( stat == LevelStatus.Locked ) return ".";
				if( (stat & LevelStatus.Star) != LevelStatus.Locked ) return "*";
				if( (stat & LevelStatus.Key) != LevelStatus.Locked ) return "/";
				if( (stat & LevelStatus.Done) != LevelStatus.Locked ) return "D"; // was already done
				if( (stat & LevelStatus.Open) != LevelStatus.Locked ) return "_";
				return "?";
			}

			private string statusToString(LevelStatus stat) {
				return statusToString((int)stat);
			}
			private string statusToString(int bits) { 
				string s = string.Empty;
				// Prints "locked" whenever the Open bit is clear, even if Done or other bits are
				// set.
				if( (bits & (int)LevelStatus.Open) > 0 ) s += " open";
				else s += " locked";
				if( (bits & (int)LevelStatus.Done) > 0 ) s += " done";
				if( (bits & (int)LevelStatus.Star) > 0 ) s += " star";
				if( (bits & (int)LevelStatus.Key) > 0 ) s += " key";
				return s;
			}
			private void dumpLevelStatus(int i, LevelStatus stat) {
				string s = string.Format(" {0}",i);
				s += statusToString(stat);
				Debug.Log(s);
			}
             
			public void dump() {
				Debug.LogFormat("top score: {0}",topScore);
				Debug.LogFormat("cookie counter: {0}",cookieCounter);
				int doneEasy = easy.Where( x => (x & LevelStatus.Done) > 0).Count();
				int doneMed = med.Where( x => (x & LevelStatus.Done) > 0).Count();
				int doneHard = hard.Where( x => (x & LevelStatus.Done) > 0).Count();
				int doneSecret = secret.Where( x => (x & LevelStatus.Done) > 0).Count();

				Debug.LogFormat("Easy: {0} levels, {1} done",easy.Count,doneEasy);
				Debug.LogFormat("Med: {0} levels, {1} done",med.Count,doneMed);
				Debug.LogFormat("Hard: {0} levels, {1} done",hard.Count,doneHard);
				Debug.LogFormat("Secret: {0} levels, {1} done",secret.Count,doneSecret);

			}

			/// <summary>
			/// Helper function to set the capacity of a mode/difficulty LevelStatus tracking data
			/// Make sure there are enough flags to hold toLevel, since we're about to index it.
			/// </summary>
			/// <param name="list">The list to expand.</param>
			/// <param name="toLevel">The index to expand to.</param>
			private void expandList(List<LevelStatus> list, int toLevel) {
				if( ProgressModel.Instance.BADBAD ) {
					if( toLevel > ProgressModel.Instance.maxExtent ) {
						ProgressModel.Instance.maxExtent = toLevel;
					}

					// The extent tracking and the cap at MaxLevelsInTier only apply while BADBAD
					// is set. Otherwise the list grows to whatever index is asked for.
					if( toLevel > GameModeSettings.MaxLevelsInTier ) {
						toLevel = GameModeSettings.MaxLevelsInTier;
					}
				}
				// Grows the list so that toLevel is a valid index. For example, Count 3 and
				// toLevel 5 adds indices 3, 4 and 5, leaving Count 6. A negative or already
				// covered toLevel leaves the list as it is.
				if( list.Count <= toLevel ) {
					for(int i=list.Count;i<=toLevel;i++) {
						list.Add(LevelStatus.Locked);
					}
				}
			}

			/// <summary>
			/// Sets the value of a particular flag in a ModeData, based on the Mode itself (e.g. ModeData.id)
			/// </summary>
			/// <returns><c>true</c>, if status flag changed, <c>false</c> otherwise.</returns>
			/// <param name="list">The list to set the flag in.</param>
			/// <param name="level">The level index to set.</param>
			/// <param name="statusBit">The flag to apply</param>
			public bool setStatusFlag(List<LevelStatus> list, int level, LevelStatus statusBit) {
				// Writes only when none of the requested bits are set yet. If a combined flag
				// overlaps the stored bits even partly, nothing is written and false is returned.
				expandList(list, level);
				int was = (int)list[level];
				int bits = (int)statusBit;
				// nothing to do, already set
				if( (was & bits) == 0 ) {
					// not already open, so do it:
					list[level] = (LevelStatus)(was | bits);
					return true;
				}
				return false;
			}

			/// <summary>
			/// Unsafely sets the value of a LevelStatus, where the specified value is NOT masked against existing values
			/// </summary>
			/// <param name="list">List.</param>
			/// <param name="level">Level.</param>
			/// <param name="statusValue">Status value.</param>
			public void setStatusValue(List<LevelStatus> list, int level, int statusValue) { 
				// Replaces every bit, so this can clear Done, Star or Key that were set before.
				expandList(list, level);
				list[level] = (LevelStatus)(statusValue);
			}

			/// <summary>
			/// Merges a known LevelStatus into this list, where
			/// source bits are only CHECKED. So if source has a bit, but
			/// existing data doesn't have the bit, then the bit is ORED into the existing data.
			/// </summary>
			/// <param name="list">List.</param>
			/// <param name="level">Level.</param>
			/// <param name="statusValue">Status value.</param>
			public void mergeStatusValue(List<LevelStatus> list, int level, int statusValue) {
				// OR-merge: bits are only ever added. For example, stored Open (1) merged with
				// Done|Star (6) becomes 7. The log line is written only when the value actually
				// changes.
				expandList(list, level);
				int was = (int)list[level];
				int becomes = statusValue | was;
				if( was != becomes ) {
					string msg = string.Format("{0} {1} {2}: {3} => {4}", debugMode, debugTier,level, statusToString(was), statusToString(becomes));

					DebugConsoleView.writeLine(msg);
				}
				list[level] = (LevelStatus)(statusValue | (int)list[level]);
			}


			/// <summary>
			/// Sets how many levels are in a list
			/// </summary>
			/// <param name="diff">Diff.</param>
			/// <param name="levels">Levels.</param>
			public void setAvailable(GameModeModel.LevelDifficulty diff, int levels) {
				// Normally expandList(list, levels) makes levels+1 entries, so 10 levels give
				// indices 0..10. With BADBAD the count is dropped by one first, giving indices
				// 0..9. An unlisted difficulty changes nothing.
				if( ProgressModel.Instance.BADBAD ) {
					levels--;

					Debug.LogFormat("setAvailable {0}: {1}",diff.ToString(),levels);
				}
				switch( diff ) {
				case GameModeModel.LevelDifficulty.Secret: 	expandList(secret,levels); break;
				case GameModeModel.LevelDifficulty.Hard: 	expandList(hard,levels);   break;
				case GameModeModel.LevelDifficulty.Medium: 	expandList(med,levels);    break;
				case GameModeModel.LevelDifficulty.Easy: 	expandList(easy,levels);   break;
				}
			}

			/// <summary>
			/// Sees if a flag for a LevelStatus is set in a list. Use the specific functions if you can.
			/// Open means something different per list, though.
			/// Open is actually a special case. AVOID.
			/// </summary>
			/// <returns><c>true</c>, if flag is set.</returns>
			/// <param name="list">The list to look in.</param>
			/// <param name="level">The index to look at.</param>
			/// <param name="whichBit">the flag to check.</param>
			private bool getStatusFlag(List<LevelStatus> list, int level, LevelStatus whichBit) {
				// Indices outside the list read as Open and as no other flag. So a level past the
				// stored data shows as unlocked but never done.
				if( level < 0 || level >= list.Count ) {
					if( whichBit == LevelStatus.Open ) return true;
					return false;
				}
				return ((int)list[level] & (int)whichBit) > 0;
			}

			/// <summary>
			/// Set Open Flag (probably true)
			/// </summary>
			/// <returns><c>true</c>, if status flag changed, <c>false</c> otherwise.</returns>
			/// <param name="diff">Difficulty.</param>
			/// <param name="level">Level.</param>
			public bool setOpen(GameModeModel.LevelDifficulty diff, int level) {
				return setFlag(diff, level, LevelStatus.Open);
			}

			/// <summary>
			///  Is this level open?
			/// </summary>
			/// <returns><c>true</c>, if flag is set.</returns>
			/// <param name="diff">Difficulty.</param>
			/// <param name="level">Level.</param>
			public bool getOpen(GameModeModel.LevelDifficulty diff, int level) {
				return getFlag(diff, level, LevelStatus.Open);
			}

			/// <summary>
			/// Set Done Flag (probably true)
			/// </summary>
			/// <returns><c>true</c>, if status flag changed, <c>false</c> otherwise.</returns>
			/// <param name="diff">Difficulty.</param>
			/// <param name="level">Level.</param>
			public bool setDone(GameModeModel.LevelDifficulty diff, int level) {
				return setFlag(diff, level, LevelStatus.Done);
			}

			/// <summary>
			/// Is this level Done?
			/// </summary>
			/// <returns><c>true</c>, if flag is set.</returns>
			/// <param name="diff">Difficulty.</param>
			/// <param name="level">Level.</param>
			public bool getDone(GameModeModel.LevelDifficulty diff, int level) {
				return getFlag(diff, level, LevelStatus.Done);
			}

			/// <summary>
			/// set a flag for a specified mode and level
			/// </summary>
			/// <returns><c>true</c>, if status flag changed, <c>false</c> otherwise.</returns>
			/// <param name="diff">Difficulty (List) to modify</param>
			/// <param name="level">Level index.</param>
			/// <param name="flag">Flag to set.</param>
			public bool setFlag(GameModeModel.LevelDifficulty diff, int level, LevelStatus flag) {
				switch( diff ) {
				case GameModeModel.LevelDifficulty.Secret: 	return setStatusFlag(secret,level, flag);
				case GameModeModel.LevelDifficulty.Hard: 	return setStatusFlag(hard,level, flag);
				case GameModeModel.LevelDifficulty.Medium: 	return setStatusFlag(med,level, flag);
				case GameModeModel.LevelDifficulty.Easy: 	return setStatusFlag(easy,level, flag);
				}
				return false;
			}

			/// <summary>
			/// get the value of a flag for a specific mode/level
			/// </summary>
			/// <returns><c>true</c>, if flag is set.</returns>
			/// <param name="diff">Difficulty (list) to check</param>
			/// <param name="level">Level index.</param>
			/// <param name="flag">Flag to check.</param>
			public bool getFlag(GameModeModel.LevelDifficulty diff, int level, LevelStatus flag) {
				switch( diff ) {
				case GameModeModel.LevelDifficulty.Secret: 	return getStatusFlag(secret,level, flag);
				case GameModeModel.LevelDifficulty.Hard: 	return getStatusFlag(hard,level, flag);
				case GameModeModel.LevelDifficulty.Medium: 	return getStatusFlag(med,level, flag);
				case GameModeModel.LevelDifficulty.Easy: 	return getStatusFlag(easy,level, flag);
				}
				return false;
			}

			/// <summary>
			/// Counts the number of status flags in this mode.
			/// </summary>
			/// <returns>The number of status flags.</returns>
			/// <param name="whichStatus">Status.</param>
			public int countStatusFlags(LevelStatus whichStatus) {
				// Counts levels that have any of the given bits, not the number of bits. With a
				// combined flag, each level counts at most once.
				int n = 0;
				int bits = (int)whichStatus;
				for(int i=0;i<secret.Count;i++) {
					n += ((int)secret[i] & bits) > 0 ? 1 : 0;
				}
				for(int i=0;i<hard.Count;i++) {
					n += ((int)hard[i] & bits) > 0 ? 1 : 0;
				}
				for(int i=0;i<med.Count;i++) {
					n += ((int)med[i] & bits) > 0 ? 1 : 0;
				}
				for(int i=0;i<easy.Count;i++) {
					n += ((int)easy[i] & bits) > 0 ? 1 : 0;
				}
				return n;
			}

			/// <summary>
			/// Count the number of open levels in all difficulties
			/// </summary>
			/// <returns>The open.</returns>
			public int countOpen() {
				return countStatusFlags(LevelStatus.Open);
			}

			/// <summary>
			/// Count the number of done levels in all difficulties
			/// </summary>
			/// <returns>The done.</returns>
			public int countDone() {
				return countStatusFlags(LevelStatus.Done);
			}

			/// <summary>
			/// Count the number of stars in all difficulties
			/// </summary>
			/// <returns>The star.</returns>
			public int countStar() {
				return countStatusFlags(LevelStatus.Star);
			}

			/// <summary>
			/// Count the number of keys in all difficulties
			///  Note: expecting only secret mode has keys.
			/// </summary>
			/// <returns>The key.</returns>
			public int countKey() {
				return countStatusFlags(LevelStatus.Key);
			}


			/// <summary>
			/// Count the number of specific flags in all difficulties
			/// </summary>
			/// <returns>The key.</returns>
			/// <param name="flag">Flag.</param>
			public int countFlag(LevelStatus flag) {
				return countStatusFlags(flag);
			}
			
			/// <summary>
			/// Gets the top score. For endless mode, this is the high score.
			/// </summary>
			/// <returns>The top score.</returns>
			public float getTopScore() {
				return topScore;
			}

			/// <summary>
			/// Gets the cookie counter.
			/// </summary>
			/// <returns>The cookie count.</returns>
			public int getCookieCount() {
				return cookieCounter;
			}
			
			/// <summary>
			/// Sets (or adds) marker to the value specified.
			/// 
			/// These are ints, and generic names that won't stomp anything else.
			/// </summary>
			/// <param name="key">Key.</param>
			/// <param name="value">Value.</param>
			public void setMarker(string key, int value) {
				// Creates the dictionary again if the field was left null after construction.
				if( markers == null ) {
					markers = new Dictionary<string,int>();
				}
				markers[key] = value;
			}

			/// <summary>
			/// Gets value of key, or default value if not present.
			/// </summary>
			/// <returns>The marker.</returns>
			/// <param name="key">Key.</param>
			/// <param name="defaultValue">Default value.</param>
			public int getMarker(string key, int defaultValue=0) {
				if( markers == null ) {
					markers = new Dictionary<string,int>();
				}
				// Reading a missing key stores the default. Later reads with a different default
				// still return the first stored value. The stored entry reaches disk only with the
				// next save of this mode.
				if( !markers.ContainsKey( key ) ) {
					markers[key] = defaultValue;
				}
				return markers[key];
			}
		}


		// All the mode contents. Each one handles Mode.Classic, .Walk, .etc
		public List<ModeData> modeData;

		// Shared across all modes. Not mode specific, so only gets loaded once on startup.
		// Values are set directly in the dictionary.
		public Dictionary<string,string> commonData;

		public ProgressModel() {
		}

		private ModeData createModeData(AppModel.Mode modeID) {
			// Safe to call again for the same mode: it returns the existing entry with a warning.
			ModeData md = findMode(modeID);
			if( md != null ) {
				Debug.LogWarningFormat("Tried to create a new ModeData for {0} but already have one in the list", modeID.ToString());
				return md;
			}
			// Create a new one!
			md = new ModeData();
			md.id = modeID;
			// The entry is added before setup, so it is in modeData even if the setup calls below
			// throw.
			modeData.Add(md);

			// setup progress flags for this level
			// Only set these if they make sense for the mode
			if( !GameModeModel.isEndless(modeID) ) {
				foreach( GameModeModel.LevelDifficulty diff in GameModeModel.ChallengeDifficulties ) {
					md.setAvailable(diff,GameModeModel.Instance.getLevelsForGroup(modeID,diff));

					// A zero level is always open to one level
					md.setOpen(diff,0); // First level of first tier unlocked.
				}
			}
			return md;
		}

		protected void load() {
			// Set on every load. getProgressTimestamp falls back to it when common data has no
			// readable stamp.
			defaultTimestamp = new DateTime(2019,1,1);

			DebugConsoleView.writeLine("ProgressModel.load");
			bool newSave = false;

			// Both collections are emptied so that repeated loads do not add a second ModeData per
			// mode.
			if( modeData == null ) {
				modeData = new List<ModeData>();
			} else {
				modeData.Clear();
			}

			if( commonData == null ) {
				commonData = new Dictionary<string,string>();
			} else {
				commonData.Clear();
			}

			Array modeIDs = Enum.GetValues(typeof(AppModel.Mode));

			// Every enum value gets a ModeData: either loaded, or created fresh when its file is
			// missing or unreadable.
			foreach( AppModel.Mode modeID in modeIDs ) {
				string dataFile = progressFilename(modeID);


				bool haveData = false;

				if ( File.Exists (dataFile) ) {

					BinaryFormatter bf = new BinaryFormatter ();
					FileStream file = File.Open (dataFile, FileMode.Open);

					try {
						ProgressSaveData data = null;

						{
							data = (ProgressSaveData)bf.Deserialize (file);
						}

						if( data != null ) {
							ModeData md = findMode(modeID);
							if( md == null ) {
								md = createModeData(modeID);
							}

							// fill in from saved data
							if( BADBAD ) {
								Debug.LogFormat("ProgressModel.load about to copy ProgressSaveData to ModeData for {0}", modeID.ToString());
							}
							data.copyTo(md);

							haveData = true;
						}
						file.Close ();
					}
					catch (Exception e) {
						Debug.Log ("Exception in ProgressModel.load");
						Debug.LogException (e);

						file.Close ();
						// An unreadable file is closed and then deleted. The mode then gets fresh
						// data below and a save is requested, so the bad file is replaced.
						File.Delete (dataFile);
					}
				}
				
				// if we don't have data for this mode, update the new mode, but also
				// create this mode's data and set it up

				if( !haveData ) {
					// If copyTo threw after a ModeData was added, createModeData returns that
					// entry instead of adding a duplicate.
					createModeData(modeID);

					newSave = true;
				}

			}


			// also load common data.
			newSave |= loadCommonData();
			
			// one or more modes set up with new progress, 
			// so save the updated info (this doesn't happen
			// for subsequent runs of the app)
			if( newSave ) {
				requestSave();
			}

			// maxExtent is not reset by load. It only grows inside expandList while BADBAD is set.
			Analytics.setUserProperty("maxExtent", maxExtent);
		}

		/// <summary>
		/// Returns true when the common file is missing or unreadable, so the caller requests a
		/// save. commonData then stays empty, with no timestamp.
		/// </summary>
		protected bool loadCommonData() {
			string dataFile = commonFilename();

			bool newSave = false;
			bool loadedData = false;
			if ( File.Exists (dataFile) ) {

				BinaryFormatter bf = new BinaryFormatter ();
				FileStream file = File.Open (dataFile, FileMode.Open);

				try {
					ProgressSaveCommonData data = null;

					{
						data = (ProgressSaveCommonData)bf.Deserialize (file);
					}

					if( data != null ) {
						// fill in from saved data
						data.copyTo(commonData);

						loadedData = true;
					}
					file.Close ();
				}
				catch (Exception e) {
					Debug.Log ("Exception in ProgressModel.load loading common data");
					Debug.LogException (e);
					
					file.Close ();
					File.Delete (dataFile);
				}
			}
				
			// no common data loaded, so it needs to be saved
			
			if( !loadedData ) {
				newSave = true;
			}

			return newSave;
		}

		public void requestSave() {
			// Only marks the data dirty. Files are written by a later save() call.
			saveNeeded = true;
		}
		
		public bool saveNeeded = false;
		public bool save(bool forced = false) { 
			// A forced save writes even when nothing was marked.
			if( !forced && !saveNeeded ) return false;

			saveNeeded = false;

			BinaryFormatter bf = new BinaryFormatter();
			ProgressSaveData psd = new ProgressSaveData();
			foreach( ModeData md in modeData ) {
				string dataFile = progressFilename(md.id);

				// FileMode.Create truncates any existing file before the new data is written.
				FileStream file = File.Open(dataFile, FileMode.Create);
				if( file != null ) {
					psd.copyFrom(md);
					bf.Serialize(file, psd);
					file.Close();
					file = null;
				}
			}

			// Written after the mode files. Every save also refreshes the timestamp.
			saveCommonData();



			DebugConsoleView.writeLine("ProgressModel.save - save executed");


			return true;
		}

		protected void saveCommonData() {
			BinaryFormatter bf = new BinaryFormatter();

			ProgressSaveCommonData psd = new ProgressSaveCommonData();

			// add "system" level data
			commonData["timestamp"] = DateTime.UtcNow.ToString("r"); // Convert to round-trippable format with GMT

			string dataFile = commonFilename();

			FileStream file = File.Open(dataFile, FileMode.Create);
			if( file != null ) {
				psd.copyFrom(commonData);
				bf.Serialize(file, psd);
				file.Close();
				file = null;
			}
		}

		public void deleteAllData() {
			// remove legacy
			string dataFile = legacyFilename();
			if( File.Exists (dataFile) ) {
				File.Delete (dataFile);
			}

			// remove all progress files
			Array modeIDs = Enum.GetValues(typeof(AppModel.Mode));
			foreach( AppModel.Mode modeID in modeIDs ) {
				dataFile = progressFilename(modeID);
				if( File.Exists (dataFile) ) {
					File.Delete (dataFile);
				}
			}
			dataFile = commonFilename();
			if( File.Exists (dataFile) ) {
				File.Delete (dataFile);
			}

			// Reload with no files present creates default data for every mode and requests a
			// save. The files come back on the next save call.
			load();

			// The active selection is reset, since the progress it pointed into is gone.
			AppModel.ActiveDifficulty =	GameModeModel.LevelDifficulty.Easy;
			AppModel.ActiveLevel = 0;
			AppModel.ActiveDisplayLevel = 0;

		}

		/// <summary>
		/// Find the specific data for a mode
		/// </summary>
		/// <returns>The ModeData for the mode named.</returns>
		/// <param name="id">Identifier.</param>
		/// <param name="addIfMissing">If set to <c>true</c> add if missing.</param>
		private ModeData findMode(AppModel.Mode id, bool addIfMissing = false) { 
			// Find the mode in the modeData list, and return it
			foreach( ModeData md in modeData ) {
				// Linear scan, with at most one entry per mode as kept by createModeData.
				if( md.id == id ) {
					return md;
				}
			}

			// or return null
			if( addIfMissing ) {
				// createModeData never returns null, so callers passing true always get a ModeData
				// back.
				ModeData md = createModeData(id);
				// also make sure we save it after modifications.
				requestSave();
				return md;
			}

			return null;
		}
		public ModeData findMode(AppModel.Mode id) { return findMode(id,false); }

		// Modify a level's flag state
		// Some modes / difficulties use certain bits for required completion, optional/bonus challenge completion, etc.
		public void setLevelFlag(AppModel.Mode id, GameModeModel.LevelDifficulty diff, int level, LevelStatus flag) {
			ModeData md = findMode(id,true); // add if missing

			if( md != null ) {
				md.setFlag(diff,level,flag);
				requestSave();
			}
		}

		// return whether this flag is set.
		public bool getLevelFlag(AppModel.Mode id, GameModeModel.LevelDifficulty diff, int level, LevelStatus flag) {
			ModeData md = findMode(id,false);
			if( md != null )
				return md.getFlag(diff,level,flag);
			return false;
		}


		
		// For now, just works for challenge glass expedition, and whether next level
		// is available for open state.
		public void setLevelOpen(AppModel.Mode id, GameModeModel.LevelDifficulty diff, int level) {
			ModeData md = findMode(id,true); // add if missing
			if( md != null ) {
				md.setOpen(diff, level);
				requestSave();
			}
		}

		public bool getLevelOpen(AppModel.Mode id, GameModeModel.LevelDifficulty diff, int level) {
			ModeData md = findMode(id,false);
			if( md != null ) {
				return md.getOpen(diff,level);
			}
			return false;
		}

		public void setLevelDone(AppModel.Mode id, GameModeModel.LevelDifficulty diff, int level) {
			ModeData md = findMode(id,true); // add if missing
			if( md != null ) {
				md.setDone(diff, level);
				// Finishing a level always opens the next index. Finishing the last of 10 levels
				// opens index 10, which setAvailable already made room for.
				md.setOpen(diff, level+1); // next level open implicity
				requestSave();
			}
		}

		
		public bool getLevelDone(AppModel.Mode id, GameModeModel.LevelDifficulty diff, int level) {
			ModeData md = findMode(id,false);
			if( md != null ) {
				return md.getDone(diff,level);
			}
			return false;
		}

		
		public int countDone(AppModel.Mode id) {
			ModeData md = findMode(id,false);
			if( md != null ) {
				return md.countDone();
			}
			return 0;
		}


		public bool isModeComplete(AppModel.Mode id) {
			int done = countDone(id);
			int total = GameModeModel.Instance.countLevels(id, GameModeModel.Instance.AreSecretsUnlocked(id));
			// Done is counted over all four lists, including secret ones, while the total depends
			// on whether secrets are unlocked. So done can exceed total, which still counts as
			// complete.
			return (done >= total);
		}
		public int countStar(AppModel.Mode id) {
			ModeData md = findMode(id,false);
			if( md != null ) {
				return md.countStar();
			}
			return 0;
		}
		
		public int countKey(AppModel.Mode id) {
			ModeData md = findMode(id,false);
			if( md != null ) {
				return md.countKey();
			}
			return 0;
		}
		
		public int countFlag(AppModel.Mode id, LevelStatus flag) {
			ModeData md = findMode(id,false);
			if( md != null ) {
				return md.countFlag(flag);
			}
			return 0;
		}

		// Set cookie count maximum based on count reached, returning whether there is now a new high score
		public bool setCookieCount(AppModel.Mode id, int count) {
			ModeData md = findMode(id,true); // add if missing
			if( md != null ) {
				// Only a strictly higher count is stored and saved. Equal or lower returns false.
				if( md.cookieCounter < count ) {
					md.cookieCounter = count;
					requestSave();
					return true;
				}
			}
			return false;
		}

		public int getCookieCount(AppModel.Mode id) {
			ModeData md = findMode(id,false);
			if( md != null ) {
				return md.getCookieCount();
			}
			return 0;
		}
		
		// Set top score maximum based on count reached, returning whether there is now a new high score
		public bool setTopScore(AppModel.Mode id, float score) {
			ModeData md = findMode(id,true); // add if missing
			if( md != null ) {
				// Only a strictly higher score is stored and saved. Equal or lower returns false.
				if( md.topScore < score) {
					md.topScore = score;
					requestSave();
					return true;
				}
			}
			return false;
		}

		public float getTopScore(AppModel.Mode id) {
			ModeData md = findMode(id,false);
			if( md != null ) {
				return md.getTopScore();
			}
			return 0.0f;
		}

		// Set mode-specific markers for use in different ways
		// Mostly to solve boolean issues that are fairly rare, and don't need a direct field.
		public bool setLevelMarker(AppModel.Mode id, string key, int value) {
			ModeData md = findMode(id,true); // add if missing
			if( md != null ) {
                md.setMarker(key,value);
				requestSave();
				// Always true, because adding a missing mode always yields a ModeData.
				return true;
			}
			return false;
		}
		
		public int getLevelMarker(AppModel.Mode id, string key) {
			ModeData md = findMode(id,false);
			if( md != null ) {
                return md.getMarker(key);
			}
			return 0;
		}




		/// <summary>
		/// Calculates the sum of scores for all endless modes
		/// 
		/// Combining across modes is a little odd since each endless mode is scored arbitraily
		/// </summary>
		/// <returns>The scores not classic.</returns>
		public int countScoresNotClassic() { 
			float score = 0.0f;
			for(int i=0;i<modeData.Count;i++) {
				ModeData md = modeData[i];
				if( md.id != AppModel.Mode.Classic && GameModeModel.isEndless(md.id) ) {
					score += md.getTopScore();
				}
			}
			// Sums the float scores, then rounds once. countScoreEndlessAll truncates each score
			// instead, so 2.6 + 2.6 gives 5 here but 4 there.
			return Mathf.RoundToInt(score);
		}

		public int countDoneAll() {
			int sum = 0;
			for(int i=0;i<modeData.Count;i++) {
				ModeData md = modeData[i];
				if( !GameModeModel.isEndless(md.id) ) {
					 sum += md.countDone();
				}
			}
			return sum;
		}

		public List<AppModel.Mode> allChallengeModes() {
			List<AppModel.Mode> list = new List<AppModel.Mode>();
			for(int i=0;i<modeData.Count;i++) {
				ModeData md = modeData[i];
				if( !GameModeModel.isEndless(md.id) ) {
					list.Add (md.id);
				}
			}
			return list;
		}

		public List<AppModel.Mode> allEndlessModes() {
			List<AppModel.Mode> list = new List<AppModel.Mode>();
			for(int i=0;i<modeData.Count;i++) {
				ModeData md = modeData[i];
				if( GameModeModel.isEndless(md.id) ) {
					list.Add (md.id);
				}
			}
			return list;
		}
		
		/// <summary>
		/// Count all the levels in challenge modes
		/// </summary>
		/// <returns>The level count.</returns>
		/// <param name="includeSandbox">If set to <c>true</c> include sandbox.</param>
		public int countLevelsAll(bool includeSandbox = false) {
			int sum = 0;
			for(int i=0;i<modeData.Count;i++) {
				ModeData md = modeData[i];
				if( GameModeModel.isEndless(md.id) ) continue;
				if( !includeSandbox && !GameModeModel.isProduction(md.id) ) continue;

				int levels = GameModeModel.Instance.countLevels(md.id, GameModeModel.Instance.AreSecretsUnlocked(md.id));
				sum += levels;
			}
			return sum;
		}

		/// <summary>
		/// Count up all of the scores for endless modes
		/// Possibly not worthwhile to combine them for balancing anymore, but provided for consistency
		/// </summary>
		/// <returns>The score endless all.</returns>
		/// <param name="includeSandbox">If set to <c>true</c> include sandbox.</param>
		public int countScoreEndlessAll(bool includeSandbox = false) {
			int sum = 0;
			for(int i=0;i<modeData.Count;i++) {
				ModeData md = modeData[i];
				if( !GameModeModel.isEndless(md.id) ) continue;
				if( !includeSandbox && !GameModeModel.isProduction(md.id) ) continue;
				
				// Truncates toward zero before adding, so the fractional parts of each mode are
				// lost.
				sum += (int)md.getTopScore(); // floats for scores are stupid.
			}
			return sum;
		}

		/// <summary>
		/// Parses a save timestamp, trying the "r" format and then the "s" format, with a fallback.
		/// </summary>
		/// <returns>The timestamp.</returns>
		/// <param name="key">Key.</param>
		/// <param name="stamp">Stamp.</param>
		/// <param name="fallback">Fallback.</param>
		public static DateTime parseTimestamp(string key, string stamp, DateTime fallback) {
			DebugConsoleView.writeLine(key + " timestamp: " + stamp);
			// consistent so it doesn't crash
			DateTime timestamp = fallback;

			// Null or empty input, or a stamp that fits neither format, returns the fallback
			// unchanged instead of throwing.
			if( !string.IsNullOrEmpty(stamp) ) {

				try {

					timestamp = DateTime.ParseExact(stamp,"r",System.Globalization.CultureInfo.InvariantCulture);
	
				} catch(FormatException) {
					Debug.LogWarning("DateTime format 'r' didn't work");

					try {
						// "s" carries no zone, so a stamp read this way has
						// DateTimeKind.Unspecified.
						timestamp = DateTime.ParseExact(stamp,"s",System.Globalization.CultureInfo.InvariantCulture);
					} catch(FormatException) {
						Debug.LogWarning("DateTime format 's' didn't work");
					}
				}
			}
			return timestamp;

		}


		/// <summary>
		/// Gets the local progress datestamp - just the progress model, NOT cloud or other stuff.
		/// 
		/// NOTE this functions assumes that the local datastamp is always the right UTC one.
		/// We could always get a parsing error somehow though
		/// crashing the app on launch is quite bad.
		/// </summary>
		/// <returns>The progress timestamp.</returns>
		public DateTime getProgressTimestamp() {
			// for now, just get the value from the common data dict.

			if( commonData.ContainsKey("timestamp") ) {
				// The stamp is written by saveCommonData in "r" format, from UtcNow.
				string stamp = commonData["timestamp"];

				// we're going to require now that this is an actual UTC, so this can assume it
				// consistent so it doesn't crash
				DateTime local = ProgressModel.parseTimestamp("local progress", stamp, defaultTimestamp);

				return local;
			}


			// didn't parse
			return defaultTimestamp;
		}



		/// <summary>
		/// Starts a new cloud save.
		/// </summary>
		/// <param name="saveNow">If set to <c>true</c> save now.</param>
		public void startNewCloudSave(bool saveNow) {
			// in short, this triggers cloud saving.
			cloudSynced = true;

			// cloudSynced is set first, so saveToCloud does not return early.
			if( saveNow ) {
				saveToCloud();
			}
		}
		/// <summary>
		/// Merges the modeData lists per data and stats
		/// </summary>
		/// <param name="csd">Csd.</param>
		public void mergeFromCloudSave(CloudSaveData csd)
		{
			DebugConsoleView.writeLine("ProgressModel.mergeFromCloudSave");
			Array modeIDs = Enum.GetValues(typeof(AppModel.Mode));
			foreach( AppModel.Mode modeID in modeIDs ) {
				string key = keyForMode(modeID);
				ProgressSaveData pc = csd.getChunk<ProgressSaveData>(key);

				// Chunks missing from the cloud data leave the local mode untouched. Chunks for
				// modes not in modeData are skipped.
				if( pc != null ) {
					ModeData md = findMode(modeID);
					if( md != null ) {
						pc.mergeTo(md);
					}
				}
			}

			// Kept so that the next saveToCloud reuses this metadata instead of a fresh one. The
			// merged progress reaches local files only on a later save.
			currentMetadata = csd.getMetadata();
			cloudSynced = true;
		}



		// what is the unique key in CloudSaveData for a mode?
		private string keyForMode(AppModel.Mode mode) {
			// Cloud chunks are keyed by the enum name, unlike local files, so renaming a mode
			// member orphans its cloud chunk.
			return "mode." + mode.ToString(); 
		}

		// metadata about the cloud save for comparisons, diagnostics.
		private CloudSaveMetadata currentMetadata;


		/// <summary>
		/// Copies the relevant data to the CloudSaveData and cause it to track through the cloud / social network
		/// </summary>
		public void saveToCloud() {
			// Nothing is pushed until a login sync or startNewCloudSave. Guest or restored
			// progress therefore cannot replace cloud data that has not been merged yet.
			if( !cloudSynced ) {
				DebugConsoleView.writeLine("no cloud save synced- won't sync back");
				return;
			}
			DebugConsoleView.writeLine("ProgressModel.saveToCloud - saving");

			CloudSaveData csd = new CloudSaveData();

			CloudSaveMetadata metaData;
			if( currentMetadata != null ) {
				metaData = currentMetadata;
			} else {
				metaData = csd.getMetadata();
			}

			csd.addChunk<CloudSaveMetadata>("metadata", metaData);

			// Mark this save data as merged on this device.

			DebugConsoleView.writeLine("Marking cloud save data as merged with this device");
			// Stamps this device's save id on the metadata before the chunks are added.
			metaData.markMerged(GameServicesModel.Instance.getSaveId());
			metaData.setTimestamp();

	
			// save contents of each mode's ModeData as a chunk
			foreach( ModeData md in modeData ) {
				ProgressSaveData csdm = new ProgressSaveData();
				csdm.copyFrom(md);
				csd.addChunk<ProgressSaveData>(keyForMode(md.id), csdm);
			}

			AchieveStats.Instance.saveToCloud(csd);
			Inventory.Instance.saveToCloud(csd);

			// save generic data to the game services
			GameServicesModel.Instance.saveGameData(csd);
		}



		// cheat for one mode
		private void completeModeTier(AppModel.Mode id, GameModeModel.LevelDifficulty diff) {
			int levels = GameModeModel.Instance.getLevelsForGroup(id,diff);

			for(int i=0;i<levels;i++) {
				// Open is set directly as well, because setLevelDone only opens the next level.
				setLevelOpen(id, diff, i); // we always do this, for "available" check
				setLevelDone(id, diff, i);

				// generally, star arrangement is: golden cookie on every 4th level
				if( id == AppModel.Mode.Star ) {
					// Zero-based i % 4 == 3 marks indices 3, 7, 11 and so on: every fourth level.
					if( i % 4 == 3 ) { // every fourth: star is this multiple + 3
						Instance.setLevelFlag(id, diff, i, LevelStatus.Star);
					}
				}
			}
		}


		/// <summary>
		/// Canned function for testing - not production!
		/// </summary>
		public void testCompleteMode(AppModel.Mode id) {
			Debug.LogWarningFormat("testCompleteMode {0}",id.ToString());
			ModeData md = findMode(id,false);
			// Only modes already present are completed; nothing is created here.
			if( md != null ) {
				// set open state of each level, expecting golden cookie on every fourth one, just like game logic
				completeModeTier(id,GameModeModel.LevelDifficulty.Easy);
				completeModeTier(id,GameModeModel.LevelDifficulty.Medium);
				completeModeTier(id,GameModeModel.LevelDifficulty.Hard);
				completeModeTier(id,GameModeModel.LevelDifficulty.Secret);

				AchieveStats.Instance.setModeComplete(id);
				AchieveStats.Instance.save(true);
			} else {
				Debug.LogWarningFormat("testCompleteMode: Can't find ModeData for {0}",id.ToString());
			}
		}

		// diagnostic to see if repeated save/load cycles can be handled without corrupting a save
		public void testSaveLoadCycle(int iterations) {
			Debug.LogWarningFormat("testSaveLoadCycle {0}",iterations);
			for(int i=0;i<iterations;i++) {
				save(true);
				// Each load clears and re-reads, so every pass round-trips the data through the
				// files.
				load();
			}
		}

		public void testTruncation() {
			Debug.LogWarningFormat("testTruncation");

			// With BADBAD set, setAvailable drops one from each level count, expandList caps at
			// MaxLevelsInTier and maxExtent grows. The forced save then writes the result.
			BADBAD = true;
			load();
			BADBAD = false;
			save(true);


			AchieveStats.Instance.setDirect(ProgressRestoration.lostKey, false);



		}




	}
}
