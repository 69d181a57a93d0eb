// Stand-in for Unity's audio: nothing is played; sources keep their values. A blank clip lasts no time, so a
// source plays on only while looping.
namespace UnityEngine
{
	public class AudioClip : Object { }

	public class AudioSource : Behaviour
	{
		public AudioClip clip { get; set; }
		public float volume { get; set; } = 1;
		public float pitch { get; set; } = 1;
		public bool loop { get; set; }
		public int timeSamples { get; set; }
		bool m_Playing;
		public bool isPlaying => m_Playing && loop;
		public void Play() => m_Playing = true;
	}
}
