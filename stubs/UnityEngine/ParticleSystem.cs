// Stand-in for Unity's ParticleSystem: nothing is simulated; it keeps its play state and module values.
namespace UnityEngine
{
	public class ParticleSystem : Component
	{
		float m_Rate = 10;
		Transform m_SimulationSpace;

		public bool isPlaying { get; private set; } = true;
		public bool isStopped => !isPlaying;
		public void Play() => isPlaying = true;
		public void Stop() => isPlaying = false;
		public EmissionModule emission => new EmissionModule { m_System = this };
		public MainModule main => new MainModule { m_System = this };

		public struct MinMaxCurve
		{
			public float constant { get; set; }
			public static implicit operator MinMaxCurve(float value) => new MinMaxCurve { constant = value };
		}

		public struct EmissionModule
		{
			internal ParticleSystem m_System;
			public MinMaxCurve rateOverTime { get => m_System.m_Rate; set => m_System.m_Rate = value.constant; }
		}

		public struct MainModule
		{
			internal ParticleSystem m_System;
			public Transform customSimulationSpace { get => m_System.m_SimulationSpace; set => m_System.m_SimulationSpace = value; }
		}
	}
}
