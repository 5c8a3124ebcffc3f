using UnityEngine;

// A "+N" score pop drawn with a sprite for each amount it knows.
public class ScoreAddSpriteView : MonoBehaviour {
	public int[] amounts = new int[0];
	public Sprite[] amountSprites = new Sprite[0];
	public SpriteRenderer sprite;

	// false when there is no sprite for that amount
	public bool show(int score) {
		int index = System.Array.IndexOf(amounts, score);
		if (index < 0 || index >= amountSprites.Length || sprite == null) {
			return false;
		}
		sprite.sprite = amountSprites[index];
		return true;
	}

	public void setColor(Color color) {
		sprite.color = new Color(color.r, color.g, color.b, sprite.color.a);
	}

	public void setAlpha(float alpha) {
		Color c = sprite.color;
		c.a = alpha;
		sprite.color = c;
	}
}
