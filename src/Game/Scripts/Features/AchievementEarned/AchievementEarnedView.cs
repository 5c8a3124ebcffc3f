using UnityEngine;
using System;
using Tether;
using UnityEngine.UI;

public class AchievementEarnedView : MonoBehaviour {
    public Image                icon;
    public Text                 title;
    public Text                 body;
    
	// Use this for initialization
	void Start () {
	    
	}
	
	// Update is called once per frame
	void Update () {
	
	}
    
    /// <summary>
    /// Copies the entry's name, upper-cased, and its description into the labels; the icon is left
    /// as it is.
    /// </summary>
    public void updateView(AchievementsModel.Def entry){
        title.text = entry.displayName.ToUpper();
        body.text = entry.desc;
    }
}
