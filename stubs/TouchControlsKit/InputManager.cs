// Stand-in for the on-screen controls asset: an axis reads the value the host's touch input set.
using System.Collections.Generic;

namespace TouchControlsKit
{
	public static class InputManager
	{
		static readonly Dictionary<string, float> values = new Dictionary<string, float>();
		public static void SetAxis(string controller, string axis, float value) => values[controller + "." + axis] = value;
		public static float GetAxis(string controller, string axis) => values.TryGetValue(controller + "." + axis, out float v) ? v : 0;
	}
}
