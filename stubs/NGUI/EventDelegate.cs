// Stand-in for NGUI's EventDelegate: a callback, or a target's method found by name (with its parameters).
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

public class EventDelegate
{
	public delegate void Callback();

	public class Parameter
	{
		public Object obj;
	}

	Callback m_Callback;
	MonoBehaviour m_Target;
	MethodInfo m_Method;
	Parameter[] m_Parameters;

	public EventDelegate(Callback call)
	{
		m_Callback = call;
	}

	public EventDelegate(MonoBehaviour target, string methodName)
	{
		m_Target = target;
		m_Method = target.GetType().GetMethod(methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
		m_Parameters = new Parameter[m_Method.GetParameters().Length];
		for (int i = 0; i < m_Parameters.Length; ++i)
			m_Parameters[i] = new Parameter();
	}

	public Parameter[] parameters { get { return m_Parameters; } }

	public void Execute()
	{
		if (m_Callback != null)
			m_Callback();
		else if (m_Target)
			m_Method.Invoke(m_Target, System.Array.ConvertAll(m_Parameters, p => (object)p.obj));
	}

	public static EventDelegate Add(List<EventDelegate> list, Callback callback)
	{
		EventDelegate del = new EventDelegate(callback);
		list.Add(del);
		return del;
	}

	public static void Execute(List<EventDelegate> list)
	{
		for (int i = 0; i < list.Count; ++i)
			list[i].Execute();
	}

	// NGUI's pattern: the sender is its type's `current` while its list runs, and a list started from a handler doesn't run.
	internal static void Execute<T>(List<EventDelegate> list, ref T current, T sender) where T : class
	{
		if (current != null)
			return;
		current = sender;
		try { Execute(list); }
		finally { current = null; }
	}
}
