// Stand-in for the Unity engine's 2D physics: circle and box colliders, overlap and point-pick
// queries, rigid bodies moved by forces and slowed by drag, and trigger-enter messages.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	/// <summary>
	/// Tests points and boxes against circle and box colliders, moves rigid bodies by velocity and
	/// drag, and sends OnTriggerEnter2D when a body's collider first overlaps a trigger.
	/// </summary>
	public class Collider2D : Behaviour
	{
		public Vector2 offset;
		public bool isTrigger;

		internal Vector2 Scale
		{
			get
			{
				float sx = 1, sy = 1;
				for (Transform t = transform; t != null; t = t.parent) { sx *= t.localScale.x; sy *= t.localScale.y; }
				return new Vector2(Math.Abs(sx), Math.Abs(sy));
			}
		}
		internal Vector2 Center
		{
			get { Vector2 s = Scale; return (Vector2)(transform.position + transform.rotation * new Vector3(offset.x * s.x, offset.y * s.y, 0)); }
		}
		internal virtual Vector2 HalfExtents { get { return Vector2.zero; } }
		internal virtual bool Contains(Vector2 p) { return false; }
		internal virtual float DistanceTo(Vector2 p) { return Vector2.Distance(p, Center); }

		public Bounds bounds
		{
			get { Vector2 h = HalfExtents; return new Bounds(Center, new Vector3(h.x * 2, h.y * 2, 0)); }
		}
		internal bool Live { get { return !destroyed && enabled && gameObject.activeInHierarchy; } }
	}

	public class CircleCollider2D : Collider2D
	{
		public float radius = 0.5f;
		internal float WorldRadius { get { Vector2 s = Scale; return radius * Math.Max(s.x, s.y); } }
		internal override Vector2 HalfExtents { get { return new Vector2(WorldRadius, WorldRadius); } }
		internal override bool Contains(Vector2 p) { return Vector2.Distance(p, Center) <= WorldRadius; }
		internal override float DistanceTo(Vector2 p) { return Math.Max(0, Vector2.Distance(p, Center) - WorldRadius); }
	}

	public class BoxCollider2D : Collider2D
	{
		public Vector2 size = Vector2.one;
		Vector2 Half { get { Vector2 s = Scale; return new Vector2(size.x * s.x / 2, size.y * s.y / 2); } }
		Vector2 ToLocal(Vector2 p) { return Quaternion.Inverse(transform.rotation) * (Vector3)(p - Center); }
		internal override Vector2 HalfExtents
		{
			get
			{
				Vector2 h = Half;
				Vector3 a = transform.rotation * new Vector3(h.x, h.y, 0), b = transform.rotation * new Vector3(h.x, -h.y, 0);
				return new Vector2(Math.Max(Math.Abs(a.x), Math.Abs(b.x)), Math.Max(Math.Abs(a.y), Math.Abs(b.y)));
			}
		}
		internal override bool Contains(Vector2 p)
		{
			Vector2 l = ToLocal(p), h = Half;
			return Math.Abs(l.x) <= h.x + 1e-5f && Math.Abs(l.y) <= h.y + 1e-5f;
		}
		internal override float DistanceTo(Vector2 p)
		{
			Vector2 l = ToLocal(p), h = Half;
			float dx = Math.Max(0, Math.Abs(l.x) - h.x), dy = Math.Max(0, Math.Abs(l.y) - h.y);
			return (float)Math.Sqrt(dx * dx + dy * dy);
		}
	}

	/// <summary>
	/// No gravity, mass or collision response here: bodies move only by their velocity and solid
	/// colliders never stop them, unlike Unity.
	/// </summary>
	public class Rigidbody2D : Component
	{
		public Vector2 velocity;
		public float drag;

		/// <summary>A force over one fixed step, as the engine's default force mode.</summary>
		public void AddForce(Vector2 force) { velocity += force * Time.fixedDeltaTime; }
	}

	public struct RaycastHit2D
	{
		public Collider2D collider { get; internal set; }
		public Vector2 point { get; internal set; }
		public Transform transform { get { return collider ? collider.transform : null; } }
		public static implicit operator bool(RaycastHit2D hit) { return hit.collider != null; }
	}

	public static class Physics2D
	{
		static readonly HashSet<(Collider2D, Collider2D)> touching = new HashSet<(Collider2D, Collider2D)>();

		internal static void Reset() { touching.Clear(); }

		static IEnumerable<Collider2D> All()
		{
			return Engine.SceneObjects.Where(o => o.activeInHierarchy).SelectMany(o => o.GetComponents<Collider2D>()).Where(c => c.Live);
		}

		public static Collider2D[] OverlapCircleAll(Vector2 point, float radius)
		{
			return All().Where(c => c.DistanceTo(point) <= radius).ToArray();
		}

		public static Collider2D[] OverlapAreaAll(Vector2 pointA, Vector2 pointB)
		{
			Vector2 min = new Vector2(Math.Min(pointA.x, pointB.x), Math.Min(pointA.y, pointB.y));
			Vector2 max = new Vector2(Math.Max(pointA.x, pointB.x), Math.Max(pointA.y, pointB.y));
			return All().Where(c =>
			{
				Vector2 center = c.Center;
				var nearest = new Vector2(Mathf.Clamp(center.x, min.x, max.x), Mathf.Clamp(center.y, min.y, max.y));
				return c.Contains(nearest) || (center.x >= min.x && center.x <= max.x && center.y >= min.y && center.y <= max.y);
			}).ToArray();
		}

		/// <summary>The game always casts with a zero direction: a pick of the colliders under a point.</summary>
		public static RaycastHit2D[] RaycastAll(Vector2 origin, Vector2 direction)
		{
			// The direction is ignored, unlike Unity, which casts along it and orders hits by
			// distance.
			return All().Where(c => c.Contains(origin)).Select(c => new RaycastHit2D { collider = c, point = origin }).ToArray();
		}
		/// <summary>The hit placed last: it lies on top of the ones placed before it, such as the floor.</summary>
		public static RaycastHit2D Raycast(Vector2 origin, Vector2 direction)
		{
			return RaycastAll(origin, direction).LastOrDefault();
		}

		static bool Overlap(Collider2D a, Collider2D b)
		{
			if (a is CircleCollider2D ca) return b.DistanceTo(a.Center) <= ca.WorldRadius;
			if (b is CircleCollider2D cb) return a.DistanceTo(b.Center) <= cb.WorldRadius;
			Vector2 da = a.HalfExtents, db = b.HalfExtents, d = a.Center - b.Center;
			return Math.Abs(d.x) <= da.x + db.x && Math.Abs(d.y) <= da.y + db.y;
		}

		internal static void Simulate(float dt)
		{
			var bodies = Engine.SceneObjects.Where(o => o.activeInHierarchy).Select(o => o.GetComponent<Rigidbody2D>()).Where(b => b).ToList();
			foreach (var body in bodies)
			{
				body.transform.position += (Vector3)(body.velocity * dt);
				body.velocity = body.velocity * (1f / (1f + body.drag * dt));
			}
			var colliders = All().ToList();
			var triggers = colliders.Where(c => c.isTrigger).ToList();
			var now = new HashSet<(Collider2D, Collider2D)>();
			foreach (var body in bodies)
				foreach (var own in body.GetComponentsInChildren<Collider2D>().Where(c => c.Live))
					foreach (var trigger in triggers)
					{
						if (trigger == own || trigger.GetComponentInParent<Rigidbody2D>() == body || !Overlap(own, trigger)) continue;
						var pair = (own, trigger);
						now.Add(pair);
						if (touching.Contains(pair)) continue;
						// Disabled scripts get no trigger message, and no stay or exit message is
						// ever sent, unlike Unity, which also messages disabled scripts and sends
						// both.
						foreach (var mb in trigger.GetComponents<MonoBehaviour>()) if (!mb.destroyed && mb.enabled) Engine.Call(mb, "OnTriggerEnter2D", own);
						foreach (var mb in own.GetComponents<MonoBehaviour>()) if (!mb.destroyed && mb.enabled) Engine.Call(mb, "OnTriggerEnter2D", trigger);
					}
			touching.Clear();
			touching.UnionWith(now);
		}
	}
}
