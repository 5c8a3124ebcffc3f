/*
 * Reads typed values from a string table, returning the default when the table is null, the key is
 * absent, or parsing fails; the other helpers set alpha or sprites on objects.
 */
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;
using UnityEngine.UI;

namespace Tether {
	// Small helpers: typed values from a table of strings (level and achievement parameters), and view tweaks.
	public class Tools {
		public static int getInt(string key, Dictionary<string, string> values, int defaultValue) {
			string s;
			int v;
			// Invariant culture, so "12" gives 12 and " -3 " gives -3 in any locale, while "1.5"
			// or "1,000" give the default.
			return values != null && values.TryGetValue(key, out s) && int.TryParse(s, NumberStyles.Integer, CultureInfo.InvariantCulture, out v) ? v : defaultValue;
		}

		public static float getFloat(string key, Dictionary<string, string> values, float defaultValue) {
			string s;
			float v;
			// "2.5" gives 2.5 in every locale; "2,5" fails and gives the default.
			return values != null && values.TryGetValue(key, out s) && float.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out v) ? v : defaultValue;
		}

		public static bool getBool(string key, Dictionary<string, string> values, bool defaultValue) {
			string s;
			if (values == null || !values.TryGetValue(key, out s)) return defaultValue;
			// Once the key is present the default no longer applies: "no" or "maybe" give false
			// even when the default is true.
			s = s.Trim().ToLowerInvariant();
			return s == "1" || s == "true" || s == "yes";
		}

		public static void setAlpha(GameObject obj, float alpha) {
			// The extension also reaches children, inactive ones included.
			obj.setAlpha(alpha);
		}

		public static void setSprite(GameObject obj, Sprite sprite) {
			// Only this object is touched, not its children; if it has both an Image and a
			// SpriteRenderer, both get the sprite.
			Image image = obj.GetComponent<Image>();
			if (image != null) image.sprite = sprite;
			SpriteRenderer sr = obj.GetComponent<SpriteRenderer>();
			if (sr != null) sr.sprite = sprite;
		}

		public static void setSprite(Component comp, Sprite sprite) {
			setSprite(comp.gameObject, sprite);
		}
	}
}
