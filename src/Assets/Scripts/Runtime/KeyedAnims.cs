/*
 * Keyframed float animation driven by elapsed time. Anim owns tracks, timed events and
 * breakpoints. Update advances its clock by frame time times speed and wraps or clamps it at the
 * total time. Breakpoints may then hold the clock, events whose time was crossed fire, and every
 * track interpolates its frames and pushes the value through its apply callback. The total time
 * grows as keys, events and breakpoints are added, and CalculateTotalTime rebuilds it from the
 * last entry of each list.
 */
using UnityEngine;
using System.Collections.Generic;

namespace KeyedAnims
{
	public class AnimEvent
	{
		public delegate void Callback();

		public float m_Time;
		public Callback m_Callback;

		public AnimEvent(float time, Callback callback)
		{
			m_Time = time;
			m_Callback = callback;
		}
	}

	public class Breakpoint
	{
		public delegate bool Test();

		public float m_Time;
		public Test m_Test;

		public Breakpoint( float time, Test func )
		{
			m_Time = time;
			m_Test = func;
		}
	}

	public class Track
	{
		public delegate void ApplyFunc(float value);

		public ApplyFunc m_Apply;
		public List<Frame> m_Frames;
		public float m_PreviousValue;
		public bool m_SkipReassignment;

		public Track(ApplyFunc func )
		{
			m_Apply = func;
			m_Frames = new List<Frame>();
			// Negative infinity keeps the first SetValue from being skipped as a repeat.
			m_PreviousValue = float.NegativeInfinity;
			m_SkipReassignment = true;
		}

		public Frame SetKey(float time, float value, AnimationCurve curve)
		{
			Frame f = new Frame (time, value, curve);
			m_Frames.Add(f);
			m_Frames.Sort( delegate(Frame a, Frame b) { return a.m_Time.CompareTo(b.m_Time); });
			return f;
		}

		/// <summary>
		/// additionals are (delta, value) pairs, each delta relative to the previous key; an odd
		/// trailing entry is ignored. E.g. SetKeys(1, 0, c, 0.5, 4, 1, 8) adds keys at 1, 1.5 and
		/// 2.5.
		/// </summary>
		public Frame SetKeys(float time, float value, AnimationCurve curve, params float[] additionals)
		{
			Frame f = new Frame (time, value, curve);
			m_Frames.Add(f);

			float nextTime = time;
			for(int i=0;i<additionals.Length;i+=2)
			{
				if(i > additionals.Length-2)	break;
				nextTime += additionals [i];
				Frame f2 = new Frame (nextTime, additionals [i + 1], curve);
				m_Frames.Add (f2);
			}

			m_Frames.Sort(delegate(Frame a, Frame b) { return a.m_Time.CompareTo(b.m_Time); });
			return f;
		}

		/// <summary>
		/// time is an offset from the last frame's time, and the frame is appended without sorting,
		/// so order holds only while the last frame is the latest one.
		/// </summary>
		public Frame AddKey(float time, float value, AnimationCurve curve)
		{
			float total = 0;
			if(m_Frames.Count > 0)
			{
				total = m_Frames[ m_Frames.Count-1 ].m_Time;
			}
			Frame f = new Frame (total + time, value, curve);
			m_Frames.Add(f);
			return f;
		}

		public bool SkipReassignment { get { return m_SkipReassignment; } set { m_SkipReassignment = value; } }

		/// <summary>
		/// Reads the last frame, so it needs at least one frame and a sorted list.
		/// </summary>
		public float Length()
		{
			return m_Frames [m_Frames.Count - 1].m_Time;
		}

		public void Apply( float time )
		{
			if(m_Frames.Count <= 0)		return;

			if(m_Frames.Count == 1)
			{
				SetValue (m_Frames [0].m_Value);
				return;
			}

			if(time <= m_Frames [0].m_Time)
			{
				SetValue (m_Frames[0].m_Value);
				return;
			}

			if(time > m_Frames[m_Frames.Count-1].m_Time)
			{
				SetValue( m_Frames [m_Frames.Count - 1].m_Value );
				return;
			}

			// Interpolates between the frame before time and the first frame at or after it; the
			// later frame's curve, when set, reshapes the fraction. E.g. frames (0,0) and (2,10)
			// at time 0.5 give fraction 0.25 and value 2.5.
			Frame last = m_Frames[0];
			for(int i=0;i<m_Frames.Count;i++)
			{
				Frame f = m_Frames[i];
				if(f.m_Time >= time)
				{
					float fraction = (time - last.m_Time) / (f.m_Time - last.m_Time);
					if(f.m_Curve != null)
					{
						fraction = f.m_Curve.Evaluate (fraction);
					}
					float currentValue = (f.m_Value - last.m_Value) * fraction + last.m_Value;
					SetValue (currentValue);
					break;
				}
				last = f;
			}
		}

		void SetValue( float value )
		{
			// With skipping on, an unchanged value does not call the apply callback again.
			if(m_SkipReassignment && value == m_PreviousValue)	return;

			m_PreviousValue = value;
			m_Apply.Invoke( value );
		}
	}

	public class Frame
	{
		public float m_Time;
		public float m_Value;
		public AnimationCurve m_Curve;

		public Frame(float time, float value, AnimationCurve curve)
		{
			m_Time = time;
			m_Value = value;
			m_Curve = curve;
		}
	}

