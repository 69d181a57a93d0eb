// Stand-in for Unity's Screen and Resolution: 1280x720 until SetResolution, kept from run to run.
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
		static bool s_FullScreen;
		public static bool fullScreen { get => s_FullScreen; set { s_FullScreen = value; Keep(); } }
		public static Resolution currentResolution => new Resolution { width = width, height = height };
		public static Resolution[] resolutions => new[] {
			new Resolution { width = 1024, height = 768 }, new Resolution { width = 1280, height = 720 },
			new Resolution { width = 1600, height = 900 }, new Resolution { width = 1920, height = 1080 } };

		public static void SetResolution(int w, int h, bool full) { width = w; height = h; fullScreen = full; }

		// Unity keeps the player's screen settings in PlayerPrefs and applies them at the next start.
		static void Keep()
		{
			PlayerPrefs.SetInt("Screenmanager Resolution Width", width);
			PlayerPrefs.SetInt("Screenmanager Resolution Height", height);
			PlayerPrefs.SetInt("Screenmanager Is Fullscreen mode", s_FullScreen ? 1 : 0);
			PlayerPrefs.Save();
		}

		internal static void Restore()
		{
			width = PlayerPrefs.GetInt("Screenmanager Resolution Width", 1280);
			height = PlayerPrefs.GetInt("Screenmanager Resolution Height", 720);
			s_FullScreen = PlayerPrefs.GetInt("Screenmanager Is Fullscreen mode") == 1;
		}
	}
}
