/*
 * Registers with the managed update controller while enabled and, on each managed update while
 * playing, paints every non-null graphic with the gradient colour at a position that sweeps forth
 * and back.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Tether {
	// Colours graphics along a gradient, forth and back over animPeriod.
	public class AnimAutoColorGradient : AnimAutoBase, IManagedUpdate {
		public Gradient gradient = new Gradient();
		public float animPeriod = 1f;
		public Graphic[] graphics;

		void OnEnable() {
			ManagedUpdateController.registerUpdate(this);
			enable();
		}

		void OnDisable() {
			ManagedUpdateController.unregisterUpdate(this);
		}

		public void ManagedUpdate() {
			if (!playing) {
				return;
			}
			// t climbs from 0 to 1 and falls back again: with a scaled time of 1.5 and an
			// animPeriod of 1, PingPong gives 0.5, so t is 0.5, and at 2.0 it is back to 0.
			float t = Mathf.PingPong(getTimeDelta() * controlSpeed, animPeriod) / animPeriod;
			foreach (Graphic g in graphics) {
				if (g != null) {
					g.color = gradient.Evaluate(t);
				}
			}
		}
	}
}
