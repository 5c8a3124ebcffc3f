// Stand-in for the Unity engine's UI (UnityEngine.UI), event system (UnityEngine.EventSystems), scene
// management, assertions, analytics, social platforms and sprite utilities. Nothing is drawn: a Text keeps
// its string, a Button keeps the listeners that the scene wires to it.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	public class RectTransform : Transform
	{
		public Vector2 anchoredPosition { get => localPosition; set => localPosition = new Vector3(value.x, value.y, localPosition.z); }
		public Vector2 sizeDelta = new Vector2(100, 100);
		public Vector2 anchorMin, anchorMax, pivot = new Vector2(0.5f, 0.5f), offsetMin, offsetMax;
		/// <summary>
		/// Built from sizeDelta and pivot alone; where the anchors are apart Unity also counts the
		/// parent's size, which this ignores.
		/// </summary>
		public Rect rect => new Rect(-sizeDelta.x * pivot.x, -sizeDelta.y * pivot.y, sizeDelta.x, sizeDelta.y);
		public void SetPositionAndRotation(Vector3 p, Quaternion r) { position = p; rotation = r; }
		public enum Edge { Left, Right, Top, Bottom }
		// anchors the rect to one edge of its parent, inset from it, with that size away from it
		public void SetInsetAndSizeFromParentEdge(Edge edge, float inset, float size)
		{
			int axis = edge == Edge.Top || edge == Edge.Bottom ? 1 : 0;
			bool far = edge == Edge.Top || edge == Edge.Right;
			float a = far ? 1 : 0;
			if (axis == 0) { anchorMin.x = anchorMax.x = a; sizeDelta.x = size; }
			else { anchorMin.y = anchorMax.y = a; sizeDelta.y = size; }
			float p = axis == 0 ? pivot.x : pivot.y;
			float offset = far ? -inset - size * (1 - p) : inset + size * p;
			var pos = anchoredPosition;
			if (axis == 0) pos.x = offset; else pos.y = offset;
			anchoredPosition = pos;
		}
		public void GetWorldCorners(Vector3[] corners)
		{
			var r = rect;
			corners[0] = TransformPoint(new Vector3(r.xMin, r.yMin)); corners[1] = TransformPoint(new Vector3(r.xMin, r.yMax));
			corners[2] = TransformPoint(new Vector3(r.xMax, r.yMax)); corners[3] = TransformPoint(new Vector3(r.xMax, r.yMin));
		}
	}

	public class CanvasGroup : Behaviour { public float alpha = 1; public bool interactable = true, blocksRaycasts = true; }
	public enum RenderMode { ScreenSpaceOverlay, ScreenSpaceCamera, WorldSpace }
	public class Canvas : Behaviour
	{
		public RenderMode renderMode;
		public Camera worldCamera;
		public int sortingOrder;
		public float scaleFactor = 1;
		public static void ForceUpdateCanvases() { }
	}
}

namespace UnityEngine.Events
{
	public class UnityEvent
	{
		readonly List<Action> listeners = new List<Action>();
		public void AddListener(Action a) => listeners.Add(a);
		public void RemoveListener(Action a) => listeners.Remove(a);
		public void RemoveAllListeners() => listeners.Clear();
		public void Invoke() { foreach (var l in listeners.ToList()) l(); }
		/// <summary>Instantiate's copy: a listener that is a method of an object inside the cloned hierarchy now calls the clone's (as a scene's persistent listener).</summary>
		internal UnityEvent Remapped(System.Collections.Generic.Dictionary<Object, Object> map)
		{
			var copy = (UnityEvent)Activator.CreateInstance(GetType());
			foreach (var l in listeners)
				copy.listeners.Add(l.Target is Object o && map.TryGetValue(o, out var m) ? (Action)Delegate.CreateDelegate(typeof(Action), m, l.Method) : l);
			return copy;
		}
	}
	public class UnityEvent<T>
	{
		readonly List<Action<T>> listeners = new List<Action<T>>();
		public void AddListener(Action<T> a) => listeners.Add(a);
		public void RemoveListener(Action<T> a) => listeners.Remove(a);
		public void RemoveAllListeners() => listeners.Clear();
		public void Invoke(T v) { foreach (var l in listeners.ToList()) l(v); }
	}
}

