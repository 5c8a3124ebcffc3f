// Stand-in for the Unity engine: time, logging, saved preferences, the application, input, screen,
// gizmos, resources, layers and the inspector attributes.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;

namespace UnityEngine
{
	public static class Time
	{
		public static float time { get; private set; }
		public static float timeSinceLevelLoad => time - levelStart;
		public static float deltaTime => Host.FrameTime * timeScale;
		public static float unscaledDeltaTime => Host.FrameTime;
		public static float fixedDeltaTime { get; set; } = Host.FrameTime;
		public static float realtimeSinceStartup => unscaled;
		public static float unscaledTime => unscaled;
		public static float timeScale { get; set; } = 1;
		public static int frameCount { get; private set; }
		static float levelStart, unscaled;
		internal static void Advance(float dt) { frameCount++; time += dt * timeScale; unscaled += dt; }
		internal static void SceneLoaded() => levelStart = time;
		internal static void Reset() { time = 0; unscaled = 0; levelStart = 0; frameCount = 0; timeScale = 1; }
	}

	public enum LogType { Error, Assert, Warning, Log, Exception }

	public interface ILogger { bool logEnabled { get; set; } }
	class Logger : ILogger { public bool logEnabled { get; set; } = true; }

	public static class Debug
	{
		/// <summary>
		/// Always true here; in Unity it is true only in the editor and in development builds.
		/// </summary>
		public static bool isDebugBuild => true;
		public static ILogger unityLogger { get; } = new Logger();
		static void Write(LogType type, object msg)
		{
			string s = msg?.ToString() ?? "Null";
			if (unityLogger.logEnabled) Console.WriteLine(type == LogType.Log ? s : $"{type}: {s}");
			Application.Report(s, type);
		}
		public static void Log(object m) => Write(LogType.Log, m);
		public static void Log(object m, Object context) => Write(LogType.Log, m);
		public static void LogFormat(string f, params object[] a) => Write(LogType.Log, string.Format(f, a));
		public static void LogWarning(object m) => Write(LogType.Warning, m);
		public static void LogWarning(object m, Object context) => Write(LogType.Warning, m);
		public static void LogWarningFormat(string f, params object[] a) => Write(LogType.Warning, string.Format(f, a));
		public static void LogError(object m) => Write(LogType.Error, m);
		public static void LogError(object m, Object context) => Write(LogType.Error, m);
		public static void LogErrorFormat(string f, params object[] a) => Write(LogType.Error, string.Format(f, a));
		public static void LogException(Exception e) => Write(LogType.Exception, e);
		/// <summary>
		/// Draws nothing, where Unity draws the line in the scene view.
		/// </summary>
		public static void DrawLine(Vector3 a, Vector3 b, Color c = default, float d = 0) { }
	}

	/// <summary>Kept as JSON in the folder named by COLORSWITCH_DATA (default .data).</summary>
	public static class PlayerPrefs
	{
		static Dictionary<string, object> values;
		static string file => Path.Combine(Application.persistentDataPath, "playerprefs.json");
		static Dictionary<string, object> Values
		{
			get
			{
				if (values == null)
					values = File.Exists(file) ? json.Deserialize<Dictionary<string, object>>(new JsonTextReader(new StringReader(File.ReadAllText(file)))) : new Dictionary<string, object>();
				return values;
			}
		}
		/// <summary>
		/// Every set, DeleteKey and DeleteAll writes the whole file at once, where Unity keeps
		/// changes in memory until Save or quitting.
		/// </summary>
		static void Set(string k, object v) { Values[k] = v; Save(); }
		// its own settings, whatever the game sets as JsonConvert's defaults
		static readonly JsonSerializer json = JsonSerializer.Create(new JsonSerializerSettings { DateParseHandling = DateParseHandling.None });
		public static void Save()
		{
			Directory.CreateDirectory(Application.persistentDataPath);
			var w = new StringWriter();
			json.Serialize(w, Values);
			File.WriteAllText(file, w.ToString());
		}
		/// <summary>Stand-in only: forget what is in memory, so the next read comes from the file.</summary>
		public static void Reload() => values = null;
		public static bool HasKey(string k) => Values.ContainsKey(k);
		public static void DeleteKey(string k) { Values.Remove(k); Save(); }
		public static void DeleteAll() { Values.Clear(); Save(); }
		public static void SetInt(string k, int v) => Set(k, v);
		public static void SetFloat(string k, float v) => Set(k, v);
		public static void SetString(string k, string v) => Set(k, v);
		public static int GetInt(string k, int d = 0) => Values.TryGetValue(k, out var v) && !(v is string) ? Convert.ToInt32(v) : d;
		public static float GetFloat(string k, float d = 0) => Values.TryGetValue(k, out var v) && !(v is string) ? Convert.ToSingle(v) : d;
		public static string GetString(string k, string d = "") => Values.TryGetValue(k, out var v) && v is string s ? s : d;
	}

