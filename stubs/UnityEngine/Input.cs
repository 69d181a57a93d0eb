// Stand-in for Unity's Input: keys, mouse buttons, mouse position and wheel, set by the host through Engine.
using System.Collections.Generic;

namespace UnityEngine
{
	public static class Input
	{
		static readonly HashSet<KeyCode> s_Held = new HashSet<KeyCode>(), s_Down = new HashSet<KeyCode>(), s_Up = new HashSet<KeyCode>();
		internal static float s_Scroll;

		public static Vector3 mousePosition { get; internal set; }
		public static bool GetKey(KeyCode key) => s_Held.Contains(key);
		public static bool GetKeyDown(KeyCode key) => s_Down.Contains(key);
		public static bool GetKeyUp(KeyCode key) => s_Up.Contains(key);
		public static bool GetMouseButtonDown(int button) => GetKeyDown(KeyCode.Mouse0 + button);
		public static bool GetMouseButtonUp(int button) => GetKeyUp(KeyCode.Mouse0 + button);
		/// <summary>
		/// Any axis but the scroll wheel gives 0 here; Unity reads its configured axes, throwing on
		/// unknown names.
		/// </summary>
		public static float GetAxis(string axisName) => axisName == "Mouse ScrollWheel" ? s_Scroll : 0;

		internal static void Set(KeyCode key, bool down)
		{
			if (down ? s_Held.Add(key) : s_Held.Remove(key)) (down ? s_Down : s_Up).Add(key);
		}

		internal static void EndFrame()
		{
			s_Down.Clear();
			s_Up.Clear();
			s_Scroll = 0;
		}

		internal static void Reset()
		{
			s_Held.Clear();
			EndFrame();
			mousePosition = Vector3.zero;
		}
	}
}