namespace UnityEngine.UI
{
	using UnityEngine.Events;

	public class Graphic : Behaviour
	{
		public Color color = Color.white;
		public bool raycastTarget = true;
		public Material material;
		public RectTransform rectTransform => transform as RectTransform;
		/// <summary>
		/// Sets the alpha of color at once, where Unity fades the canvas renderer's alpha over the
		/// duration and leaves color unchanged.
		/// </summary>
		public void CrossFadeAlpha(float a, float d, bool ignoreTimeScale) { color.a = a; }
		public void CrossFadeColor(Color c, float d, bool ignoreTimeScale, bool useAlpha) { color = c; }
		public void SetAllDirty() { }
	}
	public class MaskableGraphic : Graphic { }
	public enum TextAnchor { UpperLeft, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerCenter, LowerRight }
	public class Font : Object { }
	public class Text : MaskableGraphic
	{
		public string text = "";
		public int fontSize = 14;
		public TextAnchor alignment;
		public Font font;
		/// <summary>
		/// An estimate of 0.6 of the font size for each character, not measured from a font as in
		/// Unity.
		/// </summary>
		public float preferredWidth => text.Length * fontSize * 0.6f;
		public float preferredHeight => fontSize;
	}
	public class Image : MaskableGraphic
	{
		public enum Type { Simple, Sliced, Tiled, Filled }
		public Sprite sprite, overrideSprite;
		public Type type;
		public float fillAmount = 1;
		public bool preserveAspect;
		public void SetNativeSize() { }
	}
	public class RawImage : MaskableGraphic { public Texture texture; }

	public struct ColorBlock
	{
		public Color normalColor, highlightedColor, pressedColor, disabledColor, selectedColor;
		public float colorMultiplier, fadeDuration;
		public static ColorBlock defaultColorBlock => new ColorBlock { normalColor = Color.white, highlightedColor = Color.white, pressedColor = Color.gray, disabledColor = Color.gray, selectedColor = Color.white, colorMultiplier = 1 };
	}
	public class Selectable : Behaviour
	{
		public bool interactable = true;
		public ColorBlock colors = ColorBlock.defaultColorBlock;
		public Graphic targetGraphic;
		public Image image { get => targetGraphic as Image; set => targetGraphic = value; }
	}
	public class Button : Selectable
	{
		public class ButtonClickedEvent : UnityEvent { }
		public ButtonClickedEvent onClick = new ButtonClickedEvent();
		/// <summary>A press, as a touch on it would give: nothing when it is not interactable.</summary>
		public void Press() { if (interactable && isActiveAndEnabled) onClick.Invoke(); }
	}
	public class Toggle : Selectable
	{
		public class ToggleEvent : UnityEvent<bool> { }
		public ToggleEvent onValueChanged = new ToggleEvent();
		bool on;
		public bool isOn { get => on; set { if (on != value) { on = value; onValueChanged.Invoke(value); } } }
	}
	public class Slider : Selectable
	{
		public class SliderEvent : UnityEvent<float> { }
		public SliderEvent onValueChanged = new SliderEvent();
		public float minValue, maxValue = 1;
		float v;
		public float value { get => v; set { float n = Mathf.Clamp(value, minValue, maxValue); if (n != v) { v = n; onValueChanged.Invoke(n); } } }
	}
	public class ScrollRect : Behaviour
	{
		public RectTransform content;
		public float verticalNormalizedPosition, horizontalNormalizedPosition;
		public Vector2 normalizedPosition;
	}
	public class LayoutGroup : Behaviour { }
	public class GridLayoutGroup : LayoutGroup { public Vector2 cellSize, spacing; public int constraintCount; }
	public class HorizontalLayoutGroup : LayoutGroup { }
	public class VerticalLayoutGroup : LayoutGroup { }
	public class LayoutElement : Behaviour { public float preferredHeight, preferredWidth; }
	public class CanvasScaler : Behaviour { public Vector2 referenceResolution; public float matchWidthOrHeight; }
	public class GraphicRaycaster : Behaviour { }
	public static class LayoutRebuilder { public static void ForceRebuildLayoutImmediate(RectTransform r) { } }
}

