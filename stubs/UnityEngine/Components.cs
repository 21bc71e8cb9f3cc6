// Stand-in for the Unity engine's components: cameras, lights, audio, particles, text, renderers,
// materials and animators hold their values; nothing is drawn or played.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	public class Camera : Behaviour
	{
		public float fieldOfView = 60;
		public static Camera main => Object.FindObjectsOfType<Camera>().FirstOrDefault(c => c.enabled && c.CompareTag("MainCamera"));
	}

	public class Light : Behaviour
	{
		public float intensity;
	}

	public class AudioClip : Object { }

	public class AudioSource : Behaviour
	{
		public AudioClip clip;
		public float volume = 1, pitch = 1, spatialBlend;
		public bool mute;
		public bool isPlaying { get; private set; }
		/// <summary>
		/// isPlaying stays true once played, unlike Unity, where it clears when the clip ends.
		/// </summary>
		public void Play() => isPlaying = true;
	}

	public class ParticleSystem : Component
	{
		public float emissionRate;
		public bool enableEmission;
		public Color startColor;
	}

	public class TextMesh : Component
	{
		public string text;
		public int fontSize;
		public float characterSize = 1;
	}

	public class Texture : Object { }

	public class Material : Object
	{
		readonly Dictionary<string, Texture> textures = new Dictionary<string, Texture>();
		public void SetTexture(string property, Texture texture) => textures[property] = texture;
		public Texture GetTexture(string property) => textures.TryGetValue(property, out Texture t) ? t : null;
	}

	public class Renderer : Component
	{
	}

	public class Animator : Behaviour
	{
		readonly Dictionary<string, bool> bools = new Dictionary<string, bool>();
		public void SetBool(string param, bool value) => bools[param] = value;
		public bool GetBool(string param) => bools.TryGetValue(param, out bool v) && v;
	}

	public class CanvasGroup : Component
	{
		public float alpha = 1;
	}
}
