/*
 * The sprite is tinted with colorType and keeps its alpha. A touching ball is reported through the
 * active controller along with the LevelItem above this piece, which is found once in Awake.
 */
using UnityEngine;

namespace Tether {
	// One coloured piece of an obstacle: a ball of another colour that touches it hits the obstacle.
	public class ColorObstacle : MonoBehaviour {
		public ColorModel.Preset colorType;
		public SpriteRenderer sprite;
		LevelItem itemParent;

		void Awake() {
			if (sprite == null) {
				sprite = GetComponent<SpriteRenderer>();
			}
			// Null if no LevelItem is above this piece; hitObstacle is then given null.
			itemParent = GetComponentInParent<LevelItem>();
			updateColor();
		}

		public void setColor(ColorModel.Preset newColor) {
			colorType = newColor;
			updateColor();
		}

		public void updateColor() {
			if (sprite != null) {
				sprite.color = Colors.alpha(ColorModel.getColor(colorType), sprite.color.a);
			}
		}

		public void setAlpha(float alpha) {
			if (sprite != null) {
				sprite.color = Colors.alpha(sprite.color, alpha);
			}
		}

		void OnTriggerEnter2D(Collider2D other) {
			ColorBall ball = other.GetComponent<ColorBall>();
			// A piece set to None never hits, and neither does a ball of the piece's own colour.
			if (ball == null || colorType == ColorModel.Preset.None || ball.colorType == colorType) {
				return;
			}
			if (GameController.activeGameController != null) {
				GameController.activeGameController.hitObstacle(ball, itemParent);
			}
		}
	}
}