	public enum RuntimePlatform { OSXEditor, OSXPlayer, WindowsPlayer, WindowsEditor, IPhonePlayer, Android, LinuxPlayer, LinuxEditor }
	public enum NetworkReachability { NotReachable, ReachableViaCarrierDataNetwork, ReachableViaLocalAreaNetwork }

	public static class Application
	{
		public delegate void LogCallback(string condition, string stackTrace, LogType type);
		public static event LogCallback logMessageReceived;
		/// <summary>
		/// The stack trace passed is always empty, where Unity passes the logged one.
		/// </summary>
		internal static void Report(string s, LogType t) => logMessageReceived?.Invoke(s, "", t);
		// the folder always exists, as on a device
		public static string persistentDataPath => Directory.CreateDirectory(Path.GetFullPath(Environment.GetEnvironmentVariable("COLORSWITCH_DATA") ?? ".data")).FullName;
		// the game's data folder: where the program and its Levels are
		public static string dataPath => AppContext.BaseDirectory;
		public static RuntimePlatform platform => RuntimePlatform.LinuxPlayer;
		public static bool isEditor => false;
		public static bool isMobilePlatform => false;
		public static bool runInBackground { get; set; }
		public static int targetFrameRate { get; set; } = 60;
		/// <summary>
		/// A fixed value here, where Unity returns the project's version.
		/// </summary>
		public static string version => "1.0";
		// a device with a network
		public static NetworkReachability internetReachability => NetworkReachability.ReachableViaLocalAreaNetwork;
		/// <summary>Opens nothing: prints the address.</summary>
		public static void OpenURL(string url) => Console.WriteLine($"[open url] {url}");
		/// <summary>
		/// Only prints, and the program goes on running, where Unity ends the application.
		/// </summary>
		public static void Quit() => Console.WriteLine("[quit]");
	}

