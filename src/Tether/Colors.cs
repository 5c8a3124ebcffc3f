/*
 * Static methods return fixed RGB colours with the alpha the caller picks (1 by default); the
 * helpers replace alpha, invert RGB, or pick a random hue.
 */
using UnityEngine;

namespace Tether {
	// The game's named colours, each at the alpha asked for, and colour helpers.
	public class Colors {
		public static Color white(float a = 1) { return new Color(1f, 1f, 1f, a); }
		public static Color black(float a = 1) { return new Color(0f, 0f, 0f, a); }
		public static Color gray(float a = 1) { return new Color(0.5f, 0.5f, 0.5f, a); }
		/// <summary>
		/// Both arguments are required, so gray(0.3f) picks the overload above: mid gray at alpha
		/// 0.3, not a darker gray.
		/// </summary>
		public static Color gray(float v, float a) { return new Color(v, v, v, a); }
		public static Color red(float a = 1) { return new Color(0.95f, 0.2f, 0.25f, a); }
		public static Color orange(float a = 1) { return new Color(1f, 0.55f, 0.1f, a); }
		public static Color yellow(float a = 1) { return new Color(0.98f, 0.88f, 0.06f, a); }
		public static Color green(float a = 1) { return new Color(0.3f, 0.85f, 0.3f, a); }
		public static Color blue(float a = 1) { return new Color(0.2f, 0.5f, 0.95f, a); }
		public static Color purple(float a = 1) { return new Color(0.55f, 0.07f, 0.98f, a); }
		public static Color switchBlue(float a = 1) { return new Color(0.21f, 0.88f, 0.95f, a); }
		public static Color switchPink(float a = 1) { return new Color(1f, 0f, 0.5f, a); }
		/// <summary>
		/// The same values as purple.
		/// </summary>
		public static Color switchPurple(float a = 1) { return new Color(0.55f, 0.07f, 0.98f, a); }
		public static Color switchGold(float a = 1) { return new Color(0.96f, 0.87f, 0.05f, a); }
		public static Color switchGrayLt(float a = 1) { return new Color(0.8f, 0.8f, 0.8f, a); }
		public static Color storeGreen(float a = 1) { return new Color(0.2f, 0.8f, 0.4f, a); }
		public static Color storeBlue(float a = 1) { return new Color(0.2f, 0.6f, 1f, a); }

		/// <summary>
		/// Color is a struct, so c is a copy and the caller's colour is left unchanged.
		/// </summary>
		public static Color alpha(Color c, float a) {
			c.a = a;
			return c;
		}

		/// <summary>
		/// Alpha is kept: (0.2, 0.5, 0.95) becomes (0.8, 0.5, 0.05).
		/// </summary>
		public static Color invert(Color c) {
			return new Color(1f - c.r, 1f - c.g, 1f - c.b, c.a);
		}

		public static Color random(float a = 1) {
			// The hue comes from RandomModel.Value(), with saturation and value held at 0.8 and
			// 0.95 so the colours stay vivid.
			return alpha(Color.HSVToRGB(RandomModel.Value(), 0.8f, 0.95f), a);
		}
	}
}
