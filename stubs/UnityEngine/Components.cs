// Stand-in for the Unity engine: renderers, sprites, materials, textures, particles, animators, audio and the
// camera. No renderer and no sound: every asset is a blank object that keeps the values set on it.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public class Texture : Object { public int width = 1, height = 1; }
	public class Texture2D : Texture
	{
		public Texture2D(int w, int h) { width = w; height = h; }
		public Texture2D(int w, int h, TextureFormat f, bool mip) : this(w, h) { }
		Color[] pixels;
		public void SetPixels(Color[] p) => pixels = p;
		public Color[] GetPixels() => pixels ?? new Color[width * height];
		/// <summary>
		/// Ignores the rect, the offsets and RenderTexture.active and leaves blank pixels of the
		/// texture's size, where Unity copies pixels from the active render target.
		/// </summary>
		public void ReadPixels(Rect r, int x, int y) { pixels = new Color[width * height]; }
		public void Apply() { }
	}
	public enum TextureFormat { RGB24, ARGB32, RGBA32 }
	public class RenderBuffer { }
	public class RenderTexture : Texture
	{
		public static RenderTexture active { get; set; }
		public RenderBuffer colorBuffer = new RenderBuffer();
		public RenderTexture(int w, int h, int depth) { width = w; height = h; }
	}
	public class Sprite : Object
	{
		public Texture2D texture = new Texture2D(1, 1);
		public Rect rect = new Rect(0, 0, 1, 1);
		public Bounds bounds = new Bounds(Vector3.zero, Vector3.one);
	}
	public class Shader : Object { public static int PropertyToID(string n) => n.GetHashCode(); }
	public class Material : Object
	{
		readonly Dictionary<string, object> props = new Dictionary<string, object>();
		public Color color { get => GetColor("_Color"); set => SetColor("_Color", value); }
		public Texture mainTexture;
		public Shader shader;
		public Material() { }
		public Material(Material m) { name = m.name; foreach (var kv in m.props) props[kv.Key] = kv.Value; mainTexture = m.mainTexture; }
		public void SetColor(string n, Color c) => props[n] = c;
		public Color GetColor(string n) => props.TryGetValue(n, out var v) ? (Color)v : Color.white;
		public void SetFloat(string n, float f) => props[n] = f;
		public float GetFloat(string n) => props.TryGetValue(n, out var v) ? (float)v : 0;
		public void SetTexture(string n, Texture t) => props[n] = t;
	}
	public class TextAsset : Object
	{
		public string text;
		public TextAsset() { }
		public TextAsset(string text) { this.text = text; }
		public byte[] bytes => System.Text.Encoding.UTF8.GetBytes(text ?? "");
	}
	public class AudioClip : Object { public float length = 1; }
	public class Mesh : Object
	{
		public Vector3[] vertices = new Vector3[0];
		public Vector3[] normals = new Vector3[0];
		public Vector2[] uv = new Vector2[0];
		public Color[] colors = new Color[0];
		public int[] triangles = new int[0];
		public int vertexCount => vertices.Length;
		public void Clear() { vertices = new Vector3[0]; normals = new Vector3[0]; uv = new Vector2[0]; colors = new Color[0]; triangles = new int[0]; }
		public void RecalculateBounds() { }
	}

	public class Renderer : Component
	{
		public bool enabled = true;
		public Material material = new Material();
		/// <summary>
		/// Here material and sharedMaterial are one field, so edits made through material reach
		/// every renderer holding that Material; in Unity, reading material gives the renderer its
		/// own copy first.
		/// </summary>
		public Material sharedMaterial { get => material; set => material = value; }
		/// <summary>
		/// The getter wraps the single material in a new one-element array, and the setter keeps
		/// only the first entry, where Unity's renderers hold every material of the array.
		/// </summary>
		public Material[] materials { get => new[] { material }; set => material = value.Length > 0 ? value[0] : null; }
		public string sortingLayerName = "Default";
		public int sortingOrder;
		/// <summary>
		/// True whenever the renderer is enabled and its object active, where Unity reports whether
		/// any camera actually draws it.
		/// </summary>
		public bool isVisible => enabled && gameObject.activeInHierarchy;
		/// <summary>
		/// A box centred on the transform with lossyScale as its size, not the bounds of what is
		/// drawn as in Unity.
		/// </summary>
		public Bounds bounds => new Bounds(transform.position, transform.lossyScale);
	}
	public class ParticleSystemRenderer : Renderer { }
	public enum SpriteDrawMode { Simple, Sliced, Tiled }
	public class SpriteRenderer : Renderer
	{
		public Sprite sprite;
		public Color color = Color.white;
		public bool flipX, flipY;
		public Vector2 size = Vector2.one;
		public SpriteDrawMode drawMode;
	}
	public class MeshRenderer : Renderer { }
	public class MeshFilter : Component { public Mesh mesh = new Mesh(); public Mesh sharedMesh { get => mesh; set => mesh = value; } }

	public struct GradientColorKey { public Color color; public float time; public GradientColorKey(Color c, float t) { color = c; time = t; } }
	public struct GradientAlphaKey { public float alpha, time; public GradientAlphaKey(float a, float t) { alpha = a; time = t; } }
	public class Gradient
	{
		public GradientColorKey[] colorKeys = { new GradientColorKey(Color.white, 0), new GradientColorKey(Color.white, 1) };
		public GradientAlphaKey[] alphaKeys = { new GradientAlphaKey(1, 0), new GradientAlphaKey(1, 1) };
		public void SetKeys(GradientColorKey[] c, GradientAlphaKey[] a) { colorKeys = c; alphaKeys = a; }
		public Color Evaluate(float t)
		{
			Color c = colorKeys[0].color;
			for (int i = 0; i < colorKeys.Length - 1; i++)
				if (t >= colorKeys[i].time && t <= colorKeys[i + 1].time)
					c = Color.Lerp(colorKeys[i].color, colorKeys[i + 1].color, Mathf.InverseLerp(colorKeys[i].time, colorKeys[i + 1].time, t));
			if (t > colorKeys[colorKeys.Length - 1].time) c = colorKeys[colorKeys.Length - 1].color;
			// Alpha comes from the first alpha key alone, whatever t is, where Unity interpolates
			// between alpha keys as it does for colours.
			c.a = alphaKeys.Length > 0 ? alphaKeys[0].alpha : 1;
			return c;
		}
	}

	public class LineRenderer : Renderer
	{
		Vector3[] points = new Vector3[0];
		public Color startColor = Color.white, endColor = Color.white;
		public float startWidth = 1, endWidth = 1;
		public Gradient colorGradient = new Gradient();
		public bool useWorldSpace = true;
		public int positionCount { get => points.Length; set => Array.Resize(ref points, value); }
		public void SetPosition(int i, Vector3 p) => points[i] = p;
		public Vector3 GetPosition(int i) => points[i];
		public void SetPositions(Vector3[] p) => points = (Vector3[])p.Clone();
	}
	public class TrailRenderer : Renderer
	{
		public Gradient colorGradient = new Gradient();
		public float time = 1;
		public bool emitting = true;
		public Color startColor = Color.white, endColor = Color.white;
		public void Clear() { }
	}

	public struct AnimationCurveKey { }
	public struct Keyframe
	{
		public float time, value;
		public Keyframe(float t, float v) { time = t; value = v; }
	}
	public class AnimationCurve
	{
		public Keyframe[] keys;
		/// <summary>
		/// Every curve built here evaluates linearly between its keys, while Unity gives keys made
		/// by Keyframe(time, value) flat tangents, so the same curve eases in and out there.
		/// </summary>
		public AnimationCurve(params Keyframe[] keys) { this.keys = keys; }
		public int length => keys.Length;
		public Keyframe this[int i] => keys[i];
		public static AnimationCurve Linear(float t0, float v0, float t1, float v1) => new AnimationCurve(new Keyframe(t0, v0), new Keyframe(t1, v1));
		public static AnimationCurve EaseInOut(float t0, float v0, float t1, float v1) => new AnimationCurve(new Keyframe(t0, v0), new Keyframe(t1, v1)) { ease = true };
		bool ease;
		/// <summary>Linear between keys (smoothstep for an ease-in-out curve).</summary>
		public float Evaluate(float t)
		{
			if (keys.Length == 0) return 0;
			if (t <= keys[0].time) return keys[0].value;
			for (int i = 0; i < keys.Length - 1; i++)
				if (t <= keys[i + 1].time)
				{
					float u = Mathf.InverseLerp(keys[i].time, keys[i + 1].time, t);
					if (ease) u = u * u * (3 - 2 * u);
					return Mathf.LerpUnclamped(keys[i].value, keys[i + 1].value, u);
				}
			return keys[keys.Length - 1].value;
		}
	}

	public enum ParticleSystemSimulationSpace { Local, World }
	public class ParticleSystem : Component
	{
		public struct MinMaxGradient
		{
			public Color color;
			public Gradient gradient;
			public Color colorMin, colorMax;
			public MinMaxGradient(Color c) { color = colorMin = colorMax = c; gradient = null; }
			public MinMaxGradient(Gradient g) { color = colorMin = colorMax = Color.white; gradient = g; }
			public static implicit operator MinMaxGradient(Color c) => new MinMaxGradient(c);
			public static implicit operator MinMaxGradient(Gradient g) => new MinMaxGradient(g);
		}
		public class Settings
		{
			public MinMaxGradient startColor = new MinMaxGradient(Color.white);
			public ParticleSystemSimulationSpace simulationSpace;
			public bool enabled = true;
			public MinMaxGradient color = new MinMaxGradient(Color.white);
			public MinMaxGradient colorOverTrail = new MinMaxGradient(Color.white);
			public float duration = 1;
			public bool loop;
			public MinMaxCurve startRotation;
		}
		public struct MinMaxCurve { public float constant, constantMin, constantMax; }
		public class MainModule : Settings { }
		public class EmissionModule : Settings { }
		public class TrailModule : Settings { }
		// Unity hands out module structs that write through to the system; classes do the same here.
		public MainModule main { get; } = new MainModule();
		public EmissionModule emission { get; } = new EmissionModule();
		public TrailModule trails { get; } = new TrailModule();
		public Settings colorOverLifetime { get; } = new Settings();
		bool playing;
		public bool isPlaying => playing;
		public bool isStopped => !playing;
		public int particleCount { get; private set; }
		/// <summary>
		/// Play only sets a flag: no particles are emitted or age away, so particleCount changes
		/// only through Emit and Clear, and isStopped turns true at once on Stop, where Unity waits
		/// for live particles to die.
		/// </summary>
		public void Play(bool withChildren = true) => playing = true;
		public void Stop(bool withChildren = true) => playing = false;
		public void Pause(bool withChildren = true) => playing = false;
		public void Clear(bool withChildren = true) => particleCount = 0;
		public void Emit(int count) => particleCount += count;
	}

	public struct AnimatorStateInfo
	{
		public float normalizedTime;
		public float length;
		/// <summary>
		/// Always false, where Unity compares the name with the current state.
		/// </summary>
		public bool IsName(string n) => false;
	}
	public class RuntimeAnimatorController : Object { }
	public class Animator : Behaviour
	{
		public float speed = 1;
		public RuntimeAnimatorController runtimeAnimatorController;
		readonly Dictionary<string, object> parameters = new Dictionary<string, object>();
		public string currentState;
		float stateStart;
		/// <summary>
		/// Ignores the layer and the normalizedTime argument and always starts the state at the
		/// current time, where Unity starts it at the given normalized time.
		/// </summary>
		public void Play(string state, int layer = -1, float normalizedTime = 0) { currentState = state; stateStart = Time.time; }
		public void Play(int stateHash, int layer, float normalizedTime) => Play(stateHash.ToString(), layer, normalizedTime);
		public void SetTrigger(string n) => parameters[n] = true;
		public void SetBool(string n, bool v) => parameters[n] = v;
		public void SetFloat(string n, float v) => parameters[n] = v;
		public void SetInteger(string n, int v) => parameters[n] = v;
		/// <summary>
		/// normalizedTime is the elapsed game seconds times speed with length fixed at 1, whatever
		/// the clip, where Unity divides by the state's length; two seconds after Play at speed 1
		/// this gives 2.
		/// </summary>
		public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layer) => new AnimatorStateInfo { normalizedTime = (Time.time - stateStart) * speed, length = 1 };
		/// <summary>
		/// Does nothing, where Unity's Animator.Update advances the animation by the given time.
		/// </summary>
		public void Update(float dt) { }
	}

	public class AudioSource : Behaviour
	{
		public AudioClip clip;
		public float volume = 1, pitch = 1;
		public bool loop, mute, playOnAwake;
		float endsAt = -1;
		public bool isPlaying => clip != null && (loop ? endsAt >= 0 : Time.time < endsAt);
		public float time;
		/// <summary>
		/// The end time counts the clip's length in game time and ignores pitch and the time field,
		/// where Unity's playback speed follows pitch.
		/// </summary>
		public void Play() { endsAt = Time.time + (clip?.length ?? 0); }
		public void PlayDelayed(float d) { endsAt = Time.time + d + (clip?.length ?? 0); }
		public void PlayOneShot(AudioClip c, float v = 1) { }
		public void Stop() => endsAt = -1;
		public void Pause() => endsAt = -1;
		/// <summary>
		/// Restarts the clip's full length from now, where Unity resumes from the point of the
		/// pause.
		/// </summary>
		public void UnPause() => Play();
	}
	public class AudioListener : Behaviour { public static float volume { get; set; } = 1; public static bool pause { get; set; } }

	public enum CameraClearFlags { Skybox, SolidColor, Depth, Nothing }
	/// <summary>An orthographic camera: converts between screen points and world points.</summary>
	public class Camera : Behaviour
	{
		/// <summary>
		/// Falls back to any Camera when no active object tagged MainCamera has one, where Unity's
		/// Camera.main gives null.
		/// </summary>
		public static Camera main => System.Linq.Enumerable.FirstOrDefault(Host.SceneObjects(), g => g.activeInHierarchy && g.tag == "MainCamera")?.GetComponent<Camera>() ?? FindObjectOfType<Camera>();
		public bool orthographic = true;
		public float orthographicSize = 5;
		public float fieldOfView = 60;
		public float aspect => (float)Screen.width / Screen.height;
		public Color backgroundColor = Color.black;
		public CameraClearFlags clearFlags;
		public RenderTexture targetTexture;
		public int cullingMask = -1;
		public float nearClipPlane = 0.3f, farClipPlane = 1000;
		public int pixelWidth => Screen.width;
		public int pixelHeight => Screen.height;
		/// <summary>
		/// Treats every camera as orthographic and unrotated, whatever orthographic and fieldOfView
		/// say, where Unity uses the full transform and projection; with a 1920x1080 screen and
		/// orthographicSize 5, a point 5 units above the camera maps to y = 1080.
		/// </summary>
		public Vector3 WorldToScreenPoint(Vector3 w)
		{
			Vector3 d = w - transform.position;
			return new Vector3((d.x / (orthographicSize * aspect) + 1) / 2 * Screen.width, (d.y / orthographicSize + 1) / 2 * Screen.height, d.z);
		}
		public Vector3 ScreenToWorldPoint(Vector3 s)
		{
			Vector3 p = transform.position;
			return new Vector3(p.x + (s.x / Screen.width * 2 - 1) * orthographicSize * aspect, p.y + (s.y / Screen.height * 2 - 1) * orthographicSize, p.z + s.z);
		}
		public Vector3 WorldToViewportPoint(Vector3 w) { var s = WorldToScreenPoint(w); return new Vector3(s.x / Screen.width, s.y / Screen.height, s.z); }
		public Vector3 ViewportToWorldPoint(Vector3 v) => ScreenToWorldPoint(new Vector3(v.x * Screen.width, v.y * Screen.height, v.z));
		/// <summary>
		/// The ray always points along +z from ScreenToWorldPoint, where Unity starts it on the
		/// near clip plane and follows the camera's orientation and projection.
		/// </summary>
		public Ray ScreenPointToRay(Vector3 s) => new Ray(ScreenToWorldPoint(s), Vector3.forward);
		public void Render() { }
	}

	public struct BoundingSphere
	{
		public Vector3 position;
		public float radius;
		public BoundingSphere(Vector3 p, float r) { position = p; radius = r; }
	}
	public struct CullingGroupEvent
	{
		public int index;
		public bool isVisible, wasVisible, hasBecomeVisible, hasBecomeInvisible;
		public int currentDistance, previousDistance;
	}
	/// <summary>Reports every sphere as visible as soon as it is set.</summary>
	public class CullingGroup : IDisposable
	{
		public delegate void StateChanged(CullingGroupEvent e);
		/// <summary>
		/// This stub never invokes the delegate, where Unity calls it when a sphere's visibility or
		/// distance band changes.
		/// </summary>
		public StateChanged onStateChanged;
		public Camera targetCamera;
		BoundingSphere[] spheres = new BoundingSphere[0];
		int count;
		public void SetBoundingSpheres(BoundingSphere[] s) => spheres = s;
		public void SetBoundingSphereCount(int n) => count = n;
		public bool IsVisible(int i) => i < count;
		public void SetBoundingDistances(float[] d) { }
		public void SetDistanceReferencePoint(Transform t) { }
		public void Dispose() { onStateChanged = null; }
	}

	public static class Handheld { public static void Vibrate() { } }
	public static class Social { public static void ShowAchievementsUI() => Console.WriteLine("[achievements UI]"); }
}
