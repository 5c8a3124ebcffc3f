using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;


namespace Tether {
	// Helpers on GameObjects and components that the game's views and items call.
	public static class Extensions {
		public static void Activate(this GameObject obj) {
			obj.SetActive(true);
		}

		public static void Deactivate(this GameObject obj) {
			obj.SetActive(false);
		}

		public static void Activate(this Component c) {
			c.gameObject.SetActive(true);
		}

		public static void Deactivate(this Component c) {
			c.gameObject.SetActive(false);
		}

		public static void Hide(this GameObject obj) {
			obj.SetActive(false);
		}

		// the alpha of every graphic and sprite under the object
		public static void setAlpha(this GameObject obj, float alpha) {
			foreach (Graphic g in obj.GetComponentsInChildren<Graphic>(true)) {
				g.color = Colors.alpha(g.color, alpha);
			}
			foreach (SpriteRenderer s in obj.GetComponentsInChildren<SpriteRenderer>(true)) {
				s.color = Colors.alpha(s.color, alpha);
			}
		}

		// 12345 -> "12,345"
		// tints the particles of the object and its children, keeping each one's alpha
		public static void RecolorParticles(this GameObject obj, Color color) {
			foreach (ParticleSystem ps in obj.GetComponentsInChildren<ParticleSystem>()) {
				var main = ps.main;
				var start = main.startColor;
				start.color = color.alpha(start.color.a);
				main.startColor = start;
			}
		}

		public static void RecolorParticlesPreserveAlpha(this GameObject obj, Color color) {
			obj.RecolorParticles(color);
		}

		public static Color alpha(this Color c, float a) {
			c.a = a;
			return c;
		}

		// the bounce off a surface; a velocity already leaving the surface is kept
		public static Vector2 ReflectSafe(this Vector2 vel, Vector2 normal) {
			if (Vector2.Dot(vel, normal) >= 0) {
				return vel;
			}
			return Vector2.Reflect(vel, normal);
		}

		// the bounce turned by up to pct of a half turn either way, so bounces don't repeat forever
		public static Vector2 ReflectWithNoise(this Vector2 vel, Vector2 normal, float pct) {
			Vector2 r = vel.ReflectSafe(normal);
			float angle = RandomModel.Range(-pct, pct) * Mathf.PI;
			float cos = Mathf.Cos(angle), sin = Mathf.Sin(angle);
			return new Vector2(r.x * cos - r.y * sin, r.x * sin + r.y * cos);
		}

		public static string commaSep(this int value) {
			return Formatter.commaSep(value);
		}

		// short form, the number part in the given format: 12345 -> "12K" for "0"
		public static string brief(this int value, string format) {
			var inv = System.Globalization.CultureInfo.InvariantCulture;
			if (value >= 1000000) return (value / 1000000f).ToString(format, inv) + "M";
			if (value >= 1000) return (value / 1000f).ToString(format, inv) + "K";
			return value.ToString(format, inv);
		}

		// 7 -> "007" for width 3
		public static string padLeft(this int value, int width) {
			return Formatter.padLeft(value, width);
		}

		public static void ForEach<T>(this IEnumerable<T> items, Action<T> action) {
			foreach (T item in items) {
				action(item);
			}
		}

		public static T Choice<T>(IList<T> items) {
			return items[RandomModel.Range(0, items.Count)];
		}

		// days since 1 Jan 2000, local time: one number a calendar day
		public static int ScalarDay() {
			return (int)(DateTime.Now.Date - new DateTime(2000, 1, 1)).TotalDays;
		}
	}
}
