using UnityEngine;

// Marks the game screen's image (the pause button) that a game mode may give its own sprite (Paper).
public class SpriteByMode : MonoBehaviour {
}
