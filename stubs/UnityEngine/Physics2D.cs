// Stand-in for the Unity engine's 2D physics, and nothing more: a Rigidbody2D moves by its velocity and
// gravity each fixed step; overlaps of circle and box colliders send OnTriggerEnter2D/Exit2D (and
// OnCollisionEnter2D/Exit2D where neither is a trigger, after which a moving circle is pushed out of a
// body-less solid and stops heading into it, so a ball can stand on a floor); ray, circle casts and
// overlaps test the same shapes.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	public enum RigidbodyType2D { Dynamic, Kinematic, Static }
	public enum ForceMode2D { Force, Impulse }
	public enum RigidbodyInterpolation2D { None, Interpolate, Extrapolate }
	public enum CollisionDetectionMode2D { Discrete, Continuous }
	/// <summary>
	/// Only a distance here: Unity's ColliderDistance2D also carries pointA, pointB, normal and
	/// isValid.
	/// </summary>
	public struct ColliderDistance2D { public float distance; public bool isOverlapped => distance < 0; }

	public class Rigidbody2D : Component
	{
		public Vector2 velocity;
		public float angularVelocity;
		public float gravityScale = 1;
		public float drag;
		public float mass = 1;
		public bool simulated = true;
		public RigidbodyType2D bodyType;
		public RigidbodyInterpolation2D interpolation;
		public CollisionDetectionMode2D collisionDetectionMode;
		public bool isKinematic { get => bodyType == RigidbodyType2D.Kinematic; set => bodyType = value ? RigidbodyType2D.Kinematic : RigidbodyType2D.Dynamic; }
		Vector2? moveTo;
		public Vector2 position { get => transform.position; set => transform.position = new Vector3(value.x, value.y, transform.position.z); }
		public float rotation { get => transform.eulerAngles.z; set => transform.rotation = Quaternion.Euler(0, 0, value); }
		public void MovePosition(Vector2 p) => moveTo = p;
		public void AddForce(Vector2 f, ForceMode2D mode = ForceMode2D.Force) => velocity += mode == ForceMode2D.Impulse ? f / mass : f / mass * Time.fixedDeltaTime;
		/// <summary>
		/// Sleep and WakeUp do nothing in this stub and a body never sleeps, whereas Unity lets a
		/// resting body sleep and these calls set that state.
		/// </summary>
		public void Sleep() { }
		public void WakeUp() { }
		internal void Step(float dt)
		{
			if (!simulated || !gameObject.activeInHierarchy) return;
			if (moveTo.HasValue) { position = moveTo.Value; moveTo = null; return; }
			if (bodyType == RigidbodyType2D.Static) return;
			if (bodyType == RigidbodyType2D.Dynamic)
			{
				velocity += Physics2D.gravity * gravityScale * dt;
				if (drag > 0) velocity *= 1f / (1f + dt * drag);
			}
			transform.position += (Vector3)(velocity * dt);
			if (angularVelocity != 0) transform.Rotate(0, 0, angularVelocity * dt);
		}
	}

	public abstract class Collider2D : Behaviour
	{
		public bool isTrigger;
		public Vector2 offset;
		public Rigidbody2D attachedRigidbody => GetComponentInParent<Rigidbody2D>();
		public abstract Bounds bounds { get; }
		internal Vector2 center => transform.TransformPoint(offset);
		public bool OverlapPoint(Vector2 p) => Physics2D.Distance(this, p, 0) <= 0;
		public float bounciness;
		// the gap between the two shapes (negative where they overlap)
		public ColliderDistance2D Distance(Collider2D other) =>
			new ColliderDistance2D { distance = Physics2D.Distance(this, other.center, other is CircleCollider2D c ? c.worldRadius : 0) };
	}

	public class CircleCollider2D : Collider2D
	{
		public float radius = 0.5f;
		internal float worldRadius { get { var s = transform.lossyScale; return radius * Math.Max(Math.Abs(s.x), Math.Abs(s.y)); } }
		public override Bounds bounds => new Bounds(center, new Vector3(worldRadius * 2, worldRadius * 2, 0));
	}

	public class BoxCollider2D : Collider2D
	{
		public Vector2 size = Vector2.one;
		internal Vector2 half { get { var s = transform.lossyScale; return new Vector2(Math.Abs(size.x * s.x) / 2, Math.Abs(size.y * s.y) / 2); } }
		public override Bounds bounds
		{
			get
			{
				var b = new Bounds(center, Vector3.zero);
				foreach (var c in Physics2D.Corners(this)) b.Encapsulate(c);
				return b;
			}
		}
	}

	/// <summary>Taken as the box around it.</summary>
	public class CapsuleCollider2D : BoxCollider2D { }

	public struct ContactPoint2D
	{
		public Vector2 point, normal;
		public Collider2D collider, otherCollider;
	}

	public class Collision2D
	{
		public Collider2D collider, otherCollider;
		public Rigidbody2D rigidbody;
		public ContactPoint2D[] contacts;
		public GameObject gameObject => collider.gameObject;
		public Transform transform => collider.transform;
		public bool enabled = true;
		public Vector2 relativeVelocity;
		public int GetContacts(ContactPoint2D[] into) { int n = Math.Min(into.Length, contacts.Length); Array.Copy(contacts, into, n); return n; }
	}

	public struct RaycastHit2D
	{
		public Collider2D collider;
		public Vector2 point, normal, centroid;
		public float distance, fraction;
		public Transform transform => collider?.transform;
		public Rigidbody2D rigidbody => collider?.attachedRigidbody;
		public T GetComponent<T>() => collider != null ? collider.GetComponent<T>() : default;
		public static implicit operator bool(RaycastHit2D h) => h.collider != null;
	}

	public static class Physics2D
	{
		public static Vector2 gravity = new Vector2(0, -9.81f);
		public const int DefaultRaycastLayers = -5;
		public const int AllLayers = -1;
		static readonly HashSet<(Collider2D, Collider2D)> touching = new HashSet<(Collider2D, Collider2D)>();

		static IEnumerable<Collider2D> Live(int mask) =>
			Host.SceneObjects().Where(g => g.activeInHierarchy && (mask & (1 << g.layer)) != 0).SelectMany(g => g.components.OfType<Collider2D>()).Where(c => c.enabled);

		internal static IEnumerable<Vector2> Corners(BoxCollider2D b)
		{
			var h = b.half;
			var t = b.transform;
			var q = t.rotation;
			var c = b.center;
			foreach (var (sx, sy) in new[] { (-1, -1), (1, -1), (1, 1), (-1, 1) })
				yield return c + (Vector2)(q * new Vector3(h.x * sx, h.y * sy, 0));
		}

		/// <summary>Distance from a circle (point p, radius r) to a collider's surface; negative or 0 when they overlap.</summary>
		internal static float Distance(Collider2D c, Vector2 p, float r)
		{
			if (c is CircleCollider2D cc) return (p - cc.center).magnitude - cc.worldRadius - r;
			var b = (BoxCollider2D)c;
			Vector2 local = Quaternion.Inverse(b.transform.rotation) * (Vector3)(p - b.center);
			var h = b.half;
			var d = new Vector2(Math.Abs(local.x) - h.x, Math.Abs(local.y) - h.y);
			float outside = new Vector2(Math.Max(d.x, 0), Math.Max(d.y, 0)).magnitude;
			return outside + Math.Min(Math.Max(d.x, d.y), 0) - r;
		}

		static Vector2 Normal(Collider2D c, Vector2 p)
		{
			if (c is CircleCollider2D cc) return (p - cc.center).normalized;
			var b = (BoxCollider2D)c;
			Vector2 local = Quaternion.Inverse(b.transform.rotation) * (Vector3)(p - b.center);
			var h = b.half;
			Vector2 n = Math.Abs(local.x) - h.x > Math.Abs(local.y) - h.y ? new Vector2(Math.Sign(local.x), 0) : new Vector2(0, Math.Sign(local.y));
			return b.transform.rotation * (Vector3)n;
		}

		static bool Overlap(Collider2D a, Collider2D b)
		{
			if (a is CircleCollider2D ca) return Distance(b, ca.center, ca.worldRadius) <= 0;
			if (b is CircleCollider2D cb) return Distance(a, cb.center, cb.worldRadius) <= 0;
			// two boxes: separating axes
			var pa = Corners((BoxCollider2D)a).ToArray();
			var pb = Corners((BoxCollider2D)b).ToArray();
			foreach (var poly in new[] { pa, pb })
				for (int i = 0; i < 2; i++)
				{
					Vector2 axis = (poly[i + 1] - poly[i]).normalized;
					float amin = pa.Min(v => Vector2.Dot(v, axis)), amax = pa.Max(v => Vector2.Dot(v, axis));
					float bmin = pb.Min(v => Vector2.Dot(v, axis)), bmax = pb.Max(v => Vector2.Dot(v, axis));
					if (amax < bmin || bmax < amin) return false;
				}
			return true;
		}

		internal static void Step(float dt)
		{
			foreach (var body in Host.SceneObjects().Where(g => g.activeInHierarchy).SelectMany(g => g.components.OfType<Rigidbody2D>()).ToList())
				body.Step(dt);
			var cols = Live(AllLayers).ToList();
			var now = new HashSet<(Collider2D, Collider2D)>();
			for (int i = 0; i < cols.Count; i++)
				for (int j = i + 1; j < cols.Count; j++)
				{
					Collider2D a = cols[i], b = cols[j];
					var ra = a.attachedRigidbody;
					var rb = b.attachedRigidbody;
					// a body that is not simulated is out of the physics world
					if (ra == null && rb == null || ra != null && ra == rb || ra?.simulated == false || rb?.simulated == false) continue;
					if (Overlap(a, b)) now.Add((a, b));
				}
			foreach (var p in touching.Where(p => !now.Contains(p)).ToList()) { touching.Remove(p); Notify(p, false); }
			foreach (var p in now.Where(p => !touching.Contains(p)).ToList()) { touching.Add(p); Notify(p, true); }
			// Only a circle on a dynamic body is pushed out of a solid that has no body; two
			// colliders that both have bodies, or a box on a dynamic body, keep overlapping and
			// only get the messages, unlike Unity, which resolves every solid contact of a dynamic
			// body.
			foreach (var (a, b) in now.Where(p => !p.Item1.isTrigger && !p.Item2.isTrigger))
			{
				Separate(a, b);
				Separate(b, a);
			}
		}

		// a dynamic body's circle overlapping a solid without a body: out along the solid's normal, bouncing as the
		// bouncier of the two
		static void Separate(Collider2D mover, Collider2D solid)
		{
			var body = mover.attachedRigidbody;
			if (!(mover is CircleCollider2D c) || body == null || body.bodyType != RigidbodyType2D.Dynamic || solid.attachedRigidbody != null || mover.destroyed || solid.destroyed) return;
			float d = Distance(solid, c.center, c.worldRadius);
			if (d >= 0) return;
			Vector2 n = Normal(solid, c.center);
			body.position += n * -d;
			float into = Vector2.Dot(body.velocity, n);
			if (into < 0) body.velocity -= n * into * (1 + Math.Max(mover.bounciness, solid.bounciness));
		}

		static void Notify((Collider2D a, Collider2D b) p, bool enter)
		{
			if (p.a.destroyed || p.b.destroyed) return;
			if (p.a.isTrigger || p.b.isTrigger)
			{
				string m = enter ? "OnTriggerEnter2D" : "OnTriggerExit2D";
				Host.Send(p.a.gameObject, m, p.b);
				if (!p.b.destroyed && !p.a.destroyed) Host.Send(p.b.gameObject, m, p.a);
			}
			else
			{
				string m = enter ? "OnCollisionEnter2D" : "OnCollisionExit2D";
				Host.Send(p.a.gameObject, m, Contact(p.a, p.b));
				if (!p.b.destroyed && !p.a.destroyed) Host.Send(p.b.gameObject, m, Contact(p.b, p.a));
			}
		}

		static Collision2D Contact(Collider2D self, Collider2D other)
		{
			Vector2 c = self.center;
			// The contact point is the receiving collider's center, not a point where the surfaces
			// touch as Unity reports it, and relativeVelocity is left at zero.
			var pt = new ContactPoint2D { point = c, normal = Normal(other, c), collider = other, otherCollider = self };
			return new Collision2D { collider = other, otherCollider = self, rigidbody = other.attachedRigidbody, contacts = new[] { pt } };
		}

		internal static void Forget(GameObject g) => touching.RemoveWhere(p => p.Item1.gameObject == g || p.Item2.gameObject == g);

		public static Collider2D OverlapCircle(Vector2 p, float r, int mask = DefaultRaycastLayers) => Live(mask).FirstOrDefault(c => Distance(c, p, r) <= 0);
		public static Collider2D[] OverlapCircleAll(Vector2 p, float r, int mask = DefaultRaycastLayers) => Live(mask).Where(c => Distance(c, p, r) <= 0).ToArray();
		public static int OverlapCircleNonAlloc(Vector2 p, float r, Collider2D[] results, int mask = DefaultRaycastLayers)
		{
			int n = 0;
			foreach (var c in Live(mask)) if (n < results.Length && Distance(c, p, r) <= 0) results[n++] = c;
			return n;
		}
		public static Collider2D OverlapPoint(Vector2 p, int mask = DefaultRaycastLayers) => OverlapCircle(p, 0, mask);

		/// <summary>Sweeps a circle along a direction in small steps; hits are sorted by distance.</summary>
		public static int CircleCastNonAlloc(Vector2 origin, float r, Vector2 dir, RaycastHit2D[] results, float distance = float.PositiveInfinity, int mask = DefaultRaycastLayers)
		{
			var hits = CircleCastAll(origin, r, dir, distance, mask);
			int n = Math.Min(hits.Length, results.Length);
			Array.Copy(hits, results, n);
			return n;
		}
		public static RaycastHit2D CircleCast(Vector2 origin, float r, Vector2 dir, float distance = float.PositiveInfinity, int mask = DefaultRaycastLayers) =>
			CircleCastAll(origin, r, dir, distance, mask).FirstOrDefault();
		public static RaycastHit2D Raycast(Vector2 origin, Vector2 dir, float distance = float.PositiveInfinity, int mask = DefaultRaycastLayers) =>
			CircleCastAll(origin, 0, dir, distance, mask).FirstOrDefault();
		public static RaycastHit2D[] CircleCastAll(Vector2 origin, float r, Vector2 dir, float distance = float.PositiveInfinity, int mask = DefaultRaycastLayers)
		{
			dir = dir.normalized;
			// The cast stops at 1000 units and at 200 march steps, so a far or grazing shape can
			// be missed, unlike Unity, which casts without limit; with no distance given, fraction
			// is measured against 1000.
			if (float.IsInfinity(distance)) distance = 1000;
			var hits = new List<RaycastHit2D>();
			foreach (var c in Live(mask))
			{
				// march along the ray by the distance to the surface
				float t = 0;
				for (int i = 0; i < 200 && t <= distance; i++)
				{
					Vector2 p = origin + dir * t;
					float d = Distance(c, p, r);
					if (d <= 1e-3f)
					{
						hits.Add(new RaycastHit2D { collider = c, centroid = p, point = p - Normal(c, p) * r, normal = Normal(c, p), distance = t, fraction = t / distance });
						break;
					}
					t += Math.Max(d, 1e-3f);
				}
			}
			return hits.OrderBy(h => h.distance).ToArray();
		}
	}
}
