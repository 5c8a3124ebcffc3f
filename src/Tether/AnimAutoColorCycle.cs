/*
 * Registers with the managed update loop while enabled; each update recolours every sprite from
 * the elapsed, speed-scaled time, keeping the alpha from setAlpha.
 */
using UnityEngine;

namespace Tether {
	// Cycles sprites through the game colours: each colour held for solidTime, then blended to the next over blendTime.
	public class AnimAutoColorCycle : AnimAutoBase, IManagedUpdate {
		public float blendTime = 0.5f;
		public float solidTime = 1f;
		private float alpha = 1f;
		public ColorModel.Preset[] colors = { ColorModel.Preset.Blue, ColorModel.Preset.Pink, ColorModel.Preset.Purple, ColorModel.Preset.Gold };
		public SpriteRenderer[] sprites;

		void OnEnable() {
			ManagedUpdateController.registerUpdate(this);
			enable();
		}

		void OnDisable() {
			ManagedUpdateController.unregisterUpdate(this);
		}

		public void setAlpha(float newAlpha) {
			alpha = newAlpha;
		}

		public void ManagedUpdate() {
			if (!playing || colors.Length == 0) {
				return;
			}
			float step = blendTime + solidTime;
			float t = getTimeDelta() * controlSpeed;
			int index = (int)(t / step);
			// With the defaults, step is 1.5: t=2.2 gives index 1 and blend 0 (solid colours[1]);
			// t=2.8 gives blend 0.6 towards colours[2]. The floor stops a zero blendTime from
			// dividing by zero.
			float blend = Mathf.Clamp01((t - index * step - solidTime) / Mathf.Max(blendTime, 0.0001f));
			Color from = ColorModel.getColor(colors[index % colors.Length]);
			Color to = ColorModel.getColor(colors[(index + 1) % colors.Length]);
			foreach (SpriteRenderer sprite in sprites) {
				if (sprite != null) {
					sprite.color = Colors.alpha(Color.Lerp(from, to, blend), alpha);
				}
			}
		}
	}
}
