// Stand-in for the Unity engine's physics: bodies and wheels hold their values and nothing moves;
// raycasts against box colliders and wheel ground hits are real.
using System;
using System.Linq;

namespace UnityEngine
{
	public class Collider : Component
	{
		public bool isTrigger;
	}

	public class BoxCollider : Collider
	{
		public Vector3 center;
		public Vector3 size = Vector3.one;
	}

	public class Rigidbody : Component
	{
		public Vector3 velocity { get; set; }
		public Vector3 angularVelocity { get; set; }
		public Vector3 centerOfMass { get; set; }
		/// <summary>
		/// These do nothing here, so a body moves only when its velocity or transform is set; in
		/// Unity, forces, torque and gravity change its motion.
		/// </summary>
		public void AddForce(Vector3 force) { }
		public void AddRelativeTorque(float x, float y, float z) { }
		public void Sleep() { }
		public void WakeUp() { }
	}

	public struct RaycastHit
	{
		public Collider collider;
		public Vector3 point;
		public float distance;
		public Transform transform => collider ? collider.transform : null;
	}

	public class Collision
	{
		public Collider collider;
		public Collision(Collider collider) { this.collider = collider; }
		public Transform transform => collider.transform;
	}

	public struct JointSpring
	{
		public float spring, damper;
	}

	public struct WheelFrictionCurve
	{
		public float extremumSlip, asymptoteSlip, asymptoteValue, stiffness;
	}

	public struct WheelHit
	{
		public Collider collider;
		public Vector3 point;
		public float sidewaysSlip;
	}

	public class WheelCollider : Collider
	{
		public float radius = 0.5f, suspensionDistance = 0.3f, mass = 20, motorTorque, brakeTorque, steerAngle;
		public JointSpring suspensionSpring;
		public WheelFrictionCurve forwardFriction, sidewaysFriction;

		Rigidbody body
		{
			get
			{
				for (Transform t = transform; t; t = t.parent)
					if (t.GetComponent<Rigidbody>() is Rigidbody rb) return rb;
				return null;
			}
		}

		/// <summary>The body's forward speed as wheel turns a minute.</summary>
		public float rpm => body ? Vector3.Dot(body.velocity, body.transform.forward) / (2 * (float)Math.PI * radius) * 60 : 0;

		/// <summary>
		/// Only box colliders are found, and sidewaysSlip stays zero, while Unity's wheel reports
		/// the tire's actual slip against any collider.
		/// </summary>
		public bool GetGroundHit(out WheelHit hit)
		{
			hit = default;
			if (!Physics.Raycast(transform.position, Vector3.down, out RaycastHit ray, radius + suspensionDistance)) return false;
			hit.collider = ray.collider;
			hit.point = ray.point;
			return true;
		}
	}

	public static class Physics
	{
		/// <summary>The nearest box the ray meets within maxDistance; a box holding the origin is not hit.</summary>
		public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hit, float maxDistance)
		{
			hit = default;
			Vector3 dir = direction.normalized;
			float best = float.MaxValue;
			foreach (BoxCollider box in Object.FindObjectsOfType<BoxCollider>())
			{
				Transform t = box.transform;
				Vector3 o = t.InverseTransformPoint(origin) - box.center;
				Vector3 d = t.InverseTransformPoint(origin + dir) - box.center - o;
				float[] oo = { o.x, o.y, o.z }, dd = { d.x, d.y, d.z }, half = { box.size.x / 2, box.size.y / 2, box.size.z / 2 };
				if (Enumerable.Range(0, 3).All(i => Math.Abs(oo[i]) <= half[i])) continue;
				float near = 0, far = maxDistance;
				for (int i = 0; i < 3 && near <= far; i++)
				{
					if (Math.Abs(dd[i]) < 1e-9f)
					{
						if (Math.Abs(oo[i]) > half[i]) near = float.MaxValue;
						continue;
					}
					float t1 = (-half[i] - oo[i]) / dd[i], t2 = (half[i] - oo[i]) / dd[i];
					near = Math.Max(near, Math.Min(t1, t2));
					far = Math.Min(far, Math.Max(t1, t2));
				}
				if (near <= far && near < best)
				{
					best = near;
					hit = new RaycastHit { collider = box, distance = near, point = origin + dir * near };
				}
			}
			return hit.collider;
		}
	}
}
