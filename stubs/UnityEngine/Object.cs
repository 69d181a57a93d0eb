// Stand-in for Unity's UnityEngine.Object: names, instance ids, Unity's null rules, Destroy, Instantiate.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public class Object
	{
		static int s_LastId;
		[NonSerialized] internal bool m_Destroyed;
		[NonSerialized] string m_Name = "";
		[NonSerialized] readonly int m_Id = ++s_LastId;

		public virtual string name { get => m_Name; set => m_Name = value; }
		public int GetInstanceID() => m_Id;
		public override string ToString() => name + " (" + GetType().FullName + ")";

		static bool Dead(Object o) => (object)o == null || o.m_Destroyed;
		public static bool operator ==(Object a, Object b) => (object)a == null || (object)b == null ? Dead(a) && Dead(b) : ReferenceEquals(a, b);
		public static bool operator !=(Object a, Object b) => !(a == b);
		public static implicit operator bool(Object o) => !Dead(o);

		public static void Destroy(Object obj) { if (obj) Engine.s_Pending.Add(obj); }
		public static void DestroyImmediate(Object obj) => Engine.Kill(obj);

		public static Object Instantiate(Object original) => Instantiate(original, null);
		public static T Instantiate<T>(T original, Transform parent) where T : Object => (T)Instantiate((Object)original, parent);

		// Clones the GameObject tree (components built by their constructors, then their serialized fields copied,
		// references inside the tree remapped to the clones); the clone then enters the scene.
		public static Object Instantiate(Object original, Transform parent)
		{
			if (original == null) throw new ArgumentException("The Object you want to instantiate is null.");
			// Unlike Unity, which can also clone assets such as materials, this stub throws
			// InvalidCastException for an original that is neither a GameObject nor a Component.
			var go = original as GameObject ?? ((Component)original).gameObject;
			var map = new Dictionary<Object, Object>();
			GameObject clone;
			Engine.s_Loading++;
			try
			{
				clone = Engine.CloneTree(go, parent, map);
				if (parent == null) { clone.transform.localPosition = go.transform.position; clone.transform.localRotation = go.transform.rotation; }
				foreach (var pair in map)
					if (pair.Key is Component && !(pair.Key is Transform)) Engine.CopyFields(pair.Key, pair.Value, pair.Key.GetType(), map);
			}
			finally { Engine.s_Loading--; }
			clone.name = go.name + "(Clone)";
			Engine.Enter(clone);
			return map[original];
		}
	}
}
