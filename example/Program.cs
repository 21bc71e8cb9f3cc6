using System;
using System.Collections;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text;
using TouchControlsKit;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The start: lays out the menu scene, loads it and runs the typed commands, one a line, until the
/// input ends or the game quits.
/// </summary>
public static class Program
{
	public static void Main()
	{
		bool quit = false;
		// Application.Quit raises quitting, so the loop ends after the command that quits.
		Application.quitting += () => quit = true;
		Scenes.Register();
		Host.LoadScene(0);
		Host.RunFrames(1);
		string line;
		while (!quit && (line = Console.ReadLine()) != null)
		{
			try
			{
				Console.Write(Run(line));
			}
			catch (Exception e)
			{
				// Methods called by reflection wrap what they throw in TargetInvocationException,
				// so the inner exception is the one reported.
				Exception error = e is TargetInvocationException ? e.InnerException : e;
				// Errors from a badly typed command or number show only their message; any other
				// error keeps its type name.
				Console.WriteLine("error: " + (error is ArgumentException || error is FormatException ? "" : error.GetType().Name + ": ") + error.Message);
			}
		}
	}

	/// <summary>Runs one command and returns what it shows.</summary>
	public static string Run(string line)
	{
		// Runs of spaces give no empty words, so a blank line shows nothing.
		string[] words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
		if (words.Length == 0) return "";
		switch (words[0])
		{
			case "load":
				Host.LoadScene(int.Parse(words[1]));
				return "";
			case "frames":
				Host.RunFrames(int.Parse(words[1]));
				return "";
			case "show":
				return words.Length > 1 ? Show(Find(words[1])) : Show();
			case "input":
				// The last word is the value and all words between are the name, so a name may
				// hold spaces: "input left shift true" sets "left shift" to true.
				SetInput(string.Join(" ", words.Skip(1).Take(words.Length - 2)), words[^1]);
				return "";
		}
		int dot = words[0].IndexOf('.');
		if (dot < 0) throw new ArgumentException("unknown command " + words[0]);
		// Only the first dot splits object from member, so "PlayerCar.carSetting.automatic true"
		// keeps "carSetting.automatic" as a dotted member.
		return Call(Find(words[0].Substring(0, dot)), words[0].Substring(dot + 1), words.Skip(1).ToArray());
	}

	/// <summary>
	/// When names repeat, only the first object with the name is reached.
	/// </summary>
	public static GameObject Find(string name) =>
		Host.sceneObjects.FirstOrDefault(g => g.name == name) ?? throw new ArgumentException("no object " + name);

	static void SetInput(string name, string value)
	{
		// "touch none" clears the touches; "touch 3,-2" gives one moving touch with that delta.
		if (name == "touch")
			Input.touches = value == "none" ? new() : new() { new Touch { phase = TouchPhase.Moved, deltaPosition = ToVector2(value) } };
		else if (name == "acceleration")
			Input.acceleration = (Vector3)Convert(value, typeof(Vector3));
		else if (name.Contains('.'))
			InputManager.SetAxis(name.Split('.')[0], name.Split('.')[1], (float)Convert(value, typeof(float)));
		else
		{
			// The axis keeps the number, and any value but zero holds the key down.
			float v = value == "true" ? 1 : value == "false" ? 0 : (float)Convert(value, typeof(float));
			Input.axes[name] = v;
			Input.SetKey(name, v != 0);
		}
	}

	static Vector2 ToVector2(string s)
	{
		// Adds a zero third part to reuse the Vector3 parse, so "3,-2" becomes (3, -2).
		Vector3 v = (Vector3)Convert(s + ",0", typeof(Vector3));
		return new Vector2(v.x, v.y);
	}

	static string Call(GameObject go, string member, string[] args)
	{
		// Scripts come before the GameObject itself, so a script method hides a GameObject method
		// of the same name and parameter count.
		object[] targets = go.GetComponents<MonoBehaviour>().Cast<object>().Append(go).ToArray();
		foreach (object target in targets)
		{
			// Only the name and the parameter count are matched, non-public methods included; the
			// first match wins.
			MethodInfo method = target.GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
				.FirstOrDefault(m => m.Name == member && m.GetParameters().Length == args.Length);
			if (method == null) continue;
			object[] values = method.GetParameters().Select((p, i) => Convert(args[i], p.ParameterType)).ToArray();
			object result = method.Invoke(target, values);
			return method.ReturnType == typeof(void) ? "" : Format(result, 0) + "\n";
		}
		foreach (Component c in go.GetComponents<Component>())
		{
			// Setting a field or property takes exactly one value; any other count ends in the
			// error below.
			if (args.Length != 1) break;
			// A dotted member such as carSetting.automatic reaches into a nested class.
			object owner = c;
			string[] path = member.Split('.');
			// A step that names no public field leaves owner null, and that component is passed
			// over.
			foreach (string step in path.Take(path.Length - 1))
				owner = owner?.GetType().GetField(step)?.GetValue(owner);
			FieldInfo field = owner?.GetType().GetField(path[^1]);
			// A read-only property counts as no match, and the next component is tried.
			PropertyInfo property = owner?.GetType().GetProperty(path[^1]);
			if (field != null) field.SetValue(owner, Convert(args[0], field.FieldType));
			else if (property != null && property.CanWrite) property.SetValue(owner, Convert(args[0], property.PropertyType));
			else continue;
			return "";
		}
		throw new ArgumentException("no method or member " + member + " on " + go.name);
	}

