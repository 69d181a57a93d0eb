// Stand-in for Unity's GameObject: components, active state, layer, tag, messages, Find.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public sealed class GameObject : Object
	{
		internal readonly List<Component> m_Components = new List<Component>();
		internal bool m_ActiveSelf = true, m_InScene;
		readonly Transform m_Transform;

		public GameObject(string name)
		{
			this.name = name;
			Component.s_Owner = this;
			m_Transform = new Transform();
			m_Components.Add(m_Transform);
			if (Engine.s_Loading == 0) { m_InScene = true; Engine.s_Objects.Add(this); }
		}

		public Transform transform => m_Transform;
		public GameObject gameObject => this;
		/// <summary>
		/// Any int is kept, whereas Unity accepts only layers 0 to 31 and logs an error for others.
		/// </summary>
		public int layer { get; set; }
		/// <summary>
		/// Any string is kept, whereas Unity throws for a tag that is not defined in the project's
		/// tags.
		/// </summary>
		public string tag { get; set; } = "Untagged";
		public bool activeSelf => m_ActiveSelf;
		public bool activeInHierarchy => m_InScene && ActiveChain;
		internal bool ActiveChain => m_ActiveSelf && (m_Transform.parent == null || m_Transform.parent.gameObject.ActiveChain);

		public void SetActive(bool value)
		{
			if (value == m_ActiveSelf) return;
			bool was = activeInHierarchy;
			m_ActiveSelf = value;
			if (was != activeInHierarchy) Engine.Activate(this, !was);
		}

		public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
		public Component AddComponent(Type type)
		{
			Component.s_Owner = this;
			var c = (Component)Activator.CreateInstance(type, true);
			m_Components.Add(c);
			if (c is MonoBehaviour b && m_InScene) { Engine.s_Behaviours.Add(b); b.Wake(); }
			return c;
		}

		public T GetComponent<T>() { foreach (var c in m_Components) if (c is T t) return t; return default(T); }
		public Component GetComponent(Type type) => m_Components.Find(type.IsInstanceOfType);

		public T GetComponentInChildren<T>() { var a = GetComponentsInChildren<T>(); return a.Length > 0 ? a[0] : default(T); }
		public T[] GetComponentsInChildren<T>(bool includeInactive = false)
		{
			var l = new List<T>();
			if (includeInactive || m_Transform.parent == null || m_Transform.parent.gameObject.ActiveChain) Collect(this, includeInactive, l);
			return l.ToArray();
		}
		static void Collect<T>(GameObject g, bool all, List<T> l)
		{
			if (!all && !g.m_ActiveSelf) return;
			foreach (var c in g.m_Components) if (c is T t) l.Add(t);
			foreach (var child in g.m_Transform.m_Children) Collect(child.gameObject, all, l);
		}

		public T GetComponentInParent<T>()
		{
			for (var t = m_Transform; t != null; t = t.parent)
				if (t.gameObject.ActiveChain) { var c = t.gameObject.GetComponent<T>(); if (c != null) return c; }
			return default(T);
		}

		public void SendMessage(string methodName, SendMessageOptions options) => SendMessage(methodName, null, options);
		public void SendMessage(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver)
		{
			Check(Deliver(methodName, value), methodName, options);
		}
		public void SendMessageUpwards(string methodName, object value, SendMessageOptions options)
		{
			bool any = false;
			for (var t = m_Transform; t != null; t = t.parent) any |= t.gameObject.Deliver(methodName, value);
			Check(any, methodName, options);
		}
		public void BroadcastMessage(string methodName, object value = null)
		{
			bool any = false;
			foreach (var g in GetComponentsInChildren<Transform>()) any |= g.gameObject.Deliver(methodName, value);
			Check(any, methodName, SendMessageOptions.RequireReceiver);
		}
		static void Check(bool any, string methodName, SendMessageOptions options)
		{
			if (!any && options == SendMessageOptions.RequireReceiver) Debug.LogError("SendMessage " + methodName + " has no receiver!");
		}
		internal bool Deliver(string methodName, object value)
		{
			bool any = false;
			if (activeInHierarchy)
				foreach (var c in m_Components.ToArray())
					if (c is MonoBehaviour b && !b.m_Destroyed) any |= Engine.Send(b, methodName, value);
			return any;
		}

		public static GameObject Find(string name)
		{
			string path = name.TrimStart('/');
			return Engine.s_Objects.Find(g => g.activeInHierarchy && !g.m_Destroyed && (g.name == name || g.m_Transform.Path == path || g.m_Transform.Path.EndsWith("/" + name)));
		}
	}

	public enum SendMessageOptions { RequireReceiver, DontRequireReceiver }
}
