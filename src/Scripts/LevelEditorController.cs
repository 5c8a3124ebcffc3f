using UnityEngine;
using System.Collections.Generic;
using Tether;
using Tether.Modules.Visitor;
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
	}

	public void loadNextLevel()
	{
	}

	public void loadPrevLevel()
	{
	}

	private void loadLevelLayoutFromAsset(TextAsset asset) 
	{
	}

    public void loadLevelLayout() {
	}
    
    public void saveLevelLayout(bool isNew) {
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
