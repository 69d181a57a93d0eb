// Stand-in for Unity's UnityEngine.Debug: writes to stderr.
namespace UnityEngine
{
	public static class Debug
	{
		public static void Log(object message) { System.Console.Error.WriteLine(message); }
	}
}
