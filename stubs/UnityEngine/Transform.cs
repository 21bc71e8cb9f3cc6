// Stand-in for the Unity engine's Transform: a real hierarchy with local and world poses.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	public class Transform : Component
	{
		internal readonly List<Transform> children = new List<Transform>();
		Transform parentTransform;
		public Vector3 localPosition;
		public Quaternion localRotation = Quaternion.identity;
		public Vector3 localScale = Vector3.one;

		public Transform parent
		{
			get => parentTransform;
			set
			{
				Vector3 pos = position, scale = lossyScale;
				Quaternion rot = rotation;
				parentTransform?.children.Remove(this);
				parentTransform = value;
				value?.children.Add(this);
				position = pos;
				rotation = rot;
				Vector3 p = value ? value.lossyScale : Vector3.one;
				localScale = new Vector3(scale.x / p.x, scale.y / p.y, scale.z / p.z);
			}
		}

		public Transform root => parentTransform ? parentTransform.root : this;

		public Vector3 position
		{
			get => parentTransform ? parentTransform.TransformPoint(localPosition) : localPosition;
			set => localPosition = parentTransform ? parentTransform.InverseTransformPoint(value) : value;
		}

		public Quaternion rotation
		{
			get => parentTransform ? parentTransform.rotation * localRotation : localRotation;
			set => localRotation = parentTransform ? Quaternion.Inverse(parentTransform.rotation) * value : value;
		}

		public Vector3 eulerAngles { get => rotation.eulerAngles; set => rotation = Quaternion.Euler(value); }
		public Vector3 localEulerAngles { get => localRotation.eulerAngles; set => localRotation = Quaternion.Euler(value); }
		public Vector3 lossyScale => parentTransform ? Vector3.Scale(parentTransform.lossyScale, localScale) : localScale;
		public Vector3 forward => rotation * Vector3.forward;

		public Vector3 TransformPoint(Vector3 p)
		{
			Vector3 inParent = localPosition + localRotation * Vector3.Scale(localScale, p);
			return parentTransform ? parentTransform.TransformPoint(inParent) : inParent;
		}

		public Vector3 TransformPoint(float x, float y, float z) => TransformPoint(new Vector3(x, y, z));

		public Vector3 InverseTransformPoint(Vector3 p)
		{
			Vector3 inParent = parentTransform ? parentTransform.InverseTransformPoint(p) : p;
			Vector3 v = Quaternion.Inverse(localRotation) * (inParent - localPosition);
			return new Vector3(v.x / localScale.x, v.y / localScale.y, v.z / localScale.z);
		}

		public Vector3 TransformDirection(Vector3 d) => rotation * d;
		public Vector3 TransformDirection(float x, float y, float z) => TransformDirection(new Vector3(x, y, z));

		public void RotateAround(Vector3 point, Vector3 axis, float angle)
		{
			Quaternion q = Quaternion.AngleAxis(angle, axis);
			position = point + q * (position - point);
			rotation = q * rotation;
		}

		/// <summary>A child by name; a leading slash looks among the scene's root objects.</summary>
		public Transform Find(string n)
		{
			// Matches a single name only, while Unity's Find also follows a slash-separated path
			// such as "a/b" down the hierarchy.
			IEnumerable<Transform> among = n.StartsWith("/")
				? Host.objects.Select(g => g.transform).Where(t => !t.parent)
				: children;
			return among.FirstOrDefault(t => t.name == n.TrimStart('/'));
		}

		public Transform FindChild(string n) => Find(n);
	}
}