	public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }
	public struct Touch
	{
		public Vector2 position;
		public TouchPhase phase;
		public int fingerId;
	}

	public enum KeyCode { None, Escape, S, Space, Return }

	/// <summary>Touches come from the host (player's tap command): a touch lasts the frames it is held.</summary>
	public static class Input
	{
		static readonly List<Touch> touches = new List<Touch>();
		static readonly HashSet<KeyCode> keysDown = new HashSet<KeyCode>();
		public static bool mouseDown;
		public static int touchCount => touches.Count;
		public static Touch GetTouch(int i) => touches[i];
		public static Vector3 mousePosition { get; private set; }
		/// <summary>
		/// Only button 0 is read, from the touches that SetTouch places, and other buttons always
		/// give false; the up test also needs mouseDown, which this class never sets or clears.
		/// </summary>
		public static bool GetMouseButton(int b) => b == 0 && touches.Count > 0;
		public static bool GetMouseButtonDown(int b) => b == 0 && touches.Any(t => t.phase == TouchPhase.Began);
		public static bool GetMouseButtonUp(int b) => b == 0 && mouseDown && touches.Count == 0;
		public static bool GetKeyDown(KeyCode k) => keysDown.Contains(k);
		public static bool multiTouchEnabled { get; set; }
		/// <summary>Stand-in only: puts a finger down at a screen point, or lifts it (null).</summary>
		public static void SetTouch(Vector2? pos)
		{
			touches.Clear();
			if (pos.HasValue) { touches.Add(new Touch { position = pos.Value, phase = TouchPhase.Began }); mousePosition = pos.Value; }
		}
		public static void PressKey(KeyCode k) => keysDown.Add(k);
		internal static void EndFrame()
		{
			keysDown.Clear();
			for (int i = 0; i < touches.Count; i++) { var t = touches[i]; t.phase = TouchPhase.Stationary; touches[i] = t; }
		}
	}

	public enum ScreenOrientation { Portrait, PortraitUpsideDown, LandscapeLeft, LandscapeRight, AutoRotation }

	public static class Screen
	{
		public static int width { get; set; } = 750;
		public static int height { get; set; } = 1334;
		public static float dpi => 326;
		public static Rect safeArea => new Rect(0, 0, width, height);
		public static ScreenOrientation orientation { get; set; } = ScreenOrientation.Portrait;
		public static bool autorotateToPortrait { get; set; }
		public static bool autorotateToPortraitUpsideDown { get; set; }
		public static bool autorotateToLandscapeLeft { get; set; }
		public static bool autorotateToLandscapeRight { get; set; }
		public static int sleepTimeout { get; set; }
	}

	/// <summary>Draws nothing.</summary>
	public static class Gizmos
	{
		public static Color color { get; set; }
		public static Matrix4x4 matrix { get; set; }
		public static void DrawLine(Vector3 a, Vector3 b) { }
		public static void DrawWireSphere(Vector3 c, float r) { }
		public static void DrawSphere(Vector3 c, float r) { }
		public static void DrawCube(Vector3 c, Vector3 s) { }
		public static void DrawWireCube(Vector3 c, Vector3 s) { }
		public static void DrawIcon(Vector3 c, string name, bool scale = true) { }
	}

	/// <summary>Assets by path, as registered by the host (player/); a text asset is read from src/ where it lies there.</summary>
	public static class Resources
	{
		public static readonly Dictionary<string, Object> Assets = new Dictionary<string, Object>();
		public static T Load<T>(string path) where T : Object => Assets.TryGetValue(path, out var o) ? o as T : null;
		public static Object Load(string path) => Load<Object>(path);
	}

	public struct LayerMask
	{
		public int value;
		static readonly List<string> names = new List<string> { "Default", "TransparentFX", "Ignore Raycast", "", "Water", "UI", "", "", "obstacles", "Boundary", "PhysicsObstacle" };
		/// <summary>
		/// A name not in the list is added as a new layer here, where Unity returns -1 for a layer
		/// it does not know.
		/// </summary>
		public static int NameToLayer(string n) { int i = names.IndexOf(n); if (i < 0) { names.Add(n); i = names.Count - 1; } return i; }
		public static int GetMask(params string[] ns) => ns.Aggregate(0, (m, n) => m | 1 << NameToLayer(n));
		public static implicit operator int(LayerMask m) => m.value;
		public static implicit operator LayerMask(int v) => new LayerMask { value = v };
	}

	public static class SystemInfo
	{
		public static string deviceUniqueIdentifier => "stand-in-device";
		public static string deviceModel => "stand-in";
		public static int systemMemorySize => 4096;
	}

	public class PropertyAttribute : Attribute { }
	[AttributeUsage(AttributeTargets.Field, AllowMultiple = true)] public class HeaderAttribute : PropertyAttribute { public HeaderAttribute(string h) { } }
	public class TooltipAttribute : PropertyAttribute { public TooltipAttribute(string t) { } }
	public class RangeAttribute : PropertyAttribute { public RangeAttribute(float min, float max) { } }
	public class SpaceAttribute : PropertyAttribute { public SpaceAttribute(float h = 8) { } }
	public class TextAreaAttribute : PropertyAttribute { public TextAreaAttribute(int a = 3, int b = 3) { } }
	public class HideInInspector : Attribute { }
	public class SerializeField : Attribute { }
	[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)] public class RequireComponent : Attribute { public RequireComponent(Type t) { } }
	public class DisallowMultipleComponent : Attribute { }
	public class ExecuteInEditMode : Attribute { }
	public class ContextMenu : Attribute { public ContextMenu(string n) { } }
}