	public class Anim
	{
		List<Breakpoint> m_Breakpoints;
		List<AnimEvent> m_Events;
		List<Track> m_Tracks;
		float m_AnimSpeed;
		float m_Time;
		float m_TotalTime;
		bool m_Looping;

		public Anim()
		{
			m_Breakpoints = new List<Breakpoint>();
			m_Events = new List<AnimEvent>();
			m_Tracks = new List<Track>();
			m_TotalTime = 0;
			m_AnimSpeed = 1;
		}

		public float AnimSpeed { get { return m_AnimSpeed; } set { m_AnimSpeed = value; } }
		public float CurTime { get { return m_Time; } set 
			{ 
				// Setting past the total time wraps by modulo, e.g. total 4 and value 9 give 1,
				// and the tracks are applied at once.
				m_Time = value;
				if (m_Time > m_TotalTime && m_TotalTime > 0f)
				{
					m_Time = value % m_TotalTime;
				}
				Apply (m_Time); 
			} }
		public bool Looping { get { return m_Looping; } set { m_Looping = value; } }
		public float TotalTime { get { return m_TotalTime; } }

		public Breakpoint AddBreakpoint( float time, Breakpoint.Test func )
		{
			Breakpoint b = new Breakpoint (time, func);
			m_Breakpoints.Add (b);
			m_TotalTime = Mathf.Max (m_TotalTime, time);
			m_Breakpoints.Sort (delegate(Breakpoint x, Breakpoint y) { return x.m_Time.CompareTo (y.m_Time); });
			return b;
		}

		public AnimEvent AddEvent( float time, AnimEvent.Callback func )
		{
			AnimEvent a = new AnimEvent (time, func);
			m_Events.Add (a);
			m_Events.Sort (delegate(AnimEvent x, AnimEvent y) { return x.m_Time.CompareTo (y.m_Time); });
			m_TotalTime = Mathf.Max (m_TotalTime, time);
			return a;
		}

		public Track CreateTrack( Track.ApplyFunc func )
		{
			Track t = new Track (func);
			m_Tracks.Add (t);
			return t;
		}

		public Frame AddToLatestTrack( float time, float value, AnimationCurve curve = null )
		{
			if(m_Tracks.Count <= 0)	return null;
			Frame f = m_Tracks[m_Tracks.Count-1].AddKey (time, value, curve);
			m_TotalTime = Mathf.Max( m_TotalTime, f.m_Time );
			return f;
		}

		public Frame SetOnLatestTrack( float time, float value, AnimationCurve curve = null )
		{
			if(m_Tracks.Count <= 0)	return null;
			Frame f = m_Tracks[m_Tracks.Count-1].SetKey (time, value, curve);
			m_TotalTime = Mathf.Max( m_TotalTime, f.m_Time );
			return f;
		}

		public void CalculateTotalTime()
		{
			m_TotalTime = 0;
			if(m_Breakpoints.Count > 0)
			{
				m_TotalTime = Mathf.Max (m_TotalTime, m_Breakpoints [m_Breakpoints.Count - 1].m_Time);
			}
			if(m_Events.Count > 0)
			{
				m_TotalTime = Mathf.Max (m_TotalTime, m_Events [m_Events.Count - 1].m_Time);
			}
			for(int i=0;i<m_Tracks.Count;i++)
			{
				if(m_Tracks[i].m_Frames.Count <= 0)	continue;
				m_TotalTime = Mathf.Max (m_TotalTime, m_Tracks [i].m_Frames [m_Tracks [i].m_Frames.Count - 1].m_Time);
			}
		}

		/// <summary>
		/// Half-open window [start, end). When end is below start the clock wrapped, so the window
		/// covers both ends: e.g. start 3.8, end 0.3 holds 0.1 and 3.9 but not 2.
		/// </summary>
		public bool IsTimeBetween( float startTime, float endTime, float currentTime )
		{
			if(startTime <= endTime)
			{
				return currentTime < endTime && currentTime >= startTime;
			}

			return currentTime < endTime || currentTime >= startTime;
		}

		public void Apply( float time )
		{
			for(int i=0;i<m_Tracks.Count;i++)
			{
				m_Tracks[i].Apply( m_Time );
			}
		}

		public void Update()
		{
			float prevTime = m_Time;
			m_Time += Time.deltaTime * m_AnimSpeed;

			// A looping anim subtracts the total once; otherwise the clock stops at the end.
			if(m_Time > m_TotalTime)
			{
				m_Time = m_Looping ? m_Time - m_TotalTime : m_TotalTime;
			}

			// A crossed breakpoint whose test returns true pulls the clock back to its time, so
			// playback holds there on each update while the test keeps passing.
			for(int i=0;i<m_Breakpoints.Count;i++)
			{
				if(IsTimeBetween (prevTime, m_Time, m_Breakpoints [i].m_Time) && m_Breakpoints[i].m_Test() )
				{
					m_Time = m_Breakpoints [i].m_Time;
				}
			}

			// Events are checked against the clock after breakpoints, so events past a holding
			// breakpoint wait. The extra clause fires events placed exactly at the end of a
			// non-looping anim, which the half-open window misses once the clock clamps to the
			// end.
			for(int i=0;i<m_Events.Count;i++)
			{
				if(IsTimeBetween( prevTime, m_Time, m_Events[i].m_Time ) || (!m_Looping && prevTime < m_TotalTime && m_Time == m_TotalTime && m_Events[i].m_Time == m_TotalTime) )
				{
					m_Events [i].m_Callback ();
				}
			}

			Apply (m_Time);
		}
	}
}
