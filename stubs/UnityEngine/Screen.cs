// Stand-in for Unity's Screen and Resolution: 1280x720 until SetResolution.
namespace UnityEngine
{
	public struct Resolution
	{
		public int width { get; set; }
		public int height { get; set; }
	}

	public static class Screen
	{
		public static int width { get; private set; } = 1280;
		public static int height { get; private set; } = 720;
		public static bool fullScreen { get; set; }
		public static Resolution currentResolution => new Resolution { width = width, height = height };
		public static Resolution[] resolutions => new[] {
			new Resolution { width = 1024, height = 768 }, new Resolution { width = 1280, height = 720 },
			new Resolution { width = 1600, height = 900 }, new Resolution { width = 1920, height = 1080 } };

		public static void SetResolution(int w, int h, bool full) { width = w; height = h; fullScreen = full; }
	}
}
