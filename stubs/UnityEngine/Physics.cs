// Stand-in for Unity's physics: Rigidbody motion, colliders as world boxes, trigger and collision messages, raycasts.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public enum ForceMode
	{
		Force = 0,
		Impulse = 1,
		VelocityChange = 2,
		Acceleration = 5
	}

	[Flags]
	public enum RigidbodyConstraints
	{
		None = 0,
		FreezePositionX = 2,
		FreezePositionY = 4,
		FreezePositionZ = 8,
		FreezeRotationX = 16,
		FreezeRotationY = 32,
		FreezeRotationZ = 64,
		FreezePosition = 14,
		FreezeRotation = 112,
		FreezeAll = 126
	}

	[Flags]
	public enum CollisionFlags
	{
		None = 0,
		Sides = 1,
		Above = 2,
		Below = 4
	}

	public static class Physics
	{
		public const int IgnoreRaycastLayer = 4;
		public const int DefaultRaycastLayers = -5;
		public const int AllLayers = -1;
		public static Vector3 gravity = new Vector3(0f, -9.81f, 0f);
		const float StepHeight = 0.15f;
		const float Friction = 0.6f;

		static readonly HashSet<(Collider, Collider)> ignoredPairs = new HashSet<(Collider, Collider)>();
		static readonly int[] ignoredLayers = new int[32];
		static Dictionary<(Collider, Collider), bool> contacts = new Dictionary<(Collider, Collider), bool>();

		public static void IgnoreCollision(Collider collider1, Collider collider2)
		{
			IgnoreCollision(collider1, collider2, true);
		}

		public static void IgnoreCollision(Collider collider1, Collider collider2, bool ignore)
		{
			if (ignore)
				ignoredPairs.Add(Key(collider1, collider2));
			else
				ignoredPairs.Remove(Key(collider1, collider2));
		}

		public static void IgnoreLayerCollision(int layer1, int layer2)
		{
			IgnoreLayerCollision(layer1, layer2, true);
		}

		public static void IgnoreLayerCollision(int layer1, int layer2, bool ignore)
		{
			if (ignore)
			{
				ignoredLayers[layer1] |= 1 << layer2;
				ignoredLayers[layer2] |= 1 << layer1;
			}
			else
			{
				ignoredLayers[layer1] &= ~(1 << layer2);
				ignoredLayers[layer2] &= ~(1 << layer1);
			}
		}

		public static bool GetIgnoreLayerCollision(int layer1, int layer2)
		{
			return (ignoredLayers[layer1] & (1 << layer2)) != 0;
		}

		static (Collider, Collider) Key(Collider a, Collider b)
		{
			return a.GetInstanceID() < b.GetInstanceID() ? (a, b) : (b, a);
		}

		static bool Ignored(Collider a, Collider b)
		{
			return GetIgnoreLayerCollision(a.gameObject.layer, b.gameObject.layer) || ignoredPairs.Contains(Key(a, b));
		}

		static bool SameBody(Collider a, Collider b)
		{
			Rigidbody ra = a.attachedRigidbody, rb = b.attachedRigidbody;
			return a.gameObject == b.gameObject || (ra != null && ra == rb);
		}

		internal static List<Collider> LiveColliders()
		{
			List<Collider> found = new List<Collider>();
			foreach (GameObject g in Engine.objects)
				if (!g.destroyed && g.activeInHierarchy)
					foreach (Component c in g.components)
						if (c is Collider && ((Collider)c).enabled)
							found.Add((Collider)c);
			return found;
		}

		internal static Vector3 Depenetrate(Transform body, Collider self, List<Collider> others, bool solidOnly, Vector3 motion)
		{
			Vector3 moved = Vector3.zero;
			foreach (Collider own in body.GetComponentsInChildren<Collider>())
			{
				if (own.isTrigger || !own.enabled || (self != null && own != self))
					continue;
				foreach (Collider other in others)
				{
					if (other.isTrigger || SameBody(own, other) || Ignored(own, other))
						continue;
					Rigidbody r = other.attachedRigidbody;
					bool moving = solidOnly && r != null && !r.isKinematic;
					if (moving && (own is SphereCollider || other is SphereCollider))
						continue;
					float share = moving ? r.mass / (r.mass + body.GetComponent<Rigidbody>().mass) : 1f;
					Bounds a = own.bounds, b = other.bounds;
					Vector3 back = a.center - motion - moved;
					int axis = -1, entry = -1;
					float depth = float.MaxValue, entryDepth = float.MaxValue;
					for (int i = 0; i < 3; i++)
					{
						float overlap = Mathf.Min(a.max[i], b.max[i]) - Mathf.Max(a.min[i], b.min[i]);
						if (overlap <= 0f)
						{
							axis = -1;
							break;
						}
						if (overlap < depth)
						{
							depth = overlap;
							axis = i;
						}
						bool entered = Mathf.Min(back[i] + a.extents[i], b.max[i]) - Mathf.Max(back[i] - a.extents[i], b.min[i]) <= 1E-04f;
						if (entered && (entry != 1 && (i == 1 || overlap < entryDepth)))
						{
							entryDepth = overlap;
							entry = i;
						}
					}
					if (axis < 0)
						continue;
					if (entry >= 0)
					{
						axis = entry;
						depth = entryDepth;
					}
					if (b.max.y - a.min.y <= StepHeight && a.center.y > b.max.y)
					{
						axis = 1;
						depth = b.max.y - a.min.y;
					}
					Vector3 push = Vector3.zero;
					push[axis] = a.center[axis] < b.center[axis] ? -depth : depth;
					body.position += push * share;
					moved += push * share;
					if (share < 1f)
						r.transform.position -= push * (1f - share);
				}
			}
			return moved;
		}

		internal static void Simulate(float dt)
		{
			List<Collider> colliders = LiveColliders();
			List<Rigidbody> bodies = new List<Rigidbody>();
			foreach (GameObject g in Engine.objects)
				if (!g.destroyed && g.activeInHierarchy)
					foreach (Component c in g.components)
						if (c is Rigidbody)
							bodies.Add((Rigidbody)c);
			foreach (Rigidbody r in bodies)
				r.Integrate(dt);
			foreach (Rigidbody r in bodies)
			{
				if (r.isKinematic || r.sleeping)
					continue;
				Vector3 moved = Depenetrate(r.transform, null, colliders, true, r.lastVelocity * dt);
				float speed = new Vector2(r.velocity.x, r.velocity.z).magnitude;
				if (moved.y > 0f && speed > 0f && r.freezeRotation)
				{
					float keep = Mathf.Max(0f, 1f - Friction * -gravity.y * dt / speed);
					r.velocity = new Vector3(r.velocity.x * keep, r.velocity.y, r.velocity.z * keep);
				}
				for (int i = 0; i < 3; i++)
					if (moved[i] * r.velocity[i] < 0f)
					{
						Vector3 v = r.velocity;
						v[i] = 0f;
						r.velocity = v;
					}
			}
			Dictionary<(Collider, Collider), bool> now = new Dictionary<(Collider, Collider), bool>();
			Bounds[] bounds = new Bounds[colliders.Count];
			bool[] bodied = new bool[colliders.Count];
			for (int i = 0; i < colliders.Count; i++)
			{
				bounds[i] = colliders[i].bounds;
				bounds[i].Expand(0.002f);
				// Here any rigidbody, kinematic or not, or a CharacterController lets a touching
				// pair send OnCollision messages. Unity sends collision messages only when one
				// side has a non-kinematic rigidbody.
				bodied[i] = colliders[i].attachedRigidbody != null || colliders[i] is CharacterController;
			}
			for (int i = 0; i < colliders.Count; i++)
				for (int j = i + 1; j < colliders.Count; j++)
				{
					Collider a = colliders[i], b = colliders[j];
					if ((bodied[i] || bodied[j]) && bounds[i].Intersects(bounds[j]) && !SameBody(a, b) && !Ignored(a, b))
						now[Key(a, b)] = a.isTrigger || b.isTrigger;
				}
			Dictionary<(Collider, Collider), bool> before = contacts;
			contacts = now;
			foreach (KeyValuePair<(Collider, Collider), bool> pair in now)
			{
				bool wasTrigger;
				bool had = before.TryGetValue(pair.Key, out wasTrigger);
				if (had && wasTrigger != pair.Value)
					Notify(pair.Key, wasTrigger, "Exit");
				Notify(pair.Key, pair.Value, had && wasTrigger == pair.Value ? "Stay" : "Enter");
			}
			foreach (KeyValuePair<(Collider, Collider), bool> pair in before)
				if (!now.ContainsKey(pair.Key))
					Notify(pair.Key, pair.Value, "Exit");
		}

		static void Notify((Collider, Collider) pair, bool trigger, string phase)
		{
			Send(pair.Item1, pair.Item2, trigger, phase);
			Send(pair.Item2, pair.Item1, trigger, phase);
		}

		static void Send(Collider self, Collider other, bool trigger, string phase)
		{
			if (self.destroyed || self.gameObject == null)
				return;
			object arg = trigger ? (object)other : new Collision(other, VelocityOf(other) - VelocityOf(self));
			GameObject target = self.gameObject;
			target.SendMessage((trigger ? "OnTrigger" : "OnCollision") + phase, arg, SendMessageOptions.DontRequireReceiver);
			Rigidbody r = self.attachedRigidbody;
			if (r != null && r.gameObject != target && !self.destroyed)
				r.gameObject.SendMessage((trigger ? "OnTrigger" : "OnCollision") + phase, arg, SendMessageOptions.DontRequireReceiver);
		}

		static Vector3 VelocityOf(Collider c)
		{
			if (c.destroyed)
				return Vector3.zero;
			Rigidbody r = c.attachedRigidbody;
			return r != null ? r.lastVelocity : c is CharacterController ? ((CharacterController)c).velocity : Vector3.zero;
		}

		public static bool Raycast(Vector3 origin, Vector3 direction, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers)
		{
			RaycastHit hit;
			return Raycast(new Ray(origin, direction), out hit, maxDistance, layerMask);
		}

		public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers)
		{
			return Raycast(new Ray(origin, direction), out hitInfo, maxDistance, layerMask);
		}

		public static bool Raycast(Ray ray, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers)
		{
			RaycastHit hit;
			return Raycast(ray, out hit, maxDistance, layerMask);
		}

		public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers)
		{
			hitInfo = new RaycastHit();
			bool found = false;
			foreach (Collider c in LiveColliders())
			{
				RaycastHit hit;
				if ((layerMask & (1 << c.gameObject.layer)) != 0 && c.Raycast(ray, out hit, maxDistance) && (!found || hit.distance < hitInfo.distance))
				{
					hitInfo = hit;
					found = true;
				}
			}
			return found;
		}
	}

	public class Collision
	{
		readonly Collider other;
		readonly Vector3 velocity;

		internal Collision(Collider other, Vector3 relativeVelocity)
		{
			this.other = other;
			velocity = relativeVelocity;
		}

		public Collider collider { get { return other; } }
		public GameObject gameObject { get { return other.gameObject; } }
		public Transform transform { get { return other.transform; } }
		public Rigidbody rigidbody { get { return other.attachedRigidbody; } }
		public Vector3 relativeVelocity { get { return velocity; } }
	}

	public class Rigidbody : Component
	{
		public Vector3 velocity;
		public Vector3 angularVelocity;
		public float mass = 1f;
		public float drag;
		public float angularDrag = 0.05f;
		public bool useGravity = true;
		public bool isKinematic;
		public RigidbodyConstraints constraints;
		public bool freezeRotation;
		internal bool sleeping;
		internal Vector3 lastVelocity;
		Vector3 acceleration;

		public Vector3 position
		{
			get { return transform.position; }
			set { transform.position = value; }
		}

		public Quaternion rotation
		{
			get { return transform.rotation; }
			set { transform.rotation = value; }
		}

		public void AddForce(Vector3 force)
		{
			AddForce(force, ForceMode.Force);
		}

		public void AddForce(float x, float y, float z)
		{
			AddForce(new Vector3(x, y, z), ForceMode.Force);
		}

		public void AddForce(float x, float y, float z, ForceMode mode)
		{
			AddForce(new Vector3(x, y, z), mode);
		}

		public void AddForce(Vector3 force, ForceMode mode)
		{
			if (isKinematic)
				return;
			sleeping = false;
			switch (mode)
			{
				case ForceMode.Force: acceleration += force / mass; break;
				case ForceMode.Acceleration: acceleration += force; break;
				case ForceMode.Impulse: velocity += force / mass; break;
				default: velocity += force; break;
			}
		}

		public void AddExplosionForce(float explosionForce, Vector3 explosionPosition, float explosionRadius)
		{
			AddExplosionForce(explosionForce, explosionPosition, explosionRadius, 0f, ForceMode.Force);
		}

		public void AddExplosionForce(float explosionForce, Vector3 explosionPosition, float explosionRadius, float upwardsModifier)
		{
			AddExplosionForce(explosionForce, explosionPosition, explosionRadius, upwardsModifier, ForceMode.Force);
		}

		public void AddExplosionForce(float explosionForce, Vector3 explosionPosition, float explosionRadius, float upwardsModifier, ForceMode mode)
		{
			Vector3 direction = transform.position - (explosionPosition - Vector3.up * upwardsModifier);
			float distance = (transform.position - explosionPosition).magnitude;
			if (explosionRadius > 0f && distance > explosionRadius)
				return;
			float falloff = explosionRadius > 0f ? 1f - distance / explosionRadius : 1f;
			AddForce(direction.normalized * explosionForce * falloff, mode);
		}

		/// <summary>
		/// Here a body sleeps only after Sleep() is called. Unity also puts slow bodies to sleep on
		/// its own.
		/// </summary>
		public void Sleep()
		{
			sleeping = true;
			velocity = Vector3.zero;
			angularVelocity = Vector3.zero;
		}

		public void WakeUp()
		{
			sleeping = false;
		}

		public bool IsSleeping()
		{
			return sleeping;
		}

		internal void Integrate(float dt)
		{
			if (isKinematic || sleeping)
			{
				acceleration = Vector3.zero;
				lastVelocity = isKinematic ? Vector3.zero : velocity;
				return;
			}
			Vector3 a = acceleration + (useGravity ? Physics.gravity : Vector3.zero);
			acceleration = Vector3.zero;
			velocity = (velocity + a * dt) * Mathf.Clamp01(1f - drag * dt);
			for (int i = 0; i < 3; i++)
			{
				if ((constraints & (RigidbodyConstraints)(2 << i)) != 0)
				{
					Vector3 v = velocity;
					v[i] = 0f;
					velocity = v;
				}
				if ((constraints & (RigidbodyConstraints)(16 << i)) != 0)
				{
					Vector3 w = angularVelocity;
					w[i] = 0f;
					angularVelocity = w;
				}
			}
			lastVelocity = velocity;
			transform.position += velocity * dt;
			angularVelocity *= Mathf.Clamp01(1f - angularDrag * dt);
			if (angularVelocity.sqrMagnitude > 0f)
				transform.rotation = Quaternion.AngleAxis(angularVelocity.magnitude * dt * Mathf.Rad2Deg, angularVelocity) * transform.rotation;
		}
	}

	public class Collider : Component
	{
		public bool enabled = true;
		public bool isTrigger;

		public Rigidbody attachedRigidbody
		{
			get
			{
				for (Transform t = transform; t != null; t = t.parent)
				{
					Rigidbody r = t.GetComponent<Rigidbody>();
					if (r != null)
						return r;
				}
				return null;
			}
		}

		/// <summary>
		/// Every collider is handled as the world axis-aligned box from bounds for contacts, pushes
		/// and raycasts, so spheres and capsules act as boxes. Unity tests the real sphere, capsule
		/// or mesh shape.
		/// </summary>
		public virtual Bounds bounds
		{
			get { return WorldBox(Vector3.zero, Vector3.one); }
		}

		internal Bounds WorldBox(Vector3 localCenter, Vector3 localSize)
		{
			return WorldBox(transform, localCenter, localSize);
		}

		internal static Bounds WorldBox(Transform transform, Vector3 localCenter, Vector3 localSize)
		{
			Vector3 half = Vector3.Scale(transform.lossyScale, localSize) * 0.5f;
			Quaternion r = transform.rotation;
			Vector3 ax = r * new Vector3(half.x, 0f, 0f), ay = r * new Vector3(0f, half.y, 0f), az = r * new Vector3(0f, 0f, half.z);
			Vector3 extents = new Vector3(Mathf.Abs(ax.x) + Mathf.Abs(ay.x) + Mathf.Abs(az.x), Mathf.Abs(ax.y) + Mathf.Abs(ay.y) + Mathf.Abs(az.y), Mathf.Abs(ax.z) + Mathf.Abs(ay.z) + Mathf.Abs(az.z));
			return new Bounds(transform.TransformPoint(localCenter), extents * 2f);
		}

		internal Bounds Capsule(Vector3 center, float radius, float height, int direction)
		{
			Vector3 size = new Vector3(radius, radius, radius) * 2f;
			size[direction] = Mathf.Max(height, radius * 2f);
			return WorldBox(center, size);
		}

		public bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance)
		{
			hitInfo = new RaycastHit();
			Bounds b = bounds;
			float distance;
			if (!enabled || b.Contains(ray.origin) || !b.IntersectRay(ray, out distance) || distance > maxDistance)
				return false;
			Vector3 point = ray.GetPoint(distance), local = point - b.center;
			int axis = 0;
			for (int i = 1; i < 3; i++)
				if (Mathf.Abs(local[i]) / Mathf.Max(b.extents[i], 1E-06f) > Mathf.Abs(local[axis]) / Mathf.Max(b.extents[axis], 1E-06f))
					axis = i;
			Vector3 normal = Vector3.zero;
			normal[axis] = Mathf.Sign(local[axis]);
			hitInfo.m_Collider = this;
			hitInfo.m_Point = point;
			hitInfo.m_Normal = normal;
			hitInfo.m_Distance = distance;
			return true;
		}
	}

	public class BoxCollider : Collider
	{
		public Vector3 center;
		public Vector3 size = Vector3.one;

		public override Bounds bounds
		{
			get { return WorldBox(center, size); }
		}
	}

	public class SphereCollider : Collider
	{
		public Vector3 center;
		public float radius = 0.5f;

		public override Bounds bounds
		{
			get
			{
				Vector3 s = transform.lossyScale;
				float r = radius * Mathf.Max(Mathf.Abs(s.x), Mathf.Abs(s.y), Mathf.Abs(s.z));
				return new Bounds(transform.TransformPoint(center), new Vector3(r, r, r) * 2f);
			}
		}
	}

	public class CapsuleCollider : Collider
	{
		public Vector3 center;
		public float radius = 0.5f;
		public float height = 2f;
		public int direction = 1;

		public override Bounds bounds
		{
			get { return Capsule(center, radius, height, direction); }
		}
	}

	public class MeshCollider : Collider
	{
		public override Bounds bounds
		{
			get
			{
				Renderer r = GetComponent<Renderer>();
				return r != null ? r.bounds : base.bounds;
			}
		}
	}

	public class CharacterController : Collider
	{
		public Vector3 center;
		public float radius = 0.5f;
		public float height = 2f;
		/// <summary>
		/// This stub never reads slopeLimit or stepOffset, so any ledge up to the fixed StepHeight
		/// is climbed. Unity uses these values to limit what a controller can climb.
		/// </summary>
		public float slopeLimit = 45f;
		public float stepOffset = 0.3f;
		Vector3 currentVelocity;
		bool grounded;
		float fallSpeed;

		public bool isGrounded { get { return grounded; } }
		public Vector3 velocity { get { return currentVelocity; } }

		public override Bounds bounds
		{
			get { return Capsule(center, radius, height, 1); }
		}

		public CollisionFlags Move(Vector3 motion)
		{
			Vector3 start = transform.position;
			transform.position += motion;
			Vector3 pushed = Physics.Depenetrate(transform, this, Physics.LiveColliders(), false, motion);
			grounded = pushed.y > 0f;
			currentVelocity = Time.deltaTime > 0f ? (transform.position - start) / Time.deltaTime : Vector3.zero;
			CollisionFlags flags = CollisionFlags.None;
			if (pushed.y > 0f)
				flags |= CollisionFlags.Below;
			if (pushed.y < 0f)
				flags |= CollisionFlags.Above;
			if (pushed.x != 0f || pushed.z != 0f)
				flags |= CollisionFlags.Sides;
			return flags;
		}

		public bool SimpleMove(Vector3 speed)
		{
			fallSpeed = (grounded ? 0f : fallSpeed) + Physics.gravity.y * Time.deltaTime;
			Move(new Vector3(speed.x, fallSpeed, speed.z) * Time.deltaTime);
			return grounded;
		}
	}
}
