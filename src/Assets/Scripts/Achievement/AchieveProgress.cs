/*
 * Keeps the set of completed achievement IDs in memory and stores it in achieve.dat, in the app's
 * persistent data folder, using BinaryFormatter. The singleton reads the file once, on first
 * access. After that, isComplete and setComplete use only the in-memory set. The file is rewritten
 * only by requestSave, or by setComplete when saveNow is true. On disk the set is held as an
 * AchivementSaveData list: copyFrom fills it before serializing and copyTo empties it into the set
 * after deserializing.
 */
using UnityEngine;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;

namespace Tether {
  public class AchieveProgress {
    private static AchieveProgress _instance;

    /// <summary>
    /// Created by load, so it is not null once Instance has returned. Because it is a HashSet,
    /// marking an ID complete twice keeps a single entry.
    /// </summary>
    private HashSet<string> completedIDs;

    public static AchieveProgress Instance {
      get {
        if (_instance == null) {
          _instance = new AchieveProgress();
          _instance.load();
        }

        return _instance;
      }
    }

    protected string saveFilename() {
      return Application.persistentDataPath + "/achieve.dat";
    }

    public void deleteAllData() {
      string filename = saveFilename();
      if (File.Exists(filename)) {
        File.Delete(filename);
      }
      // Also clears the live set, so isComplete returns false for every ID without a reload. The
      // file comes back only on the next save.
      if (completedIDs != null) {
        completedIDs.Clear();
      }
    }

    private void load()
    {
      if (completedIDs == null){
        completedIDs = new HashSet<string>();
      } else {
        completedIDs.Clear();
      }

      string filename = saveFilename();

      if (File.Exists(filename)) {
        var formatter = new BinaryFormatter();
        var saveFile = File.Open(filename, FileMode.Open);
        // A zero-length file leaves the set empty and skips Deserialize.
        if (saveFile.Length <= 0) {
          saveFile.Close();
          DebugConsoleView.writeLine("Achievement progress file is empty");
          return;
        }

        try {
          // If the file holds some other type, the cast throws and the catch logs it, leaving the
          // set empty.
          var achieveData = (AchivementSaveData)formatter.Deserialize(saveFile);
          if (achieveData != null) {
            achieveData.copyTo(completedIDs);
          }

          saveFile.Close();
        }
        catch(System.Exception ex) {
          DebugConsoleView.writeLine("Error parsing achievement file");
          Debug.LogException(ex);
          saveFile.Close();
        }
      }
    }

    private void save()
    {
      var formatter = new BinaryFormatter();
      string fileName = saveFilename();
      // FileMode.Create truncates any existing file, so each save writes the whole set.
      var saveFile = File.Open(fileName, FileMode.Create);

      if (saveFile != null) {
        var achieveData = new AchivementSaveData();
        achieveData.copyFrom(completedIDs);

        formatter.Serialize(saveFile, achieveData);
        saveFile.Close();        
      }
    }

    public void requestSave() {
      save();
    }

    public bool isComplete(string achieveID) {
      return completedIDs.Contains(achieveID);
    }

    public void setComplete(string achieveID, bool saveNow = false) {
      completedIDs.Add(achieveID);
      if (saveNow) {
        save();
      }
    }

  }

  [System.Serializable]
  public class AchivementSaveData {
    /// <summary>
    /// Null until copyFrom runs. copyFrom appends to this list rather than replacing it.
    /// </summary>
    public List<string> completedIDs;
    public AchivementSaveData() {
    }

    public void copyFrom(HashSet<string> idSet) {
      if (completedIDs == null) {
        completedIDs = new List<string>();
      }

      foreach (string key in idSet) {
        completedIDs.Add(key);
      }
    }

    public void copyTo(HashSet<string> idSet) {
      foreach (string key in completedIDs) {
        idSet.Add(key);
      }
    }
  }
}
