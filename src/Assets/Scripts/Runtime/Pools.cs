/*
 * Recycles Poolable objects on a stack prefilled with initialSize instances. Get pops one or
 * builds a new one and calls Init; Toss calls Stash and pushes it back for reuse.
 */
using UnityEngine;
using System.Collections.Generic;

public class Pool
{
	public CreateFunc m_CreateFunc;
	Stack<Poolable> m_Stack;

	public Pool( CreateFunc f, int initialSize )
	{
		m_CreateFunc = f;
		m_Stack = new Stack<Poolable> (initialSize);
		for(int i=0;i<initialSize;i++)
		{
			Poolable p = m_CreateFunc.Invoke ();
			m_Stack.Push (p);
		}
	}

	public Poolable Get()
	{
		Poolable p = null;

		if(m_Stack.Count > 0)
		{
			p = m_Stack.Pop ();
		}
		else
		{
			p = m_CreateFunc.Invoke ();
		}

		if (p != null)
		{
			p.Init ();
		}

		return p;
	}

	public void Toss(Poolable p)
	{
		p.Stash ();
		m_Stack.Push (p);
	}
}
