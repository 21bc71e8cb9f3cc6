// Stand-in for the Unity engine's static services: Time, Input, PlayerPrefs, Application, Debug,
// device calls, quality and audio settings, and scene loading. Device and platform calls print
// what they would do.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	[AttributeUsage(AttributeTargets.Field)]
	public class HideInInspector : Attribute { }

	public static class Time
	{
		/// <summary>
		/// Always 0.02 here, unlike Unity, where deltaTime is the measured frame time.
		/// </summary>
		public static float deltaTime => 0.02f;
		public static float fixedDeltaTime => 0.02f;
		public static float time { get; internal set; }
		public static float timeSinceLevelLoad { get; internal set; }
		public static float timeScale { get; set; } = 1;
	}

	public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }

	public struct Touch
	{
		public TouchPhase phase;
		public Vector2 deltaPosition;
	}

	public enum KeyCode { Escape, LeftShift, RightShift }

	/// <summary>Input as the host sets it; a key pressed counts as down for one frame.</summary>
	public static class Input
	{
		public static readonly Dictionary<string, float> axes = new Dictionary<string, float>();
		public static readonly HashSet<string> held = new HashSet<string>();
		static readonly HashSet<string> down = new HashSet<string>();
		public static List<Touch> touches = new List<Touch>();
		public static Vector3 acceleration { get; set; }

		public static void SetKey(string key, bool pressed)
		{
			key = Normalize(key);
			if (pressed && held.Add(key)) down.Add(key);
			if (!pressed) held.Remove(key);
		}

		static string Normalize(string key) => key.Replace(" ", "").ToLowerInvariant();
		internal static void EndFrame() => down.Clear();

		/// <summary>
		/// The value comes back as set, without Unity's axis smoothing.
		/// </summary>
		public static float GetAxis(string name) => axes.TryGetValue(name, out float v) ? v : 0;
		public static bool GetButton(string name) => held.Contains(Normalize(name));
		public static bool GetKey(KeyCode key) => held.Contains(Normalize(key.ToString()));
		public static bool GetKeyDown(KeyCode key) => down.Contains(Normalize(key.ToString()));
		public static bool GetKeyDown(string name) => down.Contains(Normalize(name));
		public static int touchCount => touches.Count;
		public static Touch GetTouch(int index) => touches[index];
	}

	/// <summary>Saved values, kept in memory and typed as Unity keeps them.</summary>
	public static class PlayerPrefs
	{
		/// <summary>
		/// Held only in memory, so nothing is kept between runs, unlike Unity.
		/// </summary>
		static readonly Dictionary<string, object> values = new Dictionary<string, object>();
		public static int GetInt(string key, int defaultValue = 0) => values.TryGetValue(key, out object v) && v is int i ? i : defaultValue;
		public static float GetFloat(string key, float defaultValue = 0) => values.TryGetValue(key, out object v) && v is float f ? f : defaultValue;
		public static string GetString(string key, string defaultValue = "") => values.TryGetValue(key, out object v) && v is string s ? s : defaultValue;
		public static void SetInt(string key, int value) => values[key] = value;
		public static void SetFloat(string key, float value) => values[key] = value;
		public static void SetString(string key, string value) => values[key] = value;
		public static bool HasKey(string key) => values.ContainsKey(key);
		public static void DeleteAll() => values.Clear();
	}

	public static class Application
	{
		public static bool isPlaying => true;
		public static event Action quitting;
		public static void OpenURL(string url) => Console.WriteLine("[open] " + url);
		public static void Quit()
		{
			Console.WriteLine("[quit]");
			quitting?.Invoke();
		}
		public static void LoadLevel(int index) => SceneManagement.SceneManager.LoadScene(index);
	}

	public static class Debug
	{
		public static void Log(object message) => Console.WriteLine(message);
		public static void DrawRay(Vector3 start, Vector3 dir, Color color) { }
	}

	public static class Gizmos
	{
		public static Matrix4x4 matrix { get; set; }
		public static Color color { get; set; }
		public static void DrawCube(Vector3 center, Vector3 size) { }
		public static void DrawSphere(Vector3 center, float radius) { }
	}

	public static class Handheld
	{
		public static void Vibrate() => Console.WriteLine("[vibrate]");
	}

	public static class QualitySettings
	{
		public static int level { get; private set; }
		public static void SetQualityLevel(int index, bool applyExpensiveChanges) => level = index;
	}

	public static class AudioListener
	{
		public static float volume { get; set; } = 1;
	}

	public class AsyncOperation
	{
		internal int sceneIndex;
		public bool allowSceneActivation { get; set; } = true;
		public bool isDone { get; internal set; }
		public float progress => isDone ? 1 : 0.9f;
	}
}

namespace UnityEngine.SceneManagement
{
	public static class SceneManager
	{
		public static void LoadScene(int index) => Host.LoadScene(index);

		/// <summary>Loads at the end of a frame once allowSceneActivation is set.</summary>
		public static AsyncOperation LoadSceneAsync(int index) => Host.pendingLoad = new AsyncOperation { sceneIndex = index };
	}
}
