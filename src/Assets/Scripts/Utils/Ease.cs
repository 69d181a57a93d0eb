/*
 * Easing curves that map progress i, normally from 0 to 1, to a value between begin and end. Each
 * function computes a shaped fraction p and returns begin plus p times (end - begin), so p = 0
 * gives begin and p = 1 gives end. The Out variants call an In curve with 1 - i and begin/end of 1
 * and 0, which gives 1 - In(1 - i). The InOut and OutIn variants join two half-size copies that
 * meet at 0.5.
 */
using UnityEngine;

// pm = plus minus 
// o = outside
// i = inside
// t = time [0.0, 1.0]
// b = begin
// c = change
// d = duration (total time)
//
// i = (0.0f, max);
// t = i / d;
// f(t) = (c * i / d) + b;
// c = (b - e) or (e - b)

public static class Ease
{
	public static float Linear( float i, float begin, float end )
	{
		float p = i;
		return (end - begin) * p + begin;
	}

	/* Power */
	public static float InPower( float i, float begin, float end, float power = 3.0f )
	{
		float p = Mathf.Pow( i, power );
		return (end - begin) * p + begin;
	}

	public static float OutPower( float i, float begin, float end, float power = 3.0f )
	{
		float p = InPower( 1.0f - i, 1.0f, 0.0f, power );
		return (end - begin) * p + begin;
	}

	public static float InOutPower( float i, float begin, float end, float power = 3.0f )
	{
		float p;
		if (i < 0.5f)
		{
			// The first half is the In curve squeezed into [0, 0.5]: i = 0.25 with power 3 gives
			// 0.5 * 0.5^3 = 0.0625. The second half mirrors it, so both halves give 0.5 at i =
			// 0.5.
			p = InPower( i / 0.5f, 0.0f, 0.5f, power );
		}
		else
		{
			p = InPower( 1.0f - (i - 0.5f) / 0.5f, 1.0f, 0.5f, power );
		}
		return (end - begin) * p + begin;
	}

	public static float OutInPower( float i, float begin, float end, float power = 3.0f )
	{
		float p;
		if (i < 0.5f)
		{
			// Starts fast and flattens toward the midpoint: p = 0.5 - 0.5 * (1 - 2i)^power, rising
			// from 0 at i = 0 to 0.5 at i = 0.5.
			p = InPower( 1.0f - i / 0.5f, 0.5f, 0.0f, power );
		}
		else
		{
			p = InPower( (i - 0.5f) / 0.5f, 0.5f, 1.0f, power );
		}
		return (end - begin) * p + begin;
	}

	/* Exponential */
	public static float InExponential( float i, float begin, float end, float power = 5.0f )
	{
		// Subtracting min and dividing by 1 - min makes p exactly 0 at i = 0 and exactly 1 at i =
		// 1; with power 5, min is 1/32 and i = 0.5 gives about 0.15. Power must not be 0, which
		// makes the divisor zero.
		float min = Mathf.Pow( 2.0f, -power );
		float p = (Mathf.Pow( 2.0f, power * i - power ) - min) / (1.0f - min);
		return (end - begin) * p + begin;
	}
	
	public static float OutExponential( float i, float begin, float end, float power = 5.0f )
	{
		float p = InExponential( 1.0f - i, 1.0f, 0.0f, power );
		return (end - begin) * p + begin;
	}

	public static float InOutExponential( float i, float begin, float end, float power = 5.0f )
	{
		float p;
		if (i < 0.5f) 
		{
			p = InExponential( i / 0.5f, 0.0f, 0.5f, power );
		}
		else
		{
			p = InExponential( 1.0f - (i - 0.5f) / 0.5f, 1.0f, 0.5f, power );
		}
		return (end - begin) * p + begin;
	}

	public static float OutInExponential( float i, float begin, float end, float power = 5.0f )
	{
		float p;
		if (i < 0.5f)
		{
			p = InExponential( 1.0f - i / 0.5f, 0.5f, 0.0f, power );
		}
		else
		{
			p = InExponential( (i - 0.5f) / 0.5f, 0.5f, 1.0f, power );
		}
		return (end - begin) * p + begin;
	}

	/* Sine */
	public static float InSine( float i, float begin, float end )
	{
		float p = 1.0f - Mathf.Cos( i * Mathf.PI / 2.0f );
		return (end - begin) * p + begin;
	}

	public static float OutSine( float i, float begin, float end )
	{
		float p = Mathf.Sin( i * Mathf.PI / 2.0f );
		return (end - begin) * p + begin;
	}

	public static float InOutSine( float i, float begin, float end )
	{
		float p = 0.5f - 0.5f * Mathf.Cos( i * Mathf.PI );
		return (end - begin) * p + begin;
	}
			
	public static float OutInSine( float i, float begin, float end )
	{
		float p;
		if (i < 0.5f)
		{
			p = InSine( 1.0f - i / 0.5f, 0.5f, 0.0f );
		}
		else
		{
			p = InSine( (i - 0.5f) / 0.5f, 0.5f, 1.0f );
		}
		return (end - begin) * p + begin;
	}

