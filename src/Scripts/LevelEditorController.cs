using UnityEngine;
using System.Collections.Generic;
using Tether;
//using Tether.Modules.Visitor;
using Newtonsoft.Json;

public class LevelEditorController : MonoBehaviour {

	public AppModel.Mode targetMode = AppModel.Mode.ClassicChallenge;
	public int levelNumber = -1;
	[HideInInspector]
	public string currentLevelFile = string.Empty;
	
	private void updateMode() 
	{
		AppModel.ActiveMode = targetMode;

		LevelEditorOrganizer levelEditor = gameObject.GetComponent<LevelEditorOrganizer>();
		if (levelEditor != null) {
			levelEditor.updateMode(targetMode);
		}
	}

	public void loadFirstLevel(int which)
	{
		updateMode();
		AppModel.ActiveDifficulty = (GameModeModel.LevelDifficulty)which;
		levelNumber = 0;
		loadLevelLayout();
	}

	public void loadNextLevel()
	{
		levelNumber += 1;
		loadLevelLayout();
	}

	public void loadPrevLevel()
	{
		levelNumber = Mathf.Max(0, levelNumber - 1);
		loadLevelLayout();
	}

	private void loadLevelLayoutFromAsset(TextAsset asset) 
	{
		clearLayout(true);
		LevelEditorOrganizer levelEditor = gameObject.GetComponent<LevelEditorOrganizer>();
		List<string> missing = levelEditor.spawnObstacles(LevelLayoutLoader.Instance.loadObstacles(asset));
		levelEditor.reflowLevel();
		currentLevelFile = asset.name;
		Debug.LogFormat("Loaded {0}: {1} items, {2} missing", asset.name, collectLevelItems().Count, missing.Count);
	}

	// the level file of the target mode, the active difficulty and the given level: Levels/<Mode>/<difficulty>-NN.json
	private string levelPath(int level)
	{
		string file = string.Format("{0}-{1:00}.json", AppModel.ActiveDifficulty.ToString().ToLower(), level + 1);
		return System.IO.Path.Combine(Application.dataPath, "Levels", AppModel.BaseMode(targetMode).ToString(), file);
	}

    public void loadLevelLayout() {
		string path = levelPath(levelNumber);
		if (!System.IO.File.Exists(path)) {
			Debug.LogWarningFormat("No level file {0}", path);
			return;
		}
		loadLevelLayoutFromAsset(new TextAsset(System.IO.File.ReadAllText(path)) { name = path });
	}
    
    public void saveLevelLayout(bool isNew) {
		if (isNew || !canSaveExistingLayout()) {
			levelNumber = 0;
			while (System.IO.File.Exists(levelPath(levelNumber))) {
				levelNumber += 1;
			}
			currentLevelFile = levelPath(levelNumber);
		}
		LevelEditorOrganizer levelEditor = gameObject.GetComponent<LevelEditorOrganizer>();
		LevelLayoutLoader.Instance.saveObstacles(currentLevelFile, collectLevelItems(), levelEditor.forceSavePos(), false);
		Debug.LogFormat("Saved {0}", currentLevelFile);
    }
    
    public void clearLayout(bool clearStartEnd) 
	{
		List<GameObject> objectsToDelete = new List<GameObject>();

		Transform parentT = gameObject.transform;
		int parentChildCount = parentT.childCount;
		for(int targetIndex = 0; targetIndex < parentChildCount; targetIndex++) {
			
	        Transform childT = parentT.GetChild(targetIndex);
			LevelItem item = childT.gameObject.GetComponent<LevelItem>();
			if (item != null) {
				if(clearStartEnd || (!item.isEnd && !item.isStart)) {                   
					objectsToDelete.Add(childT.gameObject);
				}
			}
			else if (item == null) {
				Debug.LogFormat("Error, unable to find level item in object {0}", childT.gameObject.name);
			}		
		}

		foreach(GameObject obj in objectsToDelete) {
			DestroyImmediate(obj);
		}

		currentLevelFile = string.Empty;
	}

	public bool canSaveExistingLayout()
	{
		return currentLevelFile.Length > 0;
	}

	private List<LevelItem> collectLevelItems()
	{
		List<LevelItem> levelItems = new List<LevelItem>();

		Transform parentT = gameObject.transform;
		int parentChildCount = parentT.childCount;
		for(int targetIndex = 0; targetIndex < parentChildCount; targetIndex++) {
			
	        Transform childT = parentT.GetChild(targetIndex);
			LevelItem item = childT.gameObject.GetComponent<LevelItem>();
			if (item != null) {
				levelItems.Add(item);
			}
			else {
				Debug.LogFormat("Error, unable to find level item in object {0}", childT.gameObject.name);
			}
		}

		return levelItems;
	}
}
