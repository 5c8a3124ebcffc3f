// Helpers for the scene builders: objects, components wired as a scene would, UI elements and blank art.
using System;
using UnityEngine;
using UnityEngine.UI;

public static class SceneKit
{
	public static GameObject Make(string name, Transform parent = null, bool active = true)
	{
		var g = new GameObject(name);
		if (!active) g.SetActive(false);
		if (parent != null) g.transform.SetParent(parent, false);
		return g;
	}

	/// <summary>Adds a component to an inactive object so that its fields can be wired before Awake, as a scene's are.</summary>
	public static T Add<T>(GameObject g, Action<T> wire = null) where T : Component
	{
		bool was = g.activeSelf;
		g.SetActive(false);
		var c = g.AddComponent<T>();
		wire?.Invoke(c);
		g.SetActive(was);
		return c;
	}

	public static Text Label(string name, Transform parent, string text = "")
	{
		var t = Make(name, parent).AddComponent<Text>();
		t.text = text;
		return t;
	}

	public static Button Button(string name, Transform parent, Action onClick)
	{
		var g = Make(name, parent);
		var b = g.AddComponent<Button>();
		b.targetGraphic = g.AddComponent<Image>();
		if (onClick != null) b.onClick.AddListener(() => onClick());
		return b;
	}

	public static Image Image(string name, Transform parent) => Make(name, parent).AddComponent<Image>();

	public static Sprite BlankSprite(string name) => new Sprite { name = name };
	public static AudioClip BlankClip(string name) => new AudioClip { name = name };
}
