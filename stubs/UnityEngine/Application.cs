// Stand-in for Unity's Application: Quit asks the host to stop; paths beside the build or from $PERSISTENT_DATA_PATH.
using System;
using System.IO;

namespace UnityEngine
{
	public static class Application
	{
		public static string productName => "Peabs";
		public static bool isEditor => false;
		public static int targetFrameRate { get; set; } = -1;
		public static string dataPath => Path.GetDirectoryName(typeof(Application).Assembly.Location);	// the build's folder, whoever hosts it
		public static string persistentDataPath => Environment.GetEnvironmentVariable("PERSISTENT_DATA_PATH") is string p && p != ""
			? p : Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".config", "unity3d", productName);

		public static void Quit() { PlayerPrefs.Save(); Engine.QuitRequested = true; }
	}
}
