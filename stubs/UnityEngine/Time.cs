// Stand-in for Unity's Time: advanced by Engine.Frame, 1/30 s of real time per frame.
namespace UnityEngine
{
	public static class Time
	{
		public static float timeScale = 1;
		public static float fixedDeltaTime = 0.02f;
		public static float deltaTime { get; internal set; }
		public static float unscaledDeltaTime { get; private set; }
		public static float time { get; private set; }
		public static int frameCount { get; private set; }

		internal static void Advance(float dt)
		{
			unscaledDeltaTime = dt;
			deltaTime = dt * timeScale;
			time += deltaTime;
			frameCount++;
		}

		internal static void Reset()
		{
			timeScale = 1;
			fixedDeltaTime = 0.02f;
			deltaTime = unscaledDeltaTime = time = 0;
			frameCount = 0;
		}
	}
}