	/// <summary>
	/// Numbers use the invariant culture, so "1.5" parses and "1,5" does not; enum names must match
	/// their case.
	/// </summary>
	static object Convert(string s, Type type)
	{
		CultureInfo inv = CultureInfo.InvariantCulture;
		if (type == typeof(float)) return float.Parse(s, inv);
		if (type == typeof(int)) return int.Parse(s, inv);
		if (type == typeof(bool)) return bool.Parse(s);
		if (type == typeof(string)) return s;
		if (type.IsEnum) return Enum.Parse(type, s);
		if (type == typeof(Vector3))
		{
			// Fewer than three parts throws IndexOutOfRangeException.
			float[] v = s.Split(',').Select(p => float.Parse(p, inv)).ToArray();
			return new Vector3(v[0], v[1], v[2]);
		}
		if (type == typeof(GameObject)) return Find(s);
		// The collision is built from the named object's first Collider.
		if (type == typeof(Collision)) return new Collision(Find(s).GetComponent<Collider>());
		if (typeof(Component).IsAssignableFrom(type)) return Find(s).GetComponent(type) ?? throw new ArgumentException(s + " has no " + type.Name);
		throw new ArgumentException("cannot read " + s + " as " + type.Name);
	}

	/// <summary>Every active Text, Toggle, Slider and Button with its value, and the panels shown.</summary>
	public static string Show()
	{
		StringBuilder sb = new StringBuilder("scene " + Host.loadedScene + "\n");
		foreach (GameObject go in Host.sceneObjects.Where(g => g.activeInHierarchy))
		{
			// A name that several objects share, such as a button's Text, is shown with its parent's.
			string name = go.transform.parent && Host.sceneObjects.Count(o => o.name == go.name) > 1 ? go.transform.parent.name + "/" + go.name : go.name;
			foreach (Component c in go.GetComponents<Component>())
			{
				// A button shows as off when it is either not interactable or disabled.
				string value = c is Text t ? "\"" + t.text + "\"" : c is Toggle g ? (g.isOn ? "on" : "off")
					: c is Slider s ? Format(s.value, 0) : c is Button b ? (b.interactable && b.enabled ? "button" : "button, off") : null;
				if (value != null) sb.AppendLine(name + ": " + value);
			}
		}
		// Only each panel's own flag counts, so a panel under a hidden parent is still listed.
		sb.AppendLine("panels shown: " + string.Join(", ", Scenes.panels.Where(p => p.gameObject.activeSelf).Select(p => p.name)));
		return sb.ToString();
	}

	/// <summary>The public fields of each script and component on an object.</summary>
	public static string Show(GameObject go)
	{
		StringBuilder sb = new StringBuilder(go.name + (go.activeSelf ? "" : " (inactive)") + "\n");
		foreach (Component c in go.GetComponents<Component>())
		{
			sb.AppendLine("  " + c.GetType().Name);
			foreach (FieldInfo f in c.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public))
				sb.AppendLine("    " + f.Name + " = " + Format(f.GetValue(c), 0));
			// Script properties are left out; other components list only the properties their own
			// type declares, skipping indexers and engine objects.
			if (!(c is MonoBehaviour))
				foreach (PropertyInfo p in c.GetType().GetProperties(BindingFlags.Instance | BindingFlags.Public | BindingFlags.DeclaredOnly))
					if (p.GetIndexParameters().Length == 0 && !(p.GetValue(c) is UnityEngine.Object))
						sb.AppendLine("    " + p.Name + " = " + Format(p.GetValue(c), 0));
		}
		return sb.ToString();
	}

	static string Format(object value, int depth)
	{
		switch (value)
		{
			case null: return "null";
			// A material shows with its main texture: "Car1Body (Car1Body0)".
			case Material m: return m.name + " (" + Format(m.GetTexture("_MainTex"), depth) + ")";
			// A destroyed object shows as null through the bool conversion.
			case UnityEngine.Object o: return o ? o.name : "null";
			// Strings come before IEnumerable, else they would print as lists of characters.
			case string s: return "\"" + s + "\"";
			case float f: return f.ToString("0.###", CultureInfo.InvariantCulture);
			case IEnumerable list: return "[" + string.Join(", ", list.Cast<object>().Select(v => Format(v, depth + 1))) + "]";
		}
		Type type = value.GetType();
		// Only nested serializable classes and structs open into their fields; the rest use
		// ToString.
		if (!type.IsNested || !type.IsSerializable || type.IsEnum) return value.ToString();
		// The value and one level inside it open; deeper values, list items included, show as
		// {...}.
		if (depth > 1) return "{...}";
		return "{ " + string.Join(", ", type.GetFields().Select(f => f.Name + " = " + Format(f.GetValue(value), depth + 1))) + " }";
	}
}
