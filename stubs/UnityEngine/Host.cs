// Stand-in for the Unity engine: the host's loop. Keeps the scene's objects, calls their messages in
// Unity's order, runs coroutines, steps the 2D physics, and loads scenes through builders that the
// program hosting the game (player/) registers by scene name. A frame is 1/60 s, fixed.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
	public static class Host
	{
		public const float FrameTime = 1f / 60f;
		static readonly List<GameObject> objects = new List<GameObject>();
		static readonly List<(Object obj, float at)> pendingDestroy = new List<(Object, float)>();
		static readonly Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();
		/// <summary>Scene builders, by scene name: each creates that scene's root objects.</summary>
		public static readonly Dictionary<string, Action> Scenes = new Dictionary<string, Action>();
		public static string ActiveScene { get; private set; }
		static string sceneToLoad;
		/// <summary>Called when a scene was asked for that no builder knows.</summary>
		public static Action<string> MissingScene = n => Console.WriteLine($"[scene] no builder for '{n}'");

		internal static void Register(GameObject g) => objects.Add(g);
		internal static IEnumerable<GameObject> SceneObjects() => objects.Where(g => !g.destroyed && !g.isAsset).ToList();
		public static IEnumerable<GameObject> Roots() => SceneObjects().Where(g => g.transform.parent == null);

		static MethodInfo Find(Type t, string name)
		{
			if (methods.TryGetValue((t, name), out var m)) return m;
			for (var c = t; c != null && m == null; c = c.BaseType)
				m = c.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly).FirstOrDefault(x => x.Name == name);
			return methods[(t, name)] = m;
		}

		/// <summary>Calls a message by name (private ones too), as Unity does; an IEnumerator result runs as a coroutine.</summary>
		internal static void Call(MonoBehaviour b, string name, object arg = null)
		{
			var m = Find(b.GetType(), name);
			if (m == null) return;
			var ps = m.GetParameters();
			object r = m.Invoke(b, ps.Length == 0 ? null : new[] { arg });
			if (r is IEnumerator e) b.StartCoroutine(e);
		}

		internal static void Send(GameObject g, string name, object arg)
		{
			foreach (var b in g.components.OfType<MonoBehaviour>().ToList())
				if (b.enabled || name.StartsWith("On")) Call(b, name, arg);
		}

		internal static void ComponentAdded(Component c)
		{
			if (c is MonoBehaviour b && c.gameObject.isLive) Wake(b);
		}

		static void Wake(MonoBehaviour b)
		{
			if (!b.awoken) { b.awoken = true; Call(b, "Awake"); }
			if (b.enabled && b.gameObject.isLive && !b.destroyed) Call(b, "OnEnable");
		}

		internal static void ActiveChanged(GameObject g, bool nowLive)
		{
			foreach (var t in g.transform.AllDescendants(true).ToList())
			{
				var go = t.gameObject;
				if (go != g && !go.activeSelf) continue;
				foreach (var b in go.components.OfType<MonoBehaviour>().ToList())
				{
					if (nowLive) Wake(b);
					else if (b.awoken && b.enabled)
					{
						Call(b, "OnDisable");
						b.StopAllCoroutines();
					}
				}
			}
			if (!nowLive) Physics2D.Forget(g);
		}

		internal static void Destroy(Object o, float delay) => pendingDestroy.Add((o, Time.time + delay));

		internal static void DestroyNow(Object o)
		{
			if (o.destroyed) return;
			if (o is GameObject g)
			{
				foreach (var t in g.transform.AllDescendants(true).Reverse().ToList())
				{
					foreach (var b in t.gameObject.components.OfType<MonoBehaviour>().ToList())
					{
						if (b.awoken && b.enabled && t.gameObject.isLive) Call(b, "OnDisable");
						if (b.awoken) Call(b, "OnDestroy");
						b.coroutines.Clear();
						b.destroyed = true;
					}
					Physics2D.Forget(t.gameObject);
					foreach (var c in t.gameObject.components) c.destroyed = true;
					t.gameObject.destroyed = true;
				}
				g.transform.parentRef?.children.Remove(g.transform);
				objects.RemoveAll(x => x.destroyed);
			}
			else if (o is Component c && !(o is Transform))
			{
				if (c is MonoBehaviour b)
				{
					if (b.awoken && b.enabled && b.gameObject.isLive) Call(b, "OnDisable");
					if (b.awoken) Call(b, "OnDestroy");
					b.coroutines.Clear();
				}
				c.gameObject.components.Remove(c);
				c.destroyed = true;
			}
			else o.destroyed = true;
		}

		/// <summary>Instantiate: clones a hierarchy with its components and points references inside it at the clones.</summary>
		internal static Object Clone(Object original, Transform parent, Vector3? pos, Quaternion? rot)
		{
			GameObject src = original as GameObject ?? (original as Component)?.gameObject;
			if (src == null) { var copy = original.ShallowCopy(); copy.ResetId(); return copy; }
			var map = new Dictionary<Object, Object>();
			GameObject CopyTree(GameObject g, Transform newParent)
			{
				var n = new GameObject(g.name) { tag = g.tag, layer = g.layer, activeSelfFlag = g.activeSelfFlag };
				n.components.Clear();
				map[g] = n;
				foreach (var c in g.components)
				{
					var cc = (Component)c.ShallowCopy();
					cc.ResetId();
					cc.gameObjectRef = n;
					if (cc is MonoBehaviour mb) { mb.awoken = false; mb.started = false; typeof(MonoBehaviour).GetField("coroutines", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(mb, new List<Coroutine>()); }
					if (cc is Transform tr) { typeof(Transform).GetField("children", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(tr, new List<Transform>()); tr.parentRef = newParent; newParent?.children.Add(tr); }
					n.components.Add(cc);
					map[c] = cc;
				}
				foreach (var child in g.transform.children) CopyTree(child.gameObject, n.transform);
				return n;
			}
			var root = CopyTree(src, null);
			foreach (var clone in map.Values.OfType<Component>()) Remap(clone, map);
			if (parent != null) { root.transform.parentRef = parent; parent.children.Add(root.transform); }
			if (pos.HasValue) root.transform.position = pos.Value;
			if (rot.HasValue) root.transform.rotation = rot.Value;
			if (root.isLive) ActiveChanged(root, true);
			return map[original];
		}

		static void Remap(object c, Dictionary<Object, Object> map)
		{
			for (var t = c.GetType(); t != null && t != typeof(Component) && t != typeof(object); t = t.BaseType)
			{
				if (t == typeof(Transform)) break;
				foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					object v = f.GetValue(c);
					if (v is Object o && map.TryGetValue(o, out var m)) f.SetValue(c, m);
					else if (v is UnityEngine.Events.UnityEvent ev) f.SetValue(c, ev.Remapped(map));
					else if (v is Array a && typeof(Object).IsAssignableFrom(a.GetType().GetElementType()))
					{
						var copy = (Array)a.Clone();
						for (int i = 0; i < copy.Length; i++) if (copy.GetValue(i) is Object e && map.TryGetValue(e, out var me)) copy.SetValue(me, i);
						f.SetValue(c, copy);
					}
					else if (v is Array sa && IsSerializedClass(sa.GetType().GetElementType()))
					{
						// as Unity's serializer: the clone gets its own copies of [Serializable] entries, remapped
						var copy = (Array)sa.Clone();
						for (int i = 0; i < copy.Length; i++)
						{
							object e = copy.GetValue(i);
							if (e == null) continue;
							e = typeof(object).GetMethod("MemberwiseClone", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(e, null);
							Remap(e, map);
							copy.SetValue(e, i);
						}
						f.SetValue(c, copy);
					}
					else if (v is IList l && v.GetType().IsGenericType && typeof(Object).IsAssignableFrom(v.GetType().GetGenericArguments()[0]))
					{
						var copy = (IList)Activator.CreateInstance(v.GetType());
						foreach (var e in l) copy.Add(e is Object eo && map.TryGetValue(eo, out var me) ? me : e);
						f.SetValue(c, copy);
					}
				}
			}
		}

		static bool IsSerializedClass(Type t) => t.IsClass && t.IsSerializable && t != typeof(string) && !typeof(Object).IsAssignableFrom(t);

		internal static Coroutine StartCoroutine(MonoBehaviour b, IEnumerator routine)
		{
			var co = new Coroutine { owner = b };
			co.stack.Push(routine);
			b.coroutines.Add(co);
			Advance(co);
			return co;
		}

		internal static IEnumerator Delayed(MonoBehaviour b, string method, float delay)
		{
			yield return new WaitForSeconds(delay);
			Call(b, method);
		}

		static void Advance(Coroutine co)
		{
			while (!co.done)
			{
				var top = co.stack.Peek();
				bool more;
				try { more = top.MoveNext(); }
				catch (Exception e) { co.done = true; co.owner.coroutines.Remove(co); Debug.LogException(e); return; }
				if (!more)
				{
					co.stack.Pop();
					if (co.stack.Count == 0) { co.done = true; co.owner.coroutines.Remove(co); return; }
					continue;
				}
				object y = top.Current;
				if (y is IEnumerator nested) { co.stack.Push(nested); continue; }
				if (y is WaitForSeconds w) w.until = Time.time + w.seconds;
				if (y is WaitForSecondsRealtime wr) wr.until = Time.realtimeSinceStartup + wr.seconds;
				co.waitingOn = y;
				return;
			}
		}

		static void RunCoroutines(bool endOfFrame)
		{
			foreach (var b in LiveBehaviours())
				foreach (var co in b.coroutines.ToList())
				{
					if (co.done || !b.coroutines.Contains(co)) continue;
					object w = co.waitingOn;
					// A WaitForFixedUpdate yield falls to the last arm and resumes after the next
					// Update, where Unity resumes it after the next physics step.
					bool ready = w switch
					{
						WaitForEndOfFrame _ => endOfFrame,
						WaitForSeconds s => !endOfFrame && Time.time >= s.until - 1e-4f,
						WaitForSecondsRealtime s => !endOfFrame && Time.realtimeSinceStartup >= s.until - 1e-4f,
						Coroutine c => !endOfFrame && c.done,
						CustomYieldInstruction c => !endOfFrame && !c.keepWaiting,
						_ => !endOfFrame,
					};
					if (ready) Advance(co);
				}
		}

		static List<MonoBehaviour> LiveBehaviours() =>
			objects.Where(g => !g.destroyed && g.isLive).SelectMany(g => g.components.OfType<MonoBehaviour>()).Where(b => b.enabled && !b.destroyed).ToList();

		static void Each(string message)
		{
			foreach (var b in LiveBehaviours())
				if (b.isActiveAndEnabled && !b.destroyed && b.gameObject.isLive) Call(b, message);
		}

		/// <summary>Runs one frame: Start, FixedUpdate and physics, Update, coroutines, LateUpdate, end of frame.</summary>
		public static void Frame()
		{
			if (sceneToLoad != null) { var n = sceneToLoad; sceneToLoad = null; LoadNow(n); }
			Time.Advance(FrameTime);
			foreach (var b in LiveBehaviours())
				if (!b.started && b.isActiveAndEnabled && !b.destroyed) { b.started = true; Call(b, "Start"); }
			// Exactly one FixedUpdate pass and one physics step of FrameTime run each frame, where
			// Unity runs as many fixed steps as elapsed time calls for, possibly none.
			Each("FixedUpdate");
			Physics2D.Step(FrameTime);
			Each("Update");
			RunCoroutines(false);
			Each("LateUpdate");
			RunCoroutines(true);
			foreach (var d in pendingDestroy.Where(p => p.at <= Time.time + 1e-4f).ToList())
			{
				pendingDestroy.Remove(d);
				DestroyNow(d.obj);
			}
			Input.EndFrame();
		}

		public static void Run(float seconds)
		{
			int frames = (int)Math.Round(seconds / FrameTime);
			for (int i = 0; i < frames; i++) Frame();
		}

		/// <summary>Asks for a scene: it is loaded at the start of the next frame, as in Unity.</summary>
		public static void LoadScene(string name) => sceneToLoad = name;

		/// <summary>Loads a scene now: every object that is not kept across loads goes, then the scene's builder runs.</summary>
		public static void LoadNow(string name)
		{
			if (!Scenes.TryGetValue(name, out var build)) { MissingScene(name); return; }
			foreach (var g in Roots().Where(g => !g.keepOnLoad).ToList()) DestroyNow(g);
			objects.RemoveAll(g => g.isAsset); // the old scene's prefabs are no longer tracked (they never run)
			pendingDestroy.Clear();
			ActiveScene = name;
			Time.SceneLoaded();
			build();
		}

		/// <summary>Clears the scene and the clock, as a new start would, keeping what is kept across loads (tests).</summary>
		public static void Reset()
		{
			foreach (var g in Roots().Where(g => !g.keepOnLoad).ToList()) DestroyNow(g);
			objects.RemoveAll(g => g.isAsset);
			pendingDestroy.Clear();
			sceneToLoad = null;
			ActiveScene = null;
			Time.Reset();
			// Reseeding with 1 makes every run after Reset draw the same numbers, where Unity
			// seeds its generator differently at each start.
			Random.InitState(1);
			Input.EndFrame();
		}
	}

	public class WaitForSeconds
	{
		internal readonly float seconds;
		internal float until;
		public WaitForSeconds(float s) { seconds = s; }
	}

	public class WaitForSecondsRealtime
	{
		internal readonly float seconds;
		internal float until;
		public WaitForSecondsRealtime(float s) { seconds = s; }
	}

	public sealed class WaitForEndOfFrame { }
	public sealed class WaitForFixedUpdate { }

	public abstract class CustomYieldInstruction : IEnumerator
	{
		public abstract bool keepWaiting { get; }
		public object Current => null;
		public bool MoveNext() => keepWaiting;
		public void Reset() { }
	}

	public class WaitUntil : CustomYieldInstruction
	{
		readonly Func<bool> predicate;
		public WaitUntil(Func<bool> p) { predicate = p; }
		public override bool keepWaiting => !predicate();
	}

	public class WaitWhile : CustomYieldInstruction
	{
		readonly Func<bool> predicate;
		public WaitWhile(Func<bool> p) { predicate = p; }
		public override bool keepWaiting => predicate();
	}
}