	/* Elastic */
	public static float InElastic( float i, float begin, float end, float oscillations = 3.0f, float stiffness = 8.0f )
	{
		// Adding PI/2 turns the sine into a cosine that equals 1 at i = 1. The exponential factor
		// shrinks the swings to 0 near i = 0, so the curve wobbles with growing size before it
		// lands on end.
		float p = Mathf.Sin( (1.0f - i) * 2.0f * Mathf.PI * oscillations + Mathf.PI / 2.0f );
		p *= InExponential( i, 0.0f, 1.0f, stiffness );
		return (end - begin) * p + begin;
	}
	
	public static float OutElastic( float i, float begin, float end, float oscillations = 3.0f, float stiffness = 8.0f )
	{
		float p = InElastic( 1.0f - i, 1.0f, 0.0f, oscillations, stiffness );
		return (end - begin) * p + begin;
	}

	public static float InOutElastic( float i, float begin, float end, float oscillations = 3.0f, float stiffness = 8.0f )
	{
		float p;
		if (i < 0.5f)
		{
			p = InElastic( i / 0.5f, 0.0f, 0.5f, oscillations, stiffness );
		}
		else
		{
			p = InElastic( 1.0f - (i - 0.5f) / 0.5f, 1.0f, 0.5f, oscillations, stiffness );
		}
		return (end - begin) * p + begin;
	}

	public static float OutInElastic( float i, float begin, float end, float oscillations = 3.0f, float stiffness = 8.0f )
	{
		float p;
		if (i < 0.5f)
		{
			p = InElastic( (0.5f - i) / 0.5f, 0.5f, 0.0f, oscillations, stiffness );
		}
		else
		{
			p = InElastic( (i - 0.5f) / 0.5f, 0.5f, 1.0f, oscillations, stiffness );
		}
		return (end - begin) * p + begin;
	}

	/* Overshooting */
	public static float InOvershoot( float i, float begin, float end, float overshoot = 2.0f )
	{
		// p is 0 at i = 0 and 1 at i = 1 but goes negative in between: with overshoot 2 it bottoms
		// near -0.13 at i = 4/9, pulling back past begin before it heads to end.
		float p = (1.0f + overshoot) * Mathf.Pow( i, 3.0f ) - overshoot * Mathf.Pow( i, 2.0f );
		return (end - begin) * p + begin;
	}

	public static float OutOvershoot( float i, float begin, float end, float overshoot = 2.0f )
	{
		float p = InOvershoot( 1.0f - i, 1.0f, 0.0f, overshoot );
		return (end - begin) * p + begin;
	}

	public static float InOutOvershoot( float i, float begin, float end, float overshoot = 2.0f )
	{
		float p;
		if (i < 0.5f)
		{
			p = InOvershoot( i / 0.5f, 0.0f, 0.5f, overshoot );
		}
		else
		{
			p = InOvershoot( 1.0f - (i - 0.5f) / 0.5f, 1.0f, 0.5f, overshoot );
		}
		return (end - begin) * p + begin;
	}
	
	public static float OutInOvershoot( float i, float begin, float end, float overshoot = 2.0f )
	{
		float p;
		if (i < 0.5f)
		{
			p = InOvershoot( (0.5f - i) / 0.5f, 0.5f, 0.0f, overshoot );
		}
		else
		{
			p = InOvershoot( (i - 0.5f) / 0.5f, 0.5f, 1.0f, overshoot );
		}
		return (end - begin) * p + begin;
	}

	/* Bounce */
	public static float InBounce( float i, float begin, float end, int count = 4, float factor = 2.0f )
	{
		// Precalc.
		float sum, range = 1.0f;
		sum = 1.0f;
		for (int j = 0; j < count; ++j)
		{
			sum *= factor;
			range += sum;
		}
		// With count 4 and factor 2 the arcs have widths 1, 2, 4, 8 and 16, sum ends at 16, and
		// range is 31 - 8 = 23. Only the first half of the last arc is used, so the curve ends at
		// that arc's peak.
		range -= sum * 0.5f;
		float divisor = Mathf.Pow( sum, 2.0f );

		// Get a point based on proportion and find its interval.
		float cur = i * range;
		float interval = 1.0f;
		// Walks past whole arcs until cur falls inside one; after count steps the rest of cur
		// stays in the largest arc.
		for (int j = 0; j < count; ++j)
		{
			if (cur < interval)
			{
				break;
			}
			cur -= interval;
			interval *= factor;
		}
		
		// Plot the point on a parabola centered at the middle of given interval, then normalize it to fit within (0,1).
		float p = cur * (interval - cur) * 4.0f / divisor;
		return (end - begin) * p + begin;
	}
	
	// Same as before, but anti-bounce: think of gravity pulling down towards the end point.
	public static float OutBounce( float i, float begin, float end, int count = 4, float factor = 2.0f )
	{
		float p = InBounce( 1.0f - i, 1.0f, 0.0f, count, factor );
		return (end - begin) * p + begin;
	}
}
