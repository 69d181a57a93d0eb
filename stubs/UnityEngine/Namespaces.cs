// Stand-in for the other Unity namespaces src imports: UnityEngine.Profiling, UnityEngine.Audio,
// UnityEngine.Rendering, UnityEngine.Assertions, UnityEditor, and Standard Assets' image effects (they keep their values).
namespace UnityEngine.Profiling { class Namespace { } }
namespace UnityEngine.Audio { class Namespace { } }
namespace UnityEngine.Rendering { class Namespace { } }
namespace UnityEngine.Assertions { class Namespace { } }
namespace UnityEditor { class Namespace { } }

namespace UnityStandardAssets.ImageEffects
{
	public class ScreenSpaceAmbientOcclusion : UnityEngine.MonoBehaviour
	{
		public float m_OcclusionIntensity = 1.5f;
	}

	public class ColorCorrectionCurves : UnityEngine.MonoBehaviour
	{
		public float saturation = 1;
	}
}
