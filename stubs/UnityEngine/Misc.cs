// Stand-in for Unity's AnimationCurve (src never adds keys: an empty curve evaluates to 0, as in Unity) and GUILayoutOption.
namespace UnityEngine
{
	public class AnimationCurve
	{
		public float Evaluate(float time) => 0;
	}

	public sealed class GUILayoutOption { }
}