namespace UnityEngine.EventSystems
{
	public class BaseEventData { public BaseEventData(EventSystem es) { } }
	public class PointerEventData : BaseEventData
	{
		public Vector2 position, delta, pressPosition;
		public int pointerId;
		public GameObject pointerPress;
		public PointerEventData(EventSystem es) : base(es) { }
	}
	public struct RaycastResult
	{
		public GameObject gameObject;
		public float distance;
		public bool isValid => gameObject != null;
	}
	public interface IEventSystemHandler { }
	public interface IPointerDownHandler : IEventSystemHandler { void OnPointerDown(PointerEventData e); }
	public interface IPointerUpHandler : IEventSystemHandler { void OnPointerUp(PointerEventData e); }
	public interface IPointerClickHandler : IEventSystemHandler { void OnPointerClick(PointerEventData e); }
	public interface IDragHandler : IEventSystemHandler { void OnDrag(PointerEventData e); }
	public interface IBeginDragHandler : IEventSystemHandler { void OnBeginDrag(PointerEventData e); }
	public interface IEndDragHandler : IEventSystemHandler { void OnEndDrag(PointerEventData e); }

	/// <summary>Touches never land on UI here: the player presses buttons by name (click), and a tap goes to the game.</summary>
	public class EventSystem : Behaviour
	{
		static EventSystem fallback;
		public static EventSystem current
		{
			get
			{
				var es = FindObjectOfType<EventSystem>();
				if (es != null) return es;
				// With no EventSystem in the scene one is made and kept, where Unity returns null.
				return fallback ?? (fallback = new GameObject("EventSystem").AddComponent<EventSystem>());
			}
		}
		public bool IsPointerOverGameObject() => false;
		public bool IsPointerOverGameObject(int pointerId) => false;
		public void RaycastAll(PointerEventData e, List<RaycastResult> results) => results.Clear();
		public void SetSelectedGameObject(GameObject g) { }
	}
}

namespace UnityEngine.SceneManagement
{
	public struct Scene
	{
		public string name => Host.ActiveScene;
		public bool IsValid() => Host.ActiveScene != null;
	}
	public enum LoadSceneMode { Single, Additive }
	public static class SceneManager
	{
		/// <summary>
		/// The mode is ignored, so an additive load replaces the scene as a single load does.
		/// </summary>
		public static void LoadScene(string name, LoadSceneMode mode = LoadSceneMode.Single) => Host.LoadScene(name);
		public static Scene GetActiveScene() => new Scene();
	}
}

namespace UnityEngine.Assertions
{
	public class AssertionException : Exception { public AssertionException(string m) : base(m) { } }
	public static class Assert
	{
		public static void IsTrue(bool c, string m = null) { if (!c) throw new AssertionException(m ?? "Assertion failed"); }
		public static void IsFalse(bool c, string m = null) => IsTrue(!c, m);
		public static void IsNotNull(object o, string m = null) => IsTrue(o != null, m);
		public static void IsNull(object o, string m = null) => IsTrue(o == null, m);
		public static void AreEqual<T>(T a, T b, string m = null) => IsTrue(Equals(a, b), m);
	}
}

namespace UnityEngine.Analytics
{
	/// <summary>Unity Analytics: the game sends its events through its own Analytics class; this only names the namespace.</summary>
	public static class AnalyticsEvent { }
}

namespace UnityEngine.SocialPlatforms
{
	public interface ILocalUser { bool authenticated { get; } }
}

namespace UnityEngine.Sprites
{
	public static class DataUtility
	{
		/// <summary>
		/// Always the whole texture, where Unity returns the sprite's own UV rectangle in its
		/// atlas.
		/// </summary>
		public static Vector4 GetOuterUV(Sprite s) => new Vector4(0, 0, 1, 1);
	}
}
