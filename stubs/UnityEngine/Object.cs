// Stand-in for the Unity engine: objects, GameObjects, components, transforms and behaviours,
// with Unity's call order (Awake/OnEnable on add, Start before the first Update, OnDisable/OnDestroy).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
	public class Object
	{
		static int nextId = 1;
		int id = nextId++;
		string objName;
		internal bool destroyed;
		public virtual string name { get => objName; set => objName = value; }
		public int GetInstanceID() => id;
		public override string ToString() => name;

		static bool IsNull(Object o) => ReferenceEquals(o, null) || o.destroyed;
		public static bool operator ==(Object a, Object b) => IsNull(a) ? IsNull(b) : !IsNull(b) && ReferenceEquals(a, b);
		public static bool operator !=(Object a, Object b) => !(a == b);
		public static implicit operator bool(Object o) => !IsNull(o);
		public override bool Equals(object o) => o is Object u ? this == u : o == null && destroyed;
		public override int GetHashCode() => id;

		internal Object ShallowCopy() => (Object)MemberwiseClone();
		internal void ResetId() => id = nextId++;

		public static void Destroy(Object o, float t = 0) { if (!IsNull(o)) Host.Destroy(o, t); }
		public static void DestroyImmediate(Object o) { if (!IsNull(o)) Host.DestroyNow(o); }
		public static void DontDestroyOnLoad(Object o)
		{
			GameObject go = o as GameObject ?? (o as Component)?.gameObject;
			if (go != null) go.transform.root.gameObject.keepOnLoad = true;
		}

		public static T Instantiate<T>(T original) where T : Object => (T)Host.Clone(original, null, null, null);
		public static T Instantiate<T>(T original, Transform parent) where T : Object => (T)Host.Clone(original, parent, null, null);
		/// <summary>
		/// The worldStays flag is ignored in this stub, unlike Unity, where passing false places
		/// the copy relative to the parent instead of keeping its world position.
		/// </summary>
		public static T Instantiate<T>(T original, Transform parent, bool worldStays) where T : Object => (T)Host.Clone(original, parent, null, null);
		public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object => (T)Host.Clone(original, null, position, rotation);
		public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object => (T)Host.Clone(original, parent, position, rotation);

		public static T FindObjectOfType<T>() where T : Object => FindObjectsOfType<T>().FirstOrDefault();
		public static T[] FindObjectsOfType<T>() where T : Object =>
			Host.SceneObjects().Where(g => g.activeInHierarchy).SelectMany(g => g.components).OfType<T>().ToArray();
		public static Object[] FindObjectsOfType(Type type) =>
			Host.SceneObjects().Where(g => g.activeInHierarchy).SelectMany(g => g.components).Where(type.IsInstanceOfType).ToArray();
	}

	public class ScriptableObject : Object
	{
		public static T CreateInstance<T>() where T : ScriptableObject, new() => new T();
	}

	public sealed class GameObject : Object
	{
		internal readonly List<Component> components = new List<Component>();
		internal bool activeSelfFlag = true;
		internal bool isPrefab;
		internal bool keepOnLoad;
		public string tag = "Untagged";
		public int layer;

		public GameObject() : this("New Game Object") { }
		public GameObject(string name)
		{
			this.name = name;
			components.Add(new Transform { gameObjectRef = this });
			Host.Register(this);
		}
		public GameObject(string name, params Type[] types) : this(name) { foreach (var t in types) AddComponent(t); }

		/// <summary>Stand-in only: a prefab, an asset that never runs and is only cloned.</summary>
		public static GameObject CreatePrefab(string name)
		{
			var g = new GameObject(name);
			g.isPrefab = true;
			return g;
		}

		public Transform transform => (Transform)components[0];
		public GameObject gameObject => this;
		public bool activeSelf => activeSelfFlag;
		public bool activeInHierarchy => activeSelfFlag && !destroyed && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);
		internal bool isAsset => transform.root.gameObject.isPrefab;
		internal bool isLive => activeInHierarchy && !isAsset;
		/// <summary>
		/// Gives a new default Scene on every call in this stub, unlike Unity, which returns the
		/// scene the object belongs to.
		/// </summary>
		public UnityEngine.SceneManagement.Scene scene => new UnityEngine.SceneManagement.Scene();

		public void SetActive(bool value)
		{
			if (activeSelfFlag == value) return;
			bool was = isLive;
			activeSelfFlag = value;
			if (was != isLive) Host.ActiveChanged(this, !was);
		}

		public bool CompareTag(string t) => tag == t;

		public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
		public Component AddComponent(Type t)
		{
			// as in Unity, a RectTransform takes the place of the (new) object's Transform
			if (t == typeof(RectTransform) && transform.GetType() == typeof(Transform) && transform.parent == null && transform.childCount == 0)
			{
				components[0] = new RectTransform { gameObjectRef = this };
				return components[0];
			}
			var c = (Component)Activator.CreateInstance(t, true);
			c.gameObjectRef = this;
			if (c is Transform rt)
			{
				// a RectTransform takes the place of the Transform, as in Unity
				var old = transform;
				rt.parentRef = old.parentRef;
				if (old.parentRef != null) old.parentRef.children[old.parentRef.children.IndexOf(old)] = rt;
				foreach (var ch in old.children) { ch.parentRef = rt; rt.children.Add(ch); }
				rt.localPosition = old.localPosition; rt.localRotation = old.localRotation; rt.localScale = old.localScale;
				components[0] = rt;
				return c;
			}
			components.Add(c);
			Host.ComponentAdded(c);
			return c;
		}

		public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();
		public Component GetComponent(Type t) => components.FirstOrDefault(t.IsInstanceOfType);
		public bool TryGetComponent<T>(out T c) { c = GetComponent<T>(); return c != null; }
		public T[] GetComponents<T>() => components.OfType<T>().ToArray();
		public T GetComponentInChildren<T>(bool includeInactive = false) => transform.GetComponentInChildren<T>(includeInactive);
		public T[] GetComponentsInChildren<T>(bool includeInactive = false) => transform.GetComponentsInChildren<T>(includeInactive);
		public void GetComponentsInChildren<T>(bool includeInactive, List<T> result) { result.Clear(); result.AddRange(transform.GetComponentsInChildren<T>(includeInactive)); }
		public T GetComponentInParent<T>() => transform.GetComponentInParent<T>();

		/// <summary>
		/// The options argument is ignored in this stub, unlike Unity, where RequireReceiver logs
		/// an error when no component handles the message.
		/// </summary>
		public void SendMessage(string method, object arg = null, SendMessageOptions opts = SendMessageOptions.RequireReceiver) => Host.Send(this, method, arg);
		public void BroadcastMessage(string method, object arg = null, SendMessageOptions opts = SendMessageOptions.RequireReceiver)
		{
			foreach (var t in transform.AllDescendants(true)) Host.Send(t.gameObject, method, arg);
		}

		public static GameObject Find(string name) => Host.SceneObjects().FirstOrDefault(g => g.activeInHierarchy && g.name == name);
		public static GameObject FindWithTag(string tag) => FindGameObjectWithTag(tag);
		public static GameObject FindGameObjectWithTag(string tag) => Host.SceneObjects().FirstOrDefault(g => g.activeInHierarchy && g.tag == tag);
		public static GameObject[] FindGameObjectsWithTag(string tag) => Host.SceneObjects().Where(g => g.activeInHierarchy && g.tag == tag).ToArray();
	}

	public enum SendMessageOptions { RequireReceiver, DontRequireReceiver }

	public class Component : Object
	{
		internal GameObject gameObjectRef;
		public GameObject gameObject => gameObjectRef;
		public Transform transform => gameObjectRef.transform;
		public override string name { get => gameObjectRef.name; set => gameObjectRef.name = value; }
		public string tag { get => gameObjectRef.tag; set => gameObjectRef.tag = value; }
		public bool CompareTag(string t) => gameObjectRef.tag == t;
		public T GetComponent<T>() => gameObjectRef.GetComponent<T>();
		public Component GetComponent(Type t) => gameObjectRef.GetComponent(t);
		public bool TryGetComponent<T>(out T c) => gameObjectRef.TryGetComponent(out c);
		public T[] GetComponents<T>() => gameObjectRef.GetComponents<T>();
		public T GetComponentInChildren<T>(bool includeInactive = false) => gameObjectRef.GetComponentInChildren<T>(includeInactive);
		public T[] GetComponentsInChildren<T>(bool includeInactive = false) => gameObjectRef.GetComponentsInChildren<T>(includeInactive);
		public T GetComponentInParent<T>() => gameObjectRef.GetComponentInParent<T>();
		public void SendMessage(string method, object arg = null, SendMessageOptions opts = SendMessageOptions.RequireReceiver) => gameObjectRef.SendMessage(method, arg);
		public void BroadcastMessage(string method, object arg = null, SendMessageOptions opts = SendMessageOptions.RequireReceiver) => gameObjectRef.BroadcastMessage(method, arg);
	}

	public class Transform : Component, IEnumerable
	{
		internal Transform parentRef;
		internal readonly List<Transform> children = new List<Transform>();
		Vector3 localPos, localScl = Vector3.one;
		Quaternion localRot = Quaternion.identity;

		public Transform parent { get => parentRef; set => SetParent(value, true); }
		public Transform root => parentRef == null ? this : parentRef.root;
		public int childCount => children.Count;
		public Transform GetChild(int i) => children[i];
		public IEnumerator GetEnumerator() => children.ToList().GetEnumerator();
		public int GetSiblingIndex() => parentRef == null ? 0 : parentRef.children.IndexOf(this);
		public void SetSiblingIndex(int i) { if (parentRef == null) return; parentRef.children.Remove(this); parentRef.children.Insert(Math.Clamp(i, 0, parentRef.children.Count), this); }
		public void SetAsLastSibling() => SetSiblingIndex(int.MaxValue);
		public void SetAsFirstSibling() => SetSiblingIndex(0);
		public bool IsChildOf(Transform t) => this == t || (parentRef != null && parentRef.IsChildOf(t));
		public Transform Find(string n)
		{
			Transform cur = this;
			foreach (var part in n.Split('/'))
			{
				cur = cur.children.FirstOrDefault(c => c.name == part);
				if (cur == null) return null;
			}
			return cur;
		}
		public void DetachChildren() { foreach (var c in children.ToList()) c.SetParent(null); }

		public void SetParent(Transform p) => SetParent(p, true);
		public void SetParent(Transform p, bool worldPositionStays)
		{
			if (p == parentRef) return;
			Vector3 wp = position; Quaternion wr = rotation; Vector3 ws = lossyScale;
			bool was = gameObject.isLive;
			parentRef?.children.Remove(this);
			parentRef = p;
			p?.children.Add(this);
			if (worldPositionStays)
			{
				position = wp; rotation = wr;
				Vector3 ps = p == null ? Vector3.one : p.lossyScale;
				localScl = new Vector3(ps.x != 0 ? ws.x / ps.x : ws.x, ps.y != 0 ? ws.y / ps.y : ws.y, ps.z != 0 ? ws.z / ps.z : ws.z);
			}
			if (was != gameObject.isLive) Host.ActiveChanged(gameObject, !was);
		}

		public Vector3 localPosition { get => localPos; set => localPos = value; }
		public Quaternion localRotation { get => localRot; set => localRot = value; }
		public Vector3 localScale { get => localScl; set => localScl = value; }
		public Vector3 localEulerAngles { get => localRot.eulerAngles; set => localRot = Quaternion.Euler(value); }
		public Vector3 position
		{
			get => parentRef == null ? localPos : parentRef.TransformPoint(localPos);
			set => localPos = parentRef == null ? value : parentRef.InverseTransformPoint(value);
		}
		public Quaternion rotation
		{
			get => parentRef == null ? localRot : parentRef.rotation * localRot;
			set => localRot = parentRef == null ? value : Quaternion.Inverse(parentRef.rotation) * value;
		}
		public Vector3 eulerAngles { get => rotation.eulerAngles; set => rotation = Quaternion.Euler(value); }
		public Vector3 lossyScale => parentRef == null ? localScl : Vector3.Scale(parentRef.lossyScale, localScl);
		/// <summary>
		/// The up and right setters only set a rotation about the z axis from the x and y
		/// components of the value, unlike Unity, which turns the full 3D rotation toward the given
		/// direction.
		/// </summary>
		public Vector3 up { get => rotation * Vector3.up; set => rotation = Quaternion.Euler(0, 0, Mathf.Atan2(-value.x, value.y) * Mathf.Rad2Deg); }
		public Vector3 right { get => rotation * Vector3.right; set => rotation = Quaternion.Euler(0, 0, Mathf.Atan2(value.y, value.x) * Mathf.Rad2Deg); }
		public Vector3 forward => rotation * Vector3.forward;
		public Matrix4x4 localToWorldMatrix => Matrix4x4.TRS(position, rotation, lossyScale);

		public Vector3 TransformPoint(Vector3 p) { var w = localRot * Vector3.Scale(localScl, p) + localPos; return parentRef == null ? w : parentRef.TransformPoint(w); }
		public Vector3 InverseTransformPoint(Vector3 p)
		{
			if (parentRef != null) p = parentRef.InverseTransformPoint(p);
			Vector3 v = Quaternion.Inverse(localRot) * (p - localPos);
			return new Vector3(localScl.x != 0 ? v.x / localScl.x : 0, localScl.y != 0 ? v.y / localScl.y : 0, localScl.z != 0 ? v.z / localScl.z : 0);
		}
		public Vector3 TransformDirection(Vector3 d) => rotation * d;
		public Vector3 InverseTransformDirection(Vector3 d) => Quaternion.Inverse(rotation) * d;
		public Vector3 TransformVector(Vector3 v) => TransformPoint(v) - TransformPoint(Vector3.zero);
		public Vector3 InverseTransformVector(Vector3 v) => InverseTransformPoint(v) - InverseTransformPoint(Vector3.zero);
		public void Translate(Vector3 d) => position += rotation * d;
		public void Translate(float x, float y, float z) => Translate(new Vector3(x, y, z));
		public void Rotate(float x, float y, float z) => localRot = localRot * Quaternion.Euler(x, y, z);
		public void Rotate(Vector3 e) => Rotate(e.x, e.y, e.z);
		public void Rotate(Vector3 axis, float angle) => localRot = localRot * Quaternion.AngleAxis(angle, axis);
		public void RotateAround(Vector3 point, Vector3 axis, float angle)
		{
			Quaternion q = Quaternion.AngleAxis(angle, axis);
			position = point + q * (position - point);
			rotation = q * rotation;
		}
		public void LookAt(Vector3 target)
		{
			Vector3 d = target - position;
			// Only a z-axis rotation is set here, from the x and y offset to the target, so the x
			// axis points at the target; Unity instead turns the forward (z) axis toward the
			// target in 3D.
			rotation = Quaternion.Euler(0, 0, Mathf.Atan2(d.y, d.x) * Mathf.Rad2Deg);
		}
		public void LookAt(Transform t) => LookAt(t.position);
		/// <summary>
		/// The worldUp argument is ignored in this stub, unlike Unity, which uses it to orient the
		/// up axis after facing the target.
		/// </summary>
		public void LookAt(Transform t, Vector3 worldUp) => LookAt(t.position);
		public void SetPositionAndRotation(Vector3 p, Quaternion r) { position = p; rotation = r; }

		internal IEnumerable<Transform> AllDescendants(bool includeInactive)
		{
			yield return this;
			foreach (var c in children.ToList())
				if (includeInactive || c.gameObject.activeSelf)
					foreach (var d in c.AllDescendants(includeInactive)) yield return d;
		}
		internal T[] GetComponentsInChildren<T>(bool includeInactive) =>
			(!includeInactive && !gameObject.activeInHierarchy) ? new T[0] : AllDescendants(includeInactive).SelectMany(t => t.gameObject.components.OfType<T>()).ToArray();
		internal T GetComponentInChildren<T>(bool includeInactive) => GetComponentsInChildren<T>(includeInactive).FirstOrDefault();
		internal T GetComponentInParent<T>()
		{
			for (var t = this; t != null; t = t.parentRef)
			{
				var c = t.gameObject.GetComponent<T>();
				if (c != null) return c;
			}
			return default;
		}
	}

	public class Behaviour : Component
	{
		bool enabledFlag = true;
		public bool enabled
		{
			get => enabledFlag;
			set
			{
				if (enabledFlag == value) return;
				enabledFlag = value;
				if (this is MonoBehaviour mb && gameObject.isLive && mb.awoken) Host.Call(mb, value ? "OnEnable" : "OnDisable");
			}
		}
		public bool isActiveAndEnabled => enabledFlag && gameObject.activeInHierarchy;
	}

	public class Coroutine
	{
		internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
		internal MonoBehaviour owner;
		internal object waitingOn;
		internal bool done;
	}

	public class MonoBehaviour : Behaviour
	{
		internal bool awoken, started;
		internal readonly List<Coroutine> coroutines = new List<Coroutine>();

		public Coroutine StartCoroutine(IEnumerator routine) => Host.StartCoroutine(this, routine);
		public Coroutine StartCoroutine(string method) => StartCoroutine((IEnumerator)GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).Invoke(this, null));
		public void StopCoroutine(Coroutine c) { if (c != null) { c.done = true; coroutines.Remove(c); } }
		public void StopCoroutine(IEnumerator routine)
		{
			foreach (var c in coroutines.ToList()) if (c.stack.Contains(routine)) StopCoroutine(c);
		}
		public void StopAllCoroutines() { foreach (var c in coroutines.ToList()) StopCoroutine(c); }
		public void Invoke(string method, float delay) => StartCoroutine(Host.Delayed(this, method, delay));
		/// <summary>
		/// An empty body in this stub, unlike Unity, where CancelInvoke stops pending Invoke calls,
		/// so a delayed call started by Invoke here still runs.
		/// </summary>
		public void CancelInvoke() { }
		public static void print(object o) => Debug.Log(o);
	}
}
