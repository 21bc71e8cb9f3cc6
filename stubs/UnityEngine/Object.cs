// Stand-in for the Unity engine's object model (Object, GameObject, Component, Behaviour,
// MonoBehaviour): held values, a real hierarchy, and the script lifecycle run by name as Unity does.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	public class Object
	{
		internal bool destroyed;
		public virtual string name { get; set; }

		public static implicit operator bool(Object o) => !(o is null) && !o.destroyed;
		public static bool operator ==(Object a, Object b)
		{
			bool aNull = !a, bNull = !b;
			return aNull || bNull ? aNull && bNull : ReferenceEquals(a, b);
		}
		public static bool operator !=(Object a, Object b) => !(a == b);
		public override bool Equals(object o) => o is Object other ? this == other : o is null && !this;
		public override int GetHashCode() => base.GetHashCode();
		public override string ToString() => name;

		public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
		{
			GameObject copy = Clone(original as GameObject ?? (original as Component).gameObject, null);
			copy.transform.position = position;
			copy.transform.rotation = rotation;
			if (Host.running && copy.activeInHierarchy) Host.Activate(copy);
			return original is GameObject ? copy as T : copy.GetComponent(original.GetType()) as T;
		}

		static GameObject Clone(GameObject original, Transform parent)
		{
			GameObject copy = new GameObject(parent ? original.name : original.name + "(Clone)") { tag = original.tag };
			copy.transform.parent = parent;
			copy.transform.localPosition = original.transform.localPosition;
			copy.transform.localRotation = original.transform.localRotation;
			copy.transform.localScale = original.transform.localScale;
			foreach (Component c in original.components.Where(c => !(c is Transform)))
			{
				Component clone = (Component)c.MemberwiseClone();
				clone.gameObject = copy;
				if (clone is MonoBehaviour mb) mb.awoken = mb.started = false;
				copy.components.Add(clone);
			}
			foreach (Transform child in original.transform.children.ToList())
				Clone(child.gameObject, copy.transform);
			copy.SetActive(original.activeSelf);
			return copy;
		}

		/// <summary>
		/// Destruction takes effect at once here, while Unity defers it to the end of the current
		/// frame. A single component is removed without OnDestroy, which Unity would send to a
		/// MonoBehaviour that had been active.
		/// </summary>
		public static void Destroy(Object obj)
		{
			if (obj is Component c)
			{
				c.gameObject.components.Remove(c);
				c.destroyed = true;
				return;
			}
			GameObject go = (GameObject)obj;
			foreach (Transform child in go.transform.children.ToList())
				Destroy(child.gameObject);
			go.transform.parent = null;
			go.destroyed = true;
			Host.objects.Remove(go);
			foreach (Component comp in go.components)
			{
				comp.destroyed = true;
				if (comp is MonoBehaviour mb && mb.awoken) Host.Send(mb, "OnDestroy");
			}
		}

		public static T[] FindObjectsOfType<T>() where T : Object =>
			Host.objects.Where(g => g.activeInHierarchy).SelectMany(g => g.components.OfType<T>()).ToArray();
	}

	public sealed class GameObject : Object
	{
		internal readonly List<Component> components = new List<Component>();
		bool active = true;
		public string tag = "Untagged";
		public Transform transform { get; }

		public GameObject(string name)
		{
			this.name = name;
			transform = new Transform { gameObject = this };
			components.Add(transform);
			Host.objects.Add(this);
		}

		public bool activeSelf => active;
		public bool activeInHierarchy => active && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

		/// <summary>
		/// Deactivating sends no OnDisable here, unlike Unity.
		/// </summary>
		public void SetActive(bool value)
		{
			if (active == value) return;
			active = value;
			if (value && Host.running && activeInHierarchy) Host.Activate(this);
		}

		public T AddComponent<T>() where T : Component, new() => (T)AddComponent(typeof(T));

		public Component AddComponent(Type type)
		{
			Component c = (Component)Activator.CreateInstance(type);
			c.gameObject = this;
			components.Add(c);
			if (c is MonoBehaviour mb && Host.running && activeInHierarchy) Host.Awake(mb);
			return c;
		}

		public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();
		public Component GetComponent(Type type) => components.FirstOrDefault(type.IsInstanceOfType);
		public T[] GetComponents<T>() => components.OfType<T>().ToArray();
		public bool CompareTag(string t) => tag == t;
	}

	public class Component : Object
	{
		public GameObject gameObject { get; internal set; }
		public Transform transform => gameObject.transform;
		public override string name { get => gameObject.name; set => gameObject.name = value; }
		public string tag => gameObject.tag;
		public T GetComponent<T>() => gameObject.GetComponent<T>();
		public bool CompareTag(string t) => gameObject.tag == t;
	}

	public class Behaviour : Component
	{
		bool isEnabled = true;
		public bool enabled
		{
			get => isEnabled;
			// Disabling sends no OnDisable here, whereas Unity would call it.
			set
			{
				if (isEnabled == value) return;
				isEnabled = value;
				if (value && this is MonoBehaviour mb && mb.awoken && gameObject.activeInHierarchy) Host.Send(mb, "OnEnable");
			}
		}
	}

	public class Coroutine
	{
		internal IEnumerator routine;
		internal MonoBehaviour owner;
		internal float resumeAt;
		internal int resumeFrame;
	}

	public class WaitForSeconds
	{
		internal float seconds;
		public WaitForSeconds(float seconds) { this.seconds = seconds; }
	}

	public class MonoBehaviour : Behaviour
	{
		internal bool awoken, started;

		public Coroutine StartCoroutine(IEnumerator routine)
		{
			Coroutine c = new Coroutine { routine = routine, owner = this };
			if (Host.Step(c)) Host.coroutines.Add(c);
			return c;
		}
	}
}
