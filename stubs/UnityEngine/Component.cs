// Stand-in for Unity's Component, Behaviour and MonoBehaviour (lifecycle messages are run by Engine).
using System;

namespace UnityEngine
{
	public class Component : Object
	{
		[ThreadStatic] internal static GameObject s_Owner;
		[NonSerialized] readonly GameObject m_GameObject;

		/// <summary>
		/// Unlike Unity, where components come only from AddComponent, the owner is whatever
		/// s_Owner held at construction, and s_Owner is then cleared.
		/// </summary>
		protected Component() { m_GameObject = s_Owner; s_Owner = null; }

		public GameObject gameObject => m_GameObject;
		public Transform transform => m_GameObject.transform;
		public override string name { get => m_GameObject.name; set => m_GameObject.name = value; }
		public string tag { get => m_GameObject.tag; set => m_GameObject.tag = value; }

		public T GetComponent<T>() => m_GameObject.GetComponent<T>();
		public T GetComponentInChildren<T>() => m_GameObject.GetComponentInChildren<T>();
		public T[] GetComponentsInChildren<T>(bool includeInactive = false) => m_GameObject.GetComponentsInChildren<T>(includeInactive);
		public T GetComponentInParent<T>() => m_GameObject.GetComponentInParent<T>();

		public void BroadcastMessage(string methodName, object value) => m_GameObject.BroadcastMessage(methodName, value);
	}

	public class Behaviour : Component
	{
		bool m_Enabled = true;

		public bool enabled
		{
			get => m_Enabled;
			set
			{
				if (m_Enabled == value) return;
				m_Enabled = value;
				if (this is MonoBehaviour b) { if (value) b.Wake(); else b.Sleep(); }
			}
		}
	}

	public class MonoBehaviour : Behaviour
	{
		[NonSerialized] internal bool m_Awoken, m_On, m_Started;
		[NonSerialized] internal int m_OnPass;	// enabled during this update pass: Unity updates it from the next pass

		internal void Wake()
		{
			if (!gameObject.activeInHierarchy || m_Destroyed) return;
			if (!m_Awoken) { m_Awoken = true; Engine.Send(this, "Awake"); }
			if (enabled && !m_On && !m_Destroyed && gameObject.activeInHierarchy) { m_On = true; m_OnPass = Engine.s_Pass; Engine.Send(this, "OnEnable"); }
		}

		internal void Sleep()
		{
			if (m_On) { m_On = false; Engine.Send(this, "OnDisable"); }
		}
	}
}
