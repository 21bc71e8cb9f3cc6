// Stand-in for Unity's UI components (UnityEngine.UI): they hold their values; nothing is drawn.
namespace UnityEngine.UI
{
	public class Image : Behaviour
	{
		public Color color = Color.white;
	}

	public class Text : Behaviour
	{
		public string text = "";
	}

	public class Selectable : Behaviour
	{
		public bool interactable = true;
		public Image image;
	}

	public class Button : Selectable { }

	public class Toggle : Selectable
	{
		public bool isOn;
	}

	public class Slider : Selectable
	{
		float current;
		public float minValue = 0, maxValue = 1;
		public float value { get => current; set => current = Mathf.Clamp(value, minValue, maxValue); }
	}
}
