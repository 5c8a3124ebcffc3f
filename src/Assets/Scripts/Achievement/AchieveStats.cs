/*
 * Tracks numeric and boolean gameplay statistics that achievements are evaluated against, keyed by
 * string labels (mostly AchieveStatsKey names), and stores them in stats.dat and statsb.dat. Every
 * setter and increment changes an in-memory dictionary and then calls update, which notifies the
 * registered evaluator and sets the saveNeeded flag. The disk is written only when save is called,
 * and only if that flag is set or the save is forced. The singleton loads both files once, on
 * first access. For cloud sync, saveToCloud packs both dictionaries into named chunks,
 * mergeFromCloudSave combines incoming values using the per-key rules in mergeTable, and
 * copyFromCloudSave replaces local data outright.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;

namespace Tether {
  public class AchieveStats : ILifetime, IGoalLifetimeInterface {
    const string cloudSaveKeyRaw = "achievestats-raw";
    const string cloudSaveKeyBool = "achievestats-bool";

    private static AchieveStats _instance;

    /// <summary>
    /// Numeric stats. Int values are stored as floats and read back with rounding by getInt.
    /// </summary>
    Dictionary<string, float> rawData;
    Dictionary<string, bool> boolData;

    /// <summary>
    /// Dirty flag. It is set by every change made through update and cleared by save; clear,
    /// deleteAllData and the cloud merge and copy do not set it.
    /// </summary>
    bool saveNeeded = false;

    IAchievementEvaluationDelegate evalDelegate;
    /// <summary>
    /// Maps stat labels to how an incoming cloud value combines with the local one. Labels not
    /// listed here fall back to Max in applyMergeStrategy.
    /// </summary>
    Dictionary<string, MergeStrategy> mergeTable;

    public AchieveStats() {
      rawData = new Dictionary<string, float>();
      boolData = new Dictionary<string, bool>();
      setupMergeTable();
    }

    public static AchieveStats Instance {
      get {
        if (_instance == null) {
          _instance = new AchieveStats();
          // load runs after _instance is assigned, so its own use of Instance returns this object
          // instead of building another one.
          _instance.load();
        }

        return _instance;
      }
    }

    private void setupMergeTable() {
      // Counts and totals use Add, so values from two saves are summed. HighScore, streaks and
      // last-day markers use Max, and TimeMin keeps the smaller value. Labels come from
      // key.ToString(), matching what the enum overloads store.
      mergeTable = new Dictionary<string, MergeStrategy>{
        {AchieveStatsKey.GamePlayed.ToString(), MergeStrategy.Add},
        {AchieveStatsKey.TotalPoints.ToString(), MergeStrategy.Add},
        {AchieveStatsKey.TotalPointsEndless.ToString(), MergeStrategy.Add},
        {AchieveStatsKey.TotalPointsChallenge.ToString(), MergeStrategy.Add},
        {AchieveStatsKey.HighScore.ToString(), MergeStrategy.Max},
        {AchieveStatsKey.TimePlayed.ToString(), MergeStrategy.Add},
        {AchieveStatsKey.TimeMin.ToString(), MergeStrategy.Min},
        {AchieveStatsKey.ConsecGameDays.ToString(), MergeStrategy.Max},
        {AchieveStatsKey.LastGameDay.ToString(), MergeStrategy.Max},
        {AchieveStatsKey.StarsEarned.ToString(), MergeStrategy.Add},
        {AchieveStatsKey.StarsSpent.ToString(), MergeStrategy.Add},
        {AchieveStatsKey.UnlockLevelByAd.ToString(), MergeStrategy.Add},
        {AchieveStatsKey.EarnStarsByAd.ToString(), MergeStrategy.Add},
        {AchieveStatsKey.ContinueByAd.ToString(), MergeStrategy.Add},
        {AchieveStatsKey.ContinueAny.ToString(), MergeStrategy.Add},
        {AchieveStatsKey.SkipByAd.ToString(), MergeStrategy.Add},
        {AchieveStatsKey.CompleteDailyChallenge.ToString(), MergeStrategy.Add},
        {AchieveStatsKey.CompleteConsecutiveDailyChallenge.ToString(), MergeStrategy.Max},
        {AchieveStatsKey.LastChallengeDay.ToString(), MergeStrategy.Max},
        {AchieveStatsKey.WinNonStarPrize.ToString(), MergeStrategy.Add},
        {AchieveStatsKey.SpinPrizeWheel.ToString(), MergeStrategy.Add},
        {AchieveStatsKey.ExtraSpinPrizeWheel.ToString(), MergeStrategy.Add},
        {AchieveStatsKey.BoughtBall.ToString(), MergeStrategy.Add},
        {AchieveStatsKey.BoughtScheme.ToString(), MergeStrategy.Add},
        {AchieveStatsKey.BoughtTrail.ToString(), MergeStrategy.Add},
        {AchieveStatsKey.BoughtBackground.ToString(), MergeStrategy.Add},
        {AchieveStatsKey.BoughtOther.ToString(), MergeStrategy.Add},
        {AchieveStatsKey.LevelCompleted.ToString(), MergeStrategy.Add},
        {AchieveStatsKey.Die.ToString(), MergeStrategy.Add},
        {AchieveStatsKey.WinBallPrize.ToString(), MergeStrategy.Add},
        {AchieveStatsKey.Tap.ToString(), MergeStrategy.Add},
      };
    }

    public void registerEvaluator(IAchievementEvaluationDelegate evalDel) {
      evalDelegate = evalDel;
      // Calls update straight away so the new evaluator sees the current stats; this also flags a
      // save.
      update();
    }

    private void update(){
      if (evalDelegate != null) {
        evalDelegate.statsUpdated();
      }

      requestSave();
    }

    /// <summary>
    /// Empties both stores without notifying the evaluator or flagging a save.
    /// </summary>
    public void clear() {
      rawData.Clear();
      boolData.Clear();
    }

    public int getInt(AchieveStatsKey key, int defaultVal = 0) {
      return _getInt(key.ToString(), defaultVal);
    }

    public int _getInt(string label, int defaultVal = 0) {
      if (rawData.ContainsKey(label)) {
        // Mathf.RoundToInt turns a stored 3.6 into 4. Int and float setters share one store, so
        // any label can be read either way.
        return Mathf.RoundToInt(rawData[label]);
      } else {
        return defaultVal;
      }
    }

    public float getFloat(AchieveStatsKey key, float defaultVal = 0) {
      return _getFloat(key.ToString(), defaultVal);
    }    
    
    public float _getFloat(string label, float defaultVal = 0) {
      if (rawData.ContainsKey(label)) {
        return rawData[label];
      } else {
        return defaultVal;
      }
    }

    public void setValue(AchieveStatsKey key, int val) {
      _setValue(key.ToString(), val);
    }
    /// <summary>
    /// The underscore variants take a raw label, so values can be stored under labels outside
    /// AchieveStatsKey. The enum overloads pass key.ToString().
    /// </summary>
    public void _setValue(string label, int val) {
      rawData[label] = val;

      update();
    }

    public void setValue(AchieveStatsKey key, float val) {
      _setValue(key.ToString(), val);
    }
    
    public void _setValue(string label, float val) {
      rawData[label] = val;

      update();
    }

    public void increment(AchieveStatsKey key, int val) {
      _increment(key.ToString(), val);
    }

    /// <summary>
    /// A missing label counts as 0, so a first increment of 5 stores 5. The int is widened to float
    /// before adding.
    /// </summary>
    public void _increment(string label, int val) {
      float current = 0;
      if (rawData.ContainsKey(label)) {
        current = rawData[label];
      }

      rawData[label] = current + val;

      update();
    }

    public void increment(AchieveStatsKey key, float val) {
      _increment(key.ToString(), val);
    }

    public void _increment(string label, float val) {
      float current = 0;
      if (rawData.ContainsKey(label)) {
        current = rawData[label];
      }

      rawData[label] = current + val;

      update();
    }

    /// <summary>
    /// Boolean flags live in their own dictionary and file. getDirect reads an unknown label as
    /// false.
    /// </summary>
    public void setDirect(string label, bool state) {
      boolData[label] = state;

      update();
    }

    public bool getDirect(string label) {
      if (boolData.ContainsKey(label)) {
        return boolData[label];
      } else {
        return false;
      }
    }

    private string oldKeyForModeComplete(AppModel.Mode whichMode){
      return "modeComplete:" + whichMode.ToString();
    }

    private string keyForModeComplete(AppModel.Mode whichMode){
      return "modeCompleteX:" + whichMode.ToString();
    }

    public void setModeComplete(AppModel.Mode whichMode) {
      setDirect(keyForModeComplete(whichMode), true);
    }

    protected string saveFilename() {
      return Application.persistentDataPath + "/stats.dat";
    }

    protected string saveFilenameB() {
      return Application.persistentDataPath + "/statsb.dat";
    }

    public void deleteAllData() {
      deleteData(saveFilename(), rawData);
      deleteData(saveFilenameB(), boolData);
    }

    private void deleteData<T>(string filename, Dictionary<string, T> liveData){
      if (File.Exists(filename)) {
        File.Delete(filename);
      }
      liveData.Clear();
    }

    /// <summary>
    /// Both files are read first, so the following check sees saved values. If the UnlockLevels
    /// item is owned and UnlockLevelByAd is below 1, it is raised to 1, and that setValue flags a
    /// save.
    /// </summary>
    private void load()
    {
      load(saveFilename(), rawData);
      load(saveFilenameB(), boolData);

      if (Inventory.Instance.checkItemOwned(IAPItem.UnlockLevels.ToString()) && Instance.getInt(AchieveStatsKey.UnlockLevelByAd, 0) < 1) {
        Instance.setValue(AchieveStatsKey.UnlockLevelByAd, 1);
      }
    }

    public void dump() {
      dump(rawData);
      dump(boolData);
    }

    private void dump<T>(Dictionary<string, T> data) {
      List<string> parts = new List<string>();
      foreach (var entry in data) {
        parts.Add(string.Format("{0}: {1}", entry.Key, entry.Value));
      }
      
      Debug.Log(string.Join(", ", parts.ToArray()));
    }

    /// <summary>
    /// Entries are added to whatever data already holds. copyTo uses Dictionary.Add, so a label
    /// that is already present throws, and the catch logs it. A missing or empty file leaves data
    /// unchanged.
    /// </summary>
    private void load<T>(string filename, Dictionary<string, T> data)
    {
      if (File.Exists(filename)) {
        var formatter = new BinaryFormatter();
        var saveFile = File.Open(filename, FileMode.Open);
        if (saveFile.Length <= 0) {
          saveFile.Close();
          Debug.Log("Achievement file is empty");
          return;
        }

        try {
          var achieveData = (DataDictionarySerializer<T>)formatter.Deserialize(saveFile);
          if (achieveData != null) {
            achieveData.copyTo(data);
          }
          
          saveFile.Close();
        }
        catch(System.Exception ex) {
          Debug.LogException(ex);
          saveFile.Close();
        }
      }
    }

    public void requestSave() {
      saveNeeded = true;
    }

    /// <summary>
    /// Returns true only when it writes; forced writes even if nothing changed. The flag is cleared
    /// before the files are written.
    /// </summary>
    public bool save(bool forced = false) {
      if (!forced && !saveNeeded) {
        return false;
      }

      saveNeeded = false;

      // Each store goes to its own file through save<T>. FileMode.Create truncates, so each write
      // replaces that file's contents with the full dictionary.
      save<float>(saveFilename(), rawData);
      save<bool>(saveFilenameB(), boolData);
      
      return true;
    }

    private void save<T>(string filename, Dictionary<string, T> data)
    {
      var formatter = new BinaryFormatter();
      var saveFile = File.Open(filename, FileMode.Create);

      if (saveFile != null) {
        var achieveData = new DataDictionarySerializer<T>();
        achieveData.copyFrom(data);

        formatter.Serialize(saveFile, achieveData);
        saveFile.Close();        
      }
    }

    /// <summary>
    /// The chunk names cloudSaveKeyRaw and cloudSaveKeyBool are the same ones mergeFromCloudSave
    /// and copyFromCloudSave read back.
    /// </summary>
    public void saveToCloud(CloudSaveData csd) {
      // the to-be-serialized containers for our two result sets
      DataDictionarySerializer<float> ddsRaw = new DataDictionarySerializer<float>();
      DataDictionarySerializer<bool> ddsBool = new DataDictionarySerializer<bool>();

      // copy our local data to the serialized format
      ddsRaw.copyFrom(rawData);
      ddsBool.copyFrom(boolData);

      // add the serialized formatted data to the cloud save
      csd.addChunk(cloudSaveKeyRaw, ddsRaw);
      csd.addChunk(cloudSaveKeyBool, ddsBool);
    }

    /// <summary>
    /// A missing chunk leaves that store untouched. Neither this method nor copyFromCloudSave calls
    /// update, so the evaluator is not notified and no save is flagged.
    /// </summary>
    public void mergeFromCloudSave(CloudSaveData csd) {
      DebugConsoleView.writeLine(" merging cloud save data to local achievement stats ");

      // fetch our serializer instances from the cloud file
      DataDictionarySerializer<float> incomingRawData = csd.getChunk<DataDictionarySerializer<float>>(cloudSaveKeyRaw);
      DataDictionarySerializer<bool> incomingBoolData = csd.getChunk<DataDictionarySerializer<bool>>(cloudSaveKeyBool);

      // if we got info, merge from the serializer into our local databases
      if (incomingRawData != null) {
        mergeRawDataFromCloud(incomingRawData, rawData);
      }
      if (incomingBoolData != null) {
        mergeBoolDataFromCloud(incomingBoolData, boolData);
      }
    }

    /// <summary>
    /// Unlike merge, a chunk that is present replaces its whole local store, so local labels absent
    /// from the cloud data are dropped. Building a fresh dictionary also keeps copyTo's Add from
    /// hitting existing labels.
    /// </summary>
    public void copyFromCloudSave(CloudSaveData csd) {
      DebugConsoleView.writeLine(" copying cloud save data to local achievement stats ");

      // fetch our serializer instances from the cloud file
      DataDictionarySerializer<float> incomingRawData = csd.getChunk<DataDictionarySerializer<float>>(cloudSaveKeyRaw);
      DataDictionarySerializer<bool> incomingBoolData = csd.getChunk<DataDictionarySerializer<bool>>(cloudSaveKeyBool);

      // if we got info, copy from the serializer into our local databases
      if (incomingRawData != null) {
        rawData = new Dictionary<string, float>();
        incomingRawData.copyTo(rawData);
      }
      if (incomingBoolData != null) {
        boolData = new Dictionary<string, bool>();
        incomingBoolData.copyTo(boolData);
      }      
    }

    // given key and values to apply, applys the merge strategy for this key to update the local stores
    // NOTE: it's assumed that a key always exists, copy from the incoming data into the local data if there's no entry
    private void applyMergeStrategy(Dictionary<string, float> localData, string key, float value) {
      // Labels without a mergeTable entry default to Max. For example, GamePlayed local 10 plus
      // incoming 4 gives 14 (Add); HighScore local 120 with incoming 90 stays 120 (Max); TimeMin
      // local 30 with incoming 25 becomes 25 (Min); First keeps the local value.
      MergeStrategy strategy = MergeStrategy.Max;
      if (mergeTable.ContainsKey(key)) {
        strategy = mergeTable[key];
      }

      switch(strategy) {
        case MergeStrategy.Add:
          localData[key] = localData[key] + value;
          break;

        case MergeStrategy.First:
          break;
        
        case MergeStrategy.Min:
          localData[key] = Math.Min(localData[key], value);
          break;

        case MergeStrategy.Max:
          localData[key] = Math.Max(localData[key], value);
          break;

        default:
          // no update for First or unrecognized keys - first in wins 
          break;
      }
    }

    private void mergeRawDataFromCloud(DataDictionarySerializer<float> incomingData, Dictionary<string, float> localData) {
      // applyMergeStrategy reads localData[key] directly, so it is only reached for labels that
      // already exist locally. New labels are copied as they are.
      foreach (KeyValuePair<string, float> entry in incomingData.dataDic) {
        if (localData.ContainsKey(entry.Key)) {
          float origValue = localData[entry.Key];
          
          applyMergeStrategy(localData, entry.Key, entry.Value);
                    
          float localValue = localData[entry.Key];
          string mergemsg = string.Format("Achieve {0}: {1} => {2}", entry.Key, origValue, localValue);
          DebugConsoleView.writeLine(mergemsg);
        } else {
          localData[entry.Key] = entry.Value;
        }
      }
    }

    private void mergeBoolDataFromCloud(DataDictionarySerializer<bool> incomingData, Dictionary<string, bool> localData) {
      foreach (KeyValuePair<string, bool> entry in incomingData.dataDic) {
        // if the local has the entry and is different, report it and merge (logical OR)
        if (localData.ContainsKey(entry.Key)) {
          if (localData[entry.Key] == false && entry.Value == true) {
            string mergemsg = string.Format("Achieve {0}: {1} => {2}", entry.Key, localData[entry.Key], entry.Value);
            DebugConsoleView.writeLine(mergemsg);
          }
          
          // This is a logical OR: a flag that is true on either side ends up true, and a merge
          // never clears one. Only a change from false to true is logged.
          localData[entry.Key] = localData[entry.Key] || entry.Value;
        } else {
          localData[entry.Key] = entry.Value;
        }
      }
    }

    public void doSpecialAccounting() {
      // setup for stars earned, if not done historically
      // guideline:  stars earned == current account balance + balance spent on balls
      // so if we've got a posture of zero stars earned, go compute that notion
      if (getStarsEarned() == 0) {
        int currentBalance = Inventory.Instance.getCurrency(Inventory.Currency.Stars);
        int spentOnBalls = CustomBallModel.Instance.spentOnBalls();
        setValue(AchieveStatsKey.StarsEarned, currentBalance + spentOnBalls);
        setValue(AchieveStatsKey.StarsSpent, spentOnBalls);

        // force-save it out
        save(true);
      }

      // Earned minus spent should match the wallet balance. The two are only logged side by side;
      // nothing changes if they differ.
      int expectedBalance = getInt(AchieveStatsKey.StarsEarned,  0) - getInt(AchieveStatsKey.StarsSpent, 0);
      Debug.LogFormat("expected balance {0} actual balance {1}", expectedBalance, Inventory.Instance.getCurrency(Inventory.Currency.Stars));
    }

    public int getConsecutiveDays() {
      return getInt(AchieveStatsKey.ConsecGameDays, 0);
    }

    public float getTimePlayed() {
      return getFloat(AchieveStatsKey.TimePlayed, 0);
    }

    public float getTimeMin() {
      return getFloat(AchieveStatsKey.TimeMin, 0);
    }

    public int getGamesPlayed() {
      return getInt(AchieveStatsKey.GamePlayed, 0);
    }
    
    public int getScoreTotal() {
      return getInt(AchieveStatsKey.TotalPoints, 0);
    }

    public int getScoreMax() {
      return getInt(AchieveStatsKey.HighScore, 0);
    }

    public int getStarsEarned() {
      return getInt(AchieveStatsKey.StarsEarned, 0);
    }

    public int getStarsSpent() {
      return getInt(AchieveStatsKey.StarsSpent, 0);
    }

    public int getMovesTotal() {
      return getInt(AchieveStatsKey.Tap, 0);
    }

    public int getMovesMin() {
      return 0;
    }

    public int getScoreTotalEndless() {
      return getInt(AchieveStatsKey.TotalPointsEndless, 0);
    }
 
    public int getScoreTotalChallenge() {
      return getInt(AchieveStatsKey.TotalPointsChallenge, 0);
    }

    /// <summary>
    /// Reads both the modeCompleteX: and modeComplete: labels, so a flag stored under either one
    /// counts. setModeComplete writes only modeCompleteX:.
    /// </summary>
    public bool getModeComplete(AppModel.Mode whichMode){
      return getDirect(keyForModeComplete(whichMode)) || getDirect(oldKeyForModeComplete(whichMode));
    }
  }

  // serializable class for storing dictionary data
  [System.Serializable]
  public class DataDictionarySerializer<T> {
    /// <summary>
    /// Public so BinaryFormatter serializes it. It is null until copyFrom runs, and copyTo
    /// enumerates it directly.
    /// </summary>
    public Dictionary<string, T> dataDic;
    public DataDictionarySerializer() {
    }

    /// <summary>
    /// Dictionary.Add throws on a duplicate label, so filling an instance that already holds a
    /// label fails instead of overwriting it.
    /// </summary>
    public void copyFrom(Dictionary<string, T> data) {
      if (dataDic == null) {
        dataDic = new Dictionary<string, T>();
      }

      foreach (KeyValuePair<string, T> entry in data) {
        dataDic.Add(entry.Key, entry.Value);
      }
    }

    public void copyTo(Dictionary<string, T> dic) {
      foreach (KeyValuePair<string, T> entry in dataDic) {
        dic.Add(entry.Key, entry.Value);
      }
    }
  }
}
