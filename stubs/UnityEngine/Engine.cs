// Stand-in for the Unity player itself (not Unity API): the scene lists, the frame loop the host drives,
// the MonoBehaviour messages, destruction and cloning.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	public static class Engine
	{
		internal static readonly List<GameObject> s_Objects = new List<GameObject>();
		internal static readonly List<MonoBehaviour> s_Behaviours = new List<MonoBehaviour>();
		internal static readonly List<Object> s_Pending = new List<Object>();
		internal static int s_Loading;
		static float s_FixedTime;
		static readonly Dictionary<Type, Dictionary<string, MethodInfo>> s_Methods = new Dictionary<Type, Dictionary<string, MethodInfo>>();

		public static bool QuitRequested;

		// One frame of 1/30 s: Start, FixedUpdate steps, Update, LateUpdate, end-of-frame destroys, input edges cleared.
		public static void Frame()
		{
			Flush();	// destroyed between frames (the host's clicks): gone before this frame, as Unity's end of frame would
			Time.Advance(1f / 30f);
			for (int i = 0; i < s_Behaviours.Count; i++)
			{
				var b = s_Behaviours[i];
				if (!b.m_Started && b.m_On) { b.m_Started = true; Send(b, "Start"); }
			}
			float dt = Time.deltaTime;
			s_FixedTime += dt;
			Time.deltaTime = Time.fixedDeltaTime;
			while (s_FixedTime >= Time.fixedDeltaTime) { s_FixedTime -= Time.fixedDeltaTime; Each("FixedUpdate"); }
			Time.deltaTime = dt;
			Each("Update");
			Each("LateUpdate");
			Flush();
			Input.EndFrame();
		}

		static void Flush()
		{
			while (s_Pending.Count > 0)
			{
				var l = s_Pending.ToArray();
				s_Pending.Clear();
				foreach (var o in l) Kill(o);
			}
			s_Objects.RemoveAll(g => g.m_Destroyed);
			s_Behaviours.RemoveAll(b => b.m_Destroyed);
		}

		internal static int s_Pass;

		static void Each(string message)
		{
			s_Pass++;
			for (int i = 0, n = s_Behaviours.Count; i < n; i++)
			{
				var b = s_Behaviours[i];
				if (b.m_Started && b.m_On && b.m_OnPass != s_Pass) Send(b, message);
			}
		}

		public static void SetKey(KeyCode key, bool down) => Input.Set(key, down);
		public static void SetMouseButton(int button, bool down) => Input.Set(KeyCode.Mouse0 + button, down);
		public static void SetMousePosition(Vector3 pos) => Input.mousePosition = pos;
		public static void SetScroll(float delta) => Input.s_Scroll = delta;
		/// <summary>
		/// Unlike Unity's scene query, which gives the roots of one scene, this gives every listed
		/// root that is not destroyed.
		/// </summary>
		public static List<GameObject> GetRootGameObjects() => s_Objects.FindAll(g => !g.m_Destroyed && g.transform.parent == null);

		public static void Reset()
		{
			foreach (var g in GetRootGameObjects()) Kill(g);
			s_Objects.Clear();
			s_Behaviours.Clear();
			s_Pending.Clear();
			s_FixedTime = 0;
			Time.Reset();
			Input.Reset();
			PlayerPrefs.s_Values = null;
			Screen.Restore();
			QuitRequested = false;
		}

		// Calls the message on the behaviour if its class (or a base) declares it, public or not; exceptions are logged.
		internal static bool Send(MonoBehaviour b, string message, object arg = null)
		{
			var t = b.GetType();
			if (!s_Methods.TryGetValue(t, out var d)) s_Methods[t] = d = new Dictionary<string, MethodInfo>();
			if (!d.TryGetValue(message, out var m))
			{
				for (var bt = t; m == null && bt != typeof(MonoBehaviour); bt = bt.BaseType)
					foreach (var mi in bt.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
						if (mi.Name == message && mi.GetParameters().Length <= 1 && (m == null || mi.GetParameters().Length == 0)) m = mi;
				d[message] = m;
			}
			if (m == null) return false;
			try { m.Invoke(b, m.GetParameters().Length == 0 ? null : new[] { arg }); }
			catch (TargetInvocationException e) { Debug.LogException(e.InnerException); }
			return true;
		}

		// The GameObject's activeInHierarchy just turned to 'on': Awake/OnEnable or OnDisable through its subtree.
		internal static void Activate(GameObject g, bool on)
		{
			foreach (var c in g.m_Components.ToArray())
				if (c is MonoBehaviour b) { if (on) b.Wake(); else b.Sleep(); }
			foreach (var t in g.transform.m_Children.ToArray())
				if (t.gameObject.m_ActiveSelf) Activate(t.gameObject, on);
		}

		internal static void Kill(Object o)
		{
			if (!o) return;
			if (o is GameObject g)
			{
				if (g.activeInHierarchy) Activate(g, false);
				KillTree(g);
				g.transform.m_Parent?.m_Children.Remove(g.transform);
			}
			else if (o is Transform) Debug.LogError("Destroying the transform component is not allowed.");
			else if (o is Component c)
			{
				if (c is MonoBehaviour b) { b.Sleep(); if (b.m_Awoken) Send(b, "OnDestroy"); }
				c.gameObject.m_Components.Remove(c);
				c.m_Destroyed = true;
			}
			else o.m_Destroyed = true;
		}

		static void KillTree(GameObject g)
		{
			foreach (var c in g.m_Components.ToArray())
			{
				if (c is MonoBehaviour b && b.m_Awoken && !b.m_Destroyed) { b.m_On = false; Send(b, "OnDestroy"); }
				c.m_Destroyed = true;
			}
			g.m_Destroyed = true;
			foreach (var t in g.transform.m_Children.ToArray()) KillTree(t.gameObject);
		}

		// A built clone enters the scene: listed, then Awake/OnEnable if active.
		internal static void Enter(GameObject root)
		{
			void List(GameObject g)
			{
				g.m_InScene = true;
				s_Objects.Add(g);
				foreach (var c in g.m_Components) if (c is MonoBehaviour b) s_Behaviours.Add(b);
				foreach (var t in g.transform.m_Children) List(t.gameObject);
			}
			List(root);
			if (root.activeInHierarchy) Activate(root, true);
		}

		internal static GameObject CloneTree(GameObject src, Transform parent, Dictionary<Object, Object> map)
		{
			var g = new GameObject(src.name) { layer = src.layer, tag = src.tag };
			g.m_ActiveSelf = src.m_ActiveSelf;
			Transform st = src.transform, t = g.transform;
			map[src] = g;
			map[st] = t;
			t.localPosition = st.localPosition;
			t.localRotation = st.localRotation;
			t.localScale = st.localScale;
			t.SetParent(parent, false);
			foreach (var c in src.m_Components)
			{
				if (c is Transform) continue;
				Component.s_Owner = g;
				var n = (Component)Activator.CreateInstance(c.GetType(), true);
				g.m_Components.Add(n);
				map[c] = n;
			}
			foreach (var child in st.m_Children) CloneTree(child.gameObject, t, map);
			return g;
		}

		// Unity's serialization rule: engine state unless [NonSerialized]; game fields public or [SerializeField],
		// not [NonSerialized], of a serializable type.
		internal static void CopyFields(object from, object to, Type type, Dictionary<Object, Object> map)
		{
			for (; type != null && type != typeof(Object); type = type.BaseType)
				foreach (var f in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					if (f.IsInitOnly || f.IsNotSerialized) continue;
					if (type.Assembly != typeof(Object).Assembly && (!(f.IsPublic || f.IsDefined(typeof(SerializeField), false)) || !Serializable(f.FieldType))) continue;
					var v = f.GetValue(from);
					if (v == null && type.Assembly != typeof(Object).Assembly && (f.FieldType.IsArray || f.FieldType.IsGenericType))	// Unity keeps no null arrays or lists
						v = f.FieldType.IsArray ? Array.CreateInstance(f.FieldType.GetElementType(), 0) : Activator.CreateInstance(f.FieldType);
					f.SetValue(to, Copy(v, f.FieldType, map));
				}
		}

		static bool Serializable(Type t)
		{
			if (t.IsArray) return t.GetArrayRank() == 1 && !t.GetElementType().IsArray && Serializable(t.GetElementType());
			if (t.IsGenericType) return t.GetGenericTypeDefinition() == typeof(List<>) && Serializable(t.GetGenericArguments()[0]);
			return t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t) || t.Namespace == "UnityEngine" && t.IsValueType
				|| t.IsSerializable && !t.IsAbstract && !(t.Namespace ?? "").StartsWith("System");
		}

		static object Copy(object v, Type t, Dictionary<Object, Object> map)
		{
			if (v == null) return null;
			if (v is Object o) return map.TryGetValue(o, out var r) ? r : o;
			if (t.IsArray)
			{
				var a = (Array)v;
				var n = Array.CreateInstance(t.GetElementType(), a.Length);
				for (int i = 0; i < a.Length; i++) n.SetValue(Copy(a.GetValue(i), t.GetElementType(), map), i);
				return n;
			}
			if (v is IList l && t.IsGenericType)
			{
				var n = (IList)Activator.CreateInstance(t);
				foreach (var e in l) n.Add(Copy(e, t.GetGenericArguments()[0], map));
				return n;
			}
			if (t.IsPrimitive || t.IsEnum || v is string || t.Namespace == "UnityEngine" || !t.IsSerializable || (t.Namespace ?? "").StartsWith("System")) return v;
			var c = Activator.CreateInstance(t, true);
			CopyFields(v, c, t, map);
			return c;
		}
	}
}
