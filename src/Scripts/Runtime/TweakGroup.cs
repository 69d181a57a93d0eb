/*
 * Holds one group's values by key, logs lookups of absent keys, and sends a named message to
 * registered GameObjects after each reload.
 */
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

public class TweakGroup
{
	// One tuning value: cast it to the type the code uses.
	public struct Value
	{
		string m_Text;
		float[] m_Numbers;

		public Value(string text)
		{
			m_Text = text;
			string[] parts = text.Split(',');
			m_Numbers = new float[parts.Length];
			for (int i = 0; i < parts.Length; ++i)
			{
				// Any part that isn't a number leaves the value text-only: "1, 0.5, 0" keeps three
				// numbers, "fast" keeps none.
				if (!float.TryParse(parts[i], NumberStyles.Float, CultureInfo.InvariantCulture, out m_Numbers[i]))
				{
					m_Numbers = null;
					break;
				}
			}
		}

		float[] Numbers(int count)
		{
			// Only an exact count converts: "1, 0.5, 0" cast to Vector3 gives (1, 0.5, 0), but
			// cast to float it logs and gives 0.
			if (m_Numbers != null && m_Numbers.Length == count)
			{
				return m_Numbers;
			}
			// A default Value, returned for a missing key, has no text and yields zeros without a
			// second log.
			if (m_Text != null)
			{
				Debug.LogError("Tweak value \"" + m_Text + "\" is not " + count + " number(s)");
			}
			return new float[count];
		}

		public static implicit operator float(Value v) { return v.Numbers(1)[0]; }
		/// <summary>
		/// Truncates toward zero: 2.7 gives 2.
		/// </summary>
		public static explicit operator int(Value v) { return (int)v.Numbers(1)[0]; }

		public static explicit operator Vector3(Value v)
		{
			float[] f = v.Numbers(3);
			return new Vector3(f[0], f[1], f[2]);
		}

		public static implicit operator Color(Value v)
		{
			float[] f = v.Numbers(4);
			return new Color(f[0], f[1], f[2], f[3]);
		}

		/// <summary>
		/// Raw text, numeric or not; null for a missing key.
		/// </summary>
		public static explicit operator string(Value v) { return v.m_Text; }
	}

	string m_Name;
	public Dictionary<string, Value> m_Values = new Dictionary<string, Value>();
	List<KeyValuePair<GameObject, string>> m_Listeners = new List<KeyValuePair<GameObject, string>>();

	public TweakGroup(string name)
	{
		m_Name = name;
	}

	// A key the file lacks is logged and reads as zero.
	public Value this[string key]
	{
		get
		{
			Value v;
			if (!m_Values.TryGetValue(key, out v))
			{
				Debug.LogError("Tweak missing: [" + m_Name + "] " + key);
			}
			return v;
		}
	}

	// method is sent to go each time the group's values are reloaded.
	public void Listen(GameObject go, string method)
	{
		KeyValuePair<GameObject, string> l = new KeyValuePair<GameObject, string>(go, method);
		// The same object and method pair is registered only once.
		if (!m_Listeners.Contains(l))
		{
			m_Listeners.Add(l);
		}
	}

	public void Notify()
	{
		// Drops destroyed GameObjects, then sends to a copy so handlers may register listeners
		// during the call.
		m_Listeners.RemoveAll(l => l.Key == null);
		foreach (KeyValuePair<GameObject, string> l in m_Listeners.ToArray())
		{
			l.Key.SendMessage(l.Value, SendMessageOptions.DontRequireReceiver);
		}
	}
}
